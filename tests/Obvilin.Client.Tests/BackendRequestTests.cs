using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obvilin.BackendTypes;
using Obvilin.Common.BackendTypes;
using Xunit;

namespace Obvilin.Client.Tests
{
    /// <summary>
    /// A licence check built by Requests and answered by a licence-server stand-in on this machine,
    /// which always refuses.
    /// </summary>
    public class BackendRequestTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static Task<JObject> AnswerOnce(HttpListener listener, int status, string body)
        {
            return Task.Run(() =>
            {
                var ctx = listener.GetContext();
                JObject sent;
                using (var r = new StreamReader(ctx.Request.InputStream))
                    sent = JObject.Parse(r.ReadToEnd());
                sent["_path"] = ctx.Request.Url.AbsolutePath;
                ctx.Response.StatusCode = status;
                using (var w = new StreamWriter(ctx.Response.OutputStream))
                    w.Write(body);
                return sent;
            });
        }

        [Fact]
        public void LicenceCheckIsPostedAndTheRefusalRead()
        {
            string server = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(server);
                listener.Start();
                var seen = AnswerOnce(listener, 200, "{\"LicenseStatus\":0,\"ResultStatus\":0,\"MaskData\":true}");

                var result = Requests.License.CheckLicense_v3Async(server,
                    new LicenseCheckLicenseJson_v2 { LicenseKey = "k1", ComputerName = "host1" }).Result;

                Assert.Equal("/api/License/CheckLicense_v3", (string)seen.Result["_path"]);
                Assert.Equal("k1", (string)seen.Result["LicenseKey"]);
                Assert.Equal("host1", (string)seen.Result["ComputerName"]);
                Assert.Equal(LicenseStatus_v1.NoValidLicense, result.LicenseStatus);
                Assert.True(result.MaskData);
            }
        }

        [Fact]
        public void ServerErrorFailsTheRequest()
        {
            string server = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(server);
                listener.Start();
                AnswerOnce(listener, 500, "refused");

                var ex = Assert.Throws<AggregateException>(() =>
                    Requests.License.CheckLicense_v3Async(server, new LicenseCheckLicenseJson_v2()).Wait());
                Assert.Contains("500", ex.InnerException.Message);
            }
        }

        [Fact]
        public void UnreadableSuccessAnswerFailsTheRequest()
        {
            string server = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(server);
                listener.Start();
                AnswerOnce(listener, 200, "<html>not json</html>");

                var task = Requests.Account.GetSuspectedCountry_v1Async(server);

                Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the request never completed");
                Assert.True(task.IsFaulted);
            }
        }
    }
}
