using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// The service as its start sets it up: options read, Kestrel listening on the elected port.
    /// </summary>
    [Collection("Service start")]
    public class ServiceStartTests
    {
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task StartListensOnTheElectedPortAndAnswers()
        {
            int port = FreePort();
            string root = Path.Combine(Path.GetTempPath(), "obvilin-service-" + Guid.NewGuid().ToString("N"));
            var app = Program.Build(new[] { "--ListenPort=" + port, "--RootFolder=" + root });
            await app.StartAsync();
            try
            {
                Assert.Equal(port, ListenPortResolver.GetListenPort());
                using var client = new HttpClient();
                var response = await client.GetAsync("http://127.0.0.1:" + port + "/");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
            finally
            {
                await app.StopAsync();
            }
        }

        [Fact]
        public void WithoutListenPortTheDefaultPortIsElected()
        {
            GitContext.SetCurrent(new GitContext(null, BlockingSpecialMode.NoSpecialMode));
            Assert.Equal(8776, ListenPortResolver.GetListenPort());
        }
    }
}
