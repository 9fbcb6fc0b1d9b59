using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class ReliableHttpClientTests
    {
        class Clients : IHttpClientFactory
        {
            public HttpClient CreateClient(string name) => new HttpClient();
        }

        // A local stand-in for the directory: answers each request with the next status code; a
        // 200 carries the body.
        static (string url, Func<int> requests) Directory(byte[] body, params HttpStatusCode[] statuses)
        {
            var url = $"http://127.0.0.1:{ConsoleConnectionTests.FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            int count = 0;
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var status = statuses[Math.Min(Interlocked.Increment(ref count) - 1, statuses.Length - 1)];
                    context.Response.StatusCode = (int)status;
                    if (status == HttpStatusCode.OK) await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
            return (url, () => Volatile.Read(ref count));
        }

        [Fact]
        public async Task RegisteringAnAccountRetriesAfterAFailedAnswer()
        {
            var answer = new DirectoryAccountCreateResponseModel(DirectoryAccountCreateOutcome.ErrorEmailConflict, null);
            var (url, requests) = Directory(MessagePackSerializer.Serialize(answer), HttpStatusCode.ServiceUnavailable, HttpStatusCode.OK);
            var accounts = new ObvilinRealAccountService(new Clients(), new ObvilinRealNetworkEnvironment(url), null);

            var result = await accounts.RegisterAccount(new DirectoryAccountCreateRequestModel("a@b.example", "pw", "A"));

            Assert.Equal(DirectoryAccountCreateOutcome.ErrorEmailConflict, result.Outcome);
            Assert.Equal(2, requests());
        }

        [Fact]
        public async Task WhenEveryAttemptFailsTheResultIsNullAfterOneTryPerDelayPlusOne()
        {
            var (url, requests) = Directory(Array.Empty<byte>(), HttpStatusCode.InternalServerError);
            var client = new HttpClient().Reliable(() => new[] { TimeSpan.FromMilliseconds(5), TimeSpan.FromMilliseconds(5) }, null);

            var result = await client.TrySendWithRetries(() => new HttpRequestMessage(HttpMethod.Get, url),
                async response => response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null);

            Assert.Null(result);
            Assert.Equal(3, requests());
        }
    }
}
