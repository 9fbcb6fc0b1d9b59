using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows;
using Xunit;

namespace Shell.Tests
{
    // The console's directory client, and the node certificates it enrolls, against a local
    // listener standing in for the directory.
    public class DirectoryClientTests : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _address;
        int _requests;

        public DirectoryClientTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _address = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(_address + "/");
            _listener.Start();
        }

        void Answer(int status, byte[] body)
        {
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch { return; }
                    Interlocked.Increment(ref _requests);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        RemoteApiClient Client() => new RemoteApiClient(new JsonHttpTransport(), new StringPair(_address, _address), NullLogger.Instance);

        public void Dispose()
        {
            _listener.Close();
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        readonly string _folder = Path.Combine(Path.GetTempPath(), "nodecerts-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public async Task TheDirectorysCaCertificatesAreReadFromItsReply()
        {
            var environment = Guid.NewGuid();
            Answer(200, MessagePackSerializer.Serialize(new DirectoryCACertificatesInfoModel(Array.Empty<DirectoryCACertificateInfoModel>(), environment, "test", "nonce")));

            var result = await Client().GetCACertificatesAsync();

            Assert.Equal(UnAuthenticatedResultOutcome.Successful, result.Outcome);
            Assert.Equal(environment, result.Result.DirectoryEnvironmentID);
        }

        [Fact]
        public async Task ARefusalIsAnAnswerAndNotRetried()
        {
            Answer(403, Array.Empty<byte>());

            var result = await Client().GetCACertificatesAsync();

            Assert.Equal(UnAuthenticatedResultOutcome.Failure, result.Outcome);
            Assert.Equal(1, _requests);
        }

        [Fact]
        public async Task ARefusedEnrollmentLeavesTheConsoleWithoutIdentity()
        {
            StartupHooks.Initialize();
            Answer(403, Array.Empty<byte>());
            Directory.CreateDirectory(_folder);
            var store = new AppDataStore(new FolderPath(_folder), "settings.db", NullLogger.Instance);
            await store.Initialize(NullLoggerFactory.Instance);
            var certificates = new NodeCertificateManager(NullLogger.Instance, Client(), store);

            await certificates.InitializeAsync();

            Assert.Null(certificates.Identities.Value);
            Assert.Equal(1, _requests);
        }

        sealed class FoundEntries : IEntryStore
        {
            public ICurrentValue<(SessionContext, AuthChallenge)?> FindEntryAsync(Guid id) =>
                new MutableCurrentValue<(SessionContext, AuthChallenge)?>((null!, null!), null);

            public void RemoveEntry(Guid id) { }
        }

        [Fact]
        public void EveryLookupMadeBeforeTheStoreIsAttachedFollowsIt()
        {
            var cache = new PendingResultCache();
            var id = Guid.NewGuid();
            var first = cache.FindEntryAsync(id);
            var second = cache.FindEntryAsync(id);

            cache.Attach(new FoundEntries());

            Assert.NotNull(first.Value);
            Assert.NotNull(second.Value);
        }
    }
}
