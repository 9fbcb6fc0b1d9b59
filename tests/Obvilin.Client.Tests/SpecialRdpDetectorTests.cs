using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obvilin.SpecialRdpDetector;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class SpecialRdpDetectorTests
    {
        static Process StartDetector(string args)
        {
            var exe = typeof(Detector).Assembly.Location;
            var onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var info = new ProcessStartInfo(onWindows ? exe : "mono", onWindows ? args : $"\"{exe}\" {args}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            return Process.Start(info);
        }

        /// <summary>Reads the child's lines (Base64 payloads decoded) until one matches or it exits.</summary>
        static List<string> ReadUntil(Process process, Func<string, bool> done)
        {
            var lines = new List<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    var parts = line.Split('|');
                    lines.Add(parts[0] == "detection" ? line : parts[0] + "|" + Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])));
                    if (done(lines.Last())) return;
                }
            });
            reader.Start();
            reader.Join(TimeSpan.FromSeconds(30));
            return lines;
        }

        [Fact]
        public void SwitchesSetThePortOrKeepTheDefault()
        {
            var self = Process.GetCurrentProcess().Id;
            var good = StartDetector($"--port=3391 --parentpid={self}");
            var bad = StartDetector($"--port=99999 --parentpid={self}");
            try
            {
                var goodLines = ReadUntil(good, l => l.StartsWith("application-log|Using port"));
                var badLines = ReadUntil(bad, l => l.StartsWith("application-log|Using port"));
                Assert.Contains("application-log|Using override port 3391", goodLines);
                Assert.Contains("application-log|Using port 3391", goodLines);
                Assert.Contains("error-log|Could not parse override port 99999", badLines);
                Assert.Contains("application-log|Using port 3389", badLines);
            }
            finally
            {
                foreach (var p in new[] { good, bad }) if (!p.HasExited) p.Kill();
            }
        }

        [Fact]
        public void ExitsWhenTheParentProcessExits()
        {
            var parent = Process.Start(new ProcessStartInfo("sleep", "2") { UseShellExecute = false });
            var detector = StartDetector($"--parentpid={parent.Id} --port=3392");
            try
            {
                var lines = ReadUntil(detector, l => false);
                Assert.Contains($"application-log|Parent process has PID {parent.Id}", lines);
                Assert.True(detector.WaitForExit(20000));
            }
            finally
            {
                if (!detector.HasExited) detector.Kill();
            }
        }

        [Fact]
        public void ReportsWhoClosedAConnectionToTheWatchedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                var detector = new Detector(IPAddress.Loopback, port);
                Assert.True(detector.SuccessfullyListening, "raw sockets need root");

                var clientCloses = new TcpClient("127.0.0.1", port);
                var clientPort = ((IPEndPoint)clientCloses.Client.LocalEndPoint).Port;
                var accepted = listener.AcceptTcpClient();
                clientCloses.Close();
                Thread.Sleep(300);
                accepted.Close();

                var serverCloses = new TcpClient("127.0.0.1", port);
                var serverClosedPort = ((IPEndPoint)serverCloses.Client.LocalEndPoint).Port;
                listener.AcceptTcpClient().Close();
                Thread.Sleep(300);
                serverCloses.Close();
                Thread.Sleep(500);

                var text = output.ToString();
                Assert.Matches($@"detection\|pf\|\d+\|127\.0\.0\.1\|{clientPort}\b", text);
                Assert.Matches($@"detection\|f\|\d+\|127\.0\.0\.1\|{serverClosedPort}\b", text);
            }
            finally
            {
                Console.SetOut(console);
                listener.Stop();
            }
        }
    }
}
