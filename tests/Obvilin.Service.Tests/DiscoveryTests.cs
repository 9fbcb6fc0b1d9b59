using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// LAN discovery as the service's start sets it going. In the collection of the other tests that
    /// start the service: the start sets the process-wide GitContext (listen port).
    /// </summary>
    [Collection("Service start")]
    public class DiscoveryTests
    {
        [Fact]
        public async Task StartListensForLanDiscoveryOnUdp8778And8779()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = Path.Combine(Path.GetTempPath(), "obvilin-service-" + Guid.NewGuid().ToString("N"));
            var app = Program.Build(new[] { "--ListenPort=" + port, "--RootFolder=" + root });
            await app.StartAsync();
            try
            {
                foreach (int udpPort in new[] { 8778, 8779 })
                {
                    using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    var error = Assert.Throws<SocketException>(() => socket.Bind(new IPEndPoint(IPAddress.Any, udpPort)));
                    Assert.Equal(SocketError.AddressAlreadyInUse, error.SocketErrorCode);
                }
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
