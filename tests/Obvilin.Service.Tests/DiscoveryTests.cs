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
        public Task StartListensForLanDiscoveryOnUdp8778And8779() => ConsoleConnectionTests.WithServiceAsync(port =>
        {
            foreach (int udpPort in new[] { 8778, 8779 })
            {
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                var error = Assert.Throws<SocketException>(() => socket.Bind(new IPEndPoint(IPAddress.Any, udpPort)));
                Assert.Equal(SocketError.AddressAlreadyInUse, error.SocketErrorCode);
            }
            return Task.CompletedTask;
        });
    }
}
