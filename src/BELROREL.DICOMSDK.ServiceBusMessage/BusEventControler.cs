/*
 * Wraps a bus message receiver in a lazily created, process-wide single instance and turns its
 * callbacks into three public events. The private constructor registers handlers for a fixed set
 * of command codes. It also hooks the no-response, heartbeat and offline notifications, then calls
 * StartWait. When the command-1 connect message arrives, SubScribeEvent subscribes to the ten 1xxx
 * codes; the 7040–7046 and 10010 handlers get no Subscribe call here. Each matching message is
 * traced and passed on through OnBUSCommand. The finalizer, Dispose and DisposeInstance all lead
 * to Quit, which a static flag lets run only once per process.
 */
using System;
using System.Diagnostics;
using BELROREL.ServiceBus.Controller;

namespace BELROREL.DICOMSDK.ServiceBusMessage
{
    public class BusEventControler : IDisposable
    {
        #region EventHandle
        /// <summary>
        /// Raised for each message on any registered code other than 1, with the code and the raw
        /// message text, so subscribers must branch on busCommand themselves.
        /// </summary>
        public delegate void OnBUSCommandEventer(uint busCommand,string message);
        public event OnBUSCommandEventer OnBUSCommand;
        /// <summary>
        /// Carries the receiver's own source ID (the one set in the constructor) plus the connect
        /// address and port read at heartbeat time, not details of the sender.
        /// </summary>
        public delegate void OnBUSHeartBeatEventer(string sourceID,string connectIPAddress,string connectPort);
        public event OnBUSHeartBeatEventer OnBUSHeartBeat;
        public delegate void OnServerOffLineEventer();
        public event OnServerOffLineEventer OnServerOffLine;
        #endregion
        /// <summary>
        /// Owned by this instance: created in the constructor, then stopped, closed and disposed by
        /// Quit.
        /// </summary>
        private readonly BUSMessageReceiver _messageReceiver;
        private static BusEventControler _busEventControler;

        /// <summary>
        /// The first read builds the instance, and building it calls StartWait on the receiver, so
        /// merely touching this property starts the receiver.
        /// </summary>
        public static BusEventControler Instance 
        {
            get
            {
                if (_busEventControler == null)
                {
                    _busEventControler = new BusEventControler();
                }
                return _busEventControler;
            }
        }
        private BusEventControler()
        {
            _messageReceiver = new BUSMessageReceiver();
            _messageReceiver.SetSourceID("RDWe.App");
            // Code 1 goes to its own handler so that it triggers subscription instead of reaching
            // OnBUSCommand.
            _messageReceiver.OnMessage(1u, OnBUSServerConnected);//总控服务连接消息

            // All of these codes share OnBUSMessage; nothing here filters them further.
            _messageReceiver.OnMessage(1130u, OnBUSMessage);
            _messageReceiver.OnMessage(1100u, OnBUSMessage);
            _messageReceiver.OnMessage(1120u, OnBUSMessage);
            _messageReceiver.OnMessage(1110u, OnBUSMessage);
            _messageReceiver.OnMessage(1004u, OnBUSMessage);
            _messageReceiver.OnMessage(1003u, OnBUSMessage);
            _messageReceiver.OnMessage(1002u, OnBUSMessage);
            _messageReceiver.OnMessage(1000u, OnBUSMessage);
            _messageReceiver.OnMessage(1001u, OnBUSMessage);
            _messageReceiver.OnMessage(1005u, OnBUSMessage);
            _messageReceiver.OnMessage(7045u, OnBUSMessage);
            _messageReceiver.OnMessage(7046u, OnBUSMessage);
            _messageReceiver.OnMessage(7040u, OnBUSMessage);
            _messageReceiver.OnMessage(7041u, OnBUSMessage);
            _messageReceiver.OnMessage(10010u, OnBUSMessage);

            // The notification handlers are attached before StartWait, so they are in place when
            // waiting begins.
            _messageReceiver.OnMessageNoResponse += OnMessageNoResponse;
            _messageReceiver.OnHeartbeat += MessageReceiverOnHeartbeat;
            _messageReceiver.OnServerOffline += MessageReceiverOnServerOffline;
            _messageReceiver.StartWait();
        }

