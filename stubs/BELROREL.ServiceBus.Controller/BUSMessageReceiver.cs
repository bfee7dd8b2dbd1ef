// Stand-in for the maker's service-bus client BELROREL.ServiceBus.Controller, which can't be had:
// a small working replacement holding only what BusEventControler calls. It talks over TCP to the bus
// (stubs/BusServer) in frames of: byte kind, uint command, string source, string target, string message.
// Kinds: 'I' the client's source ID, 'S' a subscription, 'M' a message, 'H' a heartbeat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BELROREL.ServiceBus.Controller
{
    public class EventArgs_BUSMessage : EventArgs
    {
        public string SourceID { get; set; }
        public string TargetID { get; set; }
        public uint Command { get; set; }
        public string Message { get; set; }
    }

    public class BUSMessageReceiver : IDisposable
    {
        public event EventHandler OnMessageNoResponse;
        public event Action OnHeartbeat;
        public event Action OnServerOffline;

        private readonly Dictionary<uint, EventHandler> _handlers = new Dictionary<uint, EventHandler>();
        private readonly string _ipAddress = Environment.GetEnvironmentVariable("BUS_SERVER_IP") ?? "127.0.0.1";
        private readonly string _port = Environment.GetEnvironmentVariable("BUS_SERVER_PORT") ?? "9100";
        private readonly object _lock = new object();
        private string _sourceID = "";
        private volatile bool _waiting;
        private TcpClient _client;
        private BinaryWriter _writer;

        public void SetSourceID(string sourceID) { _sourceID = sourceID; }
        public string GetSourceID() { return _sourceID; }
        public string GetConnectIPAddress() { return _ipAddress; }
        public string GetConnectPort() { return _port; }
        public void OnMessage(uint command, EventHandler handler) { _handlers[command] = handler; }
        public void Subscribe(uint command) { Send('S', command); }

        public void StartWait()
        {
            _waiting = true;
            new Thread(Wait) { IsBackground = true }.Start();
        }

        public void StopWait()
        {
            _waiting = false;
            Close();
        }

        public void Close()
        {
            lock (_lock)
            {
                _client?.Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void Wait()
        {
            while (_waiting)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(_ipAddress, int.Parse(_port));
                }
                catch (SocketException)
                {
                    client.Close();
                    Thread.Sleep(500);
                    continue;
                }
                lock (_lock)
                {
                    if (!_waiting)
                    {
                        client.Close();
                        return;
                    }
                    _client = client;
                    _writer = new BinaryWriter(client.GetStream());
                }
                var reader = new BinaryReader(client.GetStream());
                try
                {
                    Send('I', 0);
                    while (true)
                    {
                        Receive(reader);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                client.Close();
                if (_waiting)
                {
                    OnServerOffline?.Invoke();
                }
            }
        }

        private void Receive(BinaryReader reader)
        {
            var kind = (char)reader.ReadByte();
            var message = new EventArgs_BUSMessage
            {
                Command = reader.ReadUInt32(),
                SourceID = reader.ReadString(),
                TargetID = reader.ReadString(),
                Message = reader.ReadString()
            };
            if (kind == 'H')
            {
                OnHeartbeat?.Invoke();
            }
            else if (_handlers.TryGetValue(message.Command, out var handler))
            {
                handler(this, message);
            }
            else
            {
                OnMessageNoResponse?.Invoke(this, message);
            }
        }

        private void Send(char kind, uint command)
        {
            lock (_lock)
            {
                _writer.Write((byte)kind);
                _writer.Write(command);
                _writer.Write(_sourceID);
                _writer.Write("");
                _writer.Write("");
                _writer.Flush();
            }
        }
    }
}
