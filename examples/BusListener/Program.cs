// Example: listens on the bus through BusEventControler and prints what arrives; end the input to quit.
using System;
using System.Diagnostics;
using BELROREL.DICOMSDK.ServiceBusMessage;

Trace.Listeners.Add(new ConsoleTraceListener());
var bus = BusEventControler.Instance;
bus.OnBUSCommand += (command, message) => Console.WriteLine("command " + command + ": " + message);
bus.OnBUSHeartBeat += (sourceID, address, port) => Console.WriteLine("heartbeat " + sourceID + " " + address + ":" + port);
bus.OnServerOffLine += () => Console.WriteLine("bus offline");
// ReadLine returns null only at end of input; until then the handlers above print whatever
// arrives.
while (Console.ReadLine() != null) { }
BusEventControler.DisposeInstance();
