// Stand-in for the BELROREL bus control service, which can't be had: a plain bus that lets the
// stand-in client in stubs/BELROREL.ServiceBus.Controller run. It listens on 127.0.0.1 at BUS_SERVER_PORT,
// answers each client's source ID with command 1 (connected), records its subscriptions and sends a
// heartbeat about once a second. Each input line "COMMAND TARGET MESSAGE" goes to the client whose source
// ID is TARGET, or with TARGET * to every client subscribed to COMMAND; MESSAGE takes escapes such as \r\n.
// At the end of its input it closes the connections and exits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

var port = int.Parse(Environment.GetEnvironmentVariable("BUS_SERVER_PORT") ?? "9100");
var listener = new TcpListener(IPAddress.Loopback, port);
var clients = new List<BusClient>();
listener.Start();
Console.WriteLine("bus listening on 127.0.0.1:" + port);
new Thread(() =>
{
    try
    {
        while (true)
        {
            var client = new BusClient(listener.AcceptTcpClient());
            lock (clients) clients.Add(client);
            new Thread(() => client.Serve(clients)) { IsBackground = true }.Start();
        }
    }
    catch (SocketException) { } // the listener stopped
}) { IsBackground = true }.Start();
new Thread(() =>
{
    while (true)
    {
        Thread.Sleep(1000);
        lock (clients) clients.ForEach(c => c.Send('H', 0, ""));
    }
}) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Split(' ', 3);
    if (parts.Length < 3 || !uint.TryParse(parts[0], out var command))
    {
        Console.WriteLine("expected: COMMAND TARGET MESSAGE");
        continue;
    }
    var message = Regex.Unescape(parts[2]);
    lock (clients)
    {
        foreach (var client in clients)
        {
            if (parts[1] == "*" ? client.Subscriptions.Contains(command) : parts[1] == client.SourceID)
            {
                client.Send('M', command, message);
                Console.WriteLine("sent " + command + " to " + client.SourceID);
            }
        }
    }
}
listener.Stop();
lock (clients) clients.ForEach(c => c.Tcp.Close());
Console.WriteLine("bus stopped");

class BusClient
{
    public readonly TcpClient Tcp;
    public readonly HashSet<uint> Subscriptions = new HashSet<uint>();
    public string SourceID = "";
    private readonly BinaryWriter _writer;

    public BusClient(TcpClient tcp)
    {
        Tcp = tcp;
        _writer = new BinaryWriter(tcp.GetStream());
    }

    public void Serve(List<BusClient> clients)
    {
        var reader = new BinaryReader(Tcp.GetStream());
        try
        {
            while (true)
            {
                var kind = (char)reader.ReadByte();
                var command = reader.ReadUInt32();
                SourceID = reader.ReadString();
                reader.ReadString();
                reader.ReadString();
                if (kind == 'I')
                {
                    Console.WriteLine(SourceID + " connected");
                    Send('M', 1, "connected");
                }
                else if (kind == 'S')
                {
                    lock (clients) Subscriptions.Add(command);
                    Console.WriteLine(SourceID + " subscribed to " + command);
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        lock (clients) clients.Remove(this);
        Console.WriteLine(SourceID + " disconnected");
    }

    public void Send(char kind, uint command, string message)
    {
        try
        {
            lock (_writer)
            {
                _writer.Write((byte)kind);
                _writer.Write(command);
                _writer.Write("BUS");
                _writer.Write(SourceID);
                _writer.Write(message);
                _writer.Flush();
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }
}
