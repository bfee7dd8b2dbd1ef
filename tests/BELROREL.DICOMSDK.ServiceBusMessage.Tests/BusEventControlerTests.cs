/*
 * Runs the bus server as a child process on a free loopback port and checks end to end that
 * BusEventControler.Instance subscribes, passes a broadcast command through with its text
 * unchanged, reports heartbeats and signals when the server goes away. Each event handler feeds a
 * blocking collection or a reset event, so the test thread can wait on it with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using BELROREL.DICOMSDK.ServiceBusMessage;
using Xunit;

public class BusEventControlerTests
{
    private const int Timeout = 20000;

    [Fact]
    public void InstanceSubscribesAndRaisesCommandsHeartbeatsAndOffline()
    {
        // Binding to port 0 gets a free port from the system; the listener is stopped again so the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        // The child process inherits this environment, so the server and the receiver, which reads
        // BUS_SERVER_PORT, use the same port.
        Environment.SetEnvironmentVariable("BUS_SERVER_PORT", port);
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "BusServer.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var bus = Process.Start(start);
        var output = new BlockingCollection<string>();
        bus.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
        bus.BeginOutputReadLine();

        var commands = new BlockingCollection<(uint, string)>();
        var heartbeats = new BlockingCollection<string>();
        var offline = new ManualResetEventSlim();
        var controler = BusEventControler.Instance;
        controler.OnBUSCommand += (command, message) => commands.Add((command, message));
        controler.OnBUSHeartBeat += (sourceID, address, busPort) => heartbeats.Add(sourceID + " " + address + ":" + busPort);
        controler.OnServerOffLine += offline.Set;
        try
        {
            string line;
            // Reads server lines until the subscription appears; any wait longer than Timeout
            // fails the test.
            do Assert.True(output.TryTake(out line, Timeout)); while (line != "RDWe.App subscribed to 1130");

            var text = "{\r\n  \"a\" : \"x\\/y\"\r\n}\r\n";
            // Regex.Escape fits the CRLF text on one input line, and the server's Regex.Unescape
            // restores it; * sends it to every client subscribed to 1130.
            bus.StandardInput.WriteLine("1130 * " + Regex.Escape(text));
            Assert.True(commands.TryTake(out var received, Timeout));
            Assert.Equal((1130u, text), received);

            Assert.True(heartbeats.TryTake(out var heartbeat, Timeout));
            Assert.Equal("RDWe.App 127.0.0.1:" + port, heartbeat);

            // Ending the server's input makes it close every connection, which should raise
            // OnServerOffLine.
            bus.StandardInput.Close();
            Assert.True(offline.Wait(Timeout));
        }
        finally
        {
            // Disposing the singleton keeps it out of later tests; Kill stops the server if a
            // failure skipped closing its input.
            BusEventControler.DisposeInstance();
            bus.Kill();
        }
    }
}
