using System;
using System.Net;
using System.Net.Http;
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
        [Fact]
        public Task StartListensOnTheElectedPortAndAnswers() => ConsoleConnectionTests.WithServiceAsync(async port =>
        {
            Assert.Equal(port, ListenPortResolver.GetListenPort());
            using var client = new HttpClient();
            var response = await client.GetAsync("http://127.0.0.1:" + port + "/");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        });

        [Fact]
        public void WithoutListenPortTheDefaultPortIsElected()
        {
            GitContext.SetCurrent(new GitContext(null, BlockingSpecialMode.NoSpecialMode));
            Assert.Equal(8776, ListenPortResolver.GetListenPort());
        }
    }
}