        /// <summary>
        /// Calls Dispose, which does nothing if the static flag is already set.
        /// </summary>
        ~BusEventControler()
        {
            Dispose();
        }
        #region IDisposable Support
        /// <summary>
        /// Static, so it records disposal for the whole process: once set, Dispose and
        /// DisposeInstance return at once, and Instance keeps returning the same disposed object.
        /// </summary>
        private static bool _disposed;

        /// <summary>
        /// Quit traces its own exceptions instead of throwing, so the flag is always set after the
        /// first call.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            Quit();

            _disposed = true;
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// No-response messages are only traced; no public event is raised for them.
        /// </summary>
        private void OnMessageNoResponse(object sender, EventArgs e)
        {
            var message = e as EventArgs_BUSMessage;
            if (message == null)
            {
                return;
            }
            DumpMessage("Get No Response Message:", message);
        }
        /// <summary>
        /// Arguments of any other EventArgs type are dropped silently.
        /// </summary>
        private void OnBUSMessage(object sender, EventArgs e)
        {
            var message = e as EventArgs_BUSMessage;
            if (message == null)
            {
                return;
            }
            DumpMessage("GetBusMessage:", message);
            if (OnBUSCommand != null)
            {
                OnBUSCommand(message.Command,message.Message);
            }
        }
        private void DumpMessage(string msgTitle,EventArgs_BUSMessage message)
        {
            Trace.WriteLine(msgTitle);
            Trace.WriteLine("SourceID:"+message.SourceID);
            Trace.WriteLine("TargetID:" + message.TargetID);
            Trace.WriteLine("Command:" + message.Command);
            Trace.WriteLine("Message:" + message.Message);
        }

        /// <summary>
        /// Subscription waits for this message, and every connect message subscribes again, so a
        /// reconnect repeats the Subscribe calls.
        /// </summary>
        private void OnBUSServerConnected(object sender, EventArgs e)
        {
            var message = e as EventArgs_BUSMessage;
            if (message == null)
            {
                return;
            }
            DumpMessage("Get BUSServer Connected Message:", message);
            SubScribeEvent();
        }

        private void MessageReceiverOnServerOffline()
        {
            if (OnServerOffLine != null)
            {
                OnServerOffLine();
            }
        }

        /// <summary>
        /// Address, port and ID are read only when someone has subscribed to the event.
        /// </summary>
        private void MessageReceiverOnHeartbeat()
        {
            if (OnBUSHeartBeat != null)
            {
                var ip = _messageReceiver.GetConnectIPAddress();
                var port = _messageReceiver.GetConnectPort();
                var name = _messageReceiver.GetSourceID();
                OnBUSHeartBeat(name, ip, port);
            }
        }

        private void SubScribeEvent()
        {
            _messageReceiver.Subscribe(1130u);
            _messageReceiver.Subscribe(1120u);
            _messageReceiver.Subscribe(1100u);
            _messageReceiver.Subscribe(1110u);
            _messageReceiver.Subscribe(1004u);
            _messageReceiver.Subscribe(1003u);
            _messageReceiver.Subscribe(1002u);
            _messageReceiver.Subscribe(1000u);
            _messageReceiver.Subscribe(1001u);
            _messageReceiver.Subscribe(1005u);
        }

        /// <summary>
        /// If one of the three steps throws, the remaining steps are skipped and the exception is
        /// only traced.
        /// </summary>
        private void Quit()
        {
            try
            {
                _messageReceiver.StopWait();
                _messageReceiver.Close();
                _messageReceiver.Dispose();
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }
        /// <summary>
        /// Unlike Instance, this never creates the object; it does nothing if no instance exists or
        /// disposal has already run.
        /// </summary>
        public static void DisposeInstance()
        {
            if (!_disposed && _busEventControler != null)
            {
                _busEventControler.Dispose();
            }
        }
    }
}
