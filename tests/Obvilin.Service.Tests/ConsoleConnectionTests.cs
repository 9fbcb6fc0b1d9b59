using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.Console.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Xunit;
using Client = Obvilin.BlipData.ObvilinService.Client;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// A console connecting to the started service over WebSocket at /connect, as 006's BlipClient
    /// does. The mechanism name is the service's (a hidden string: its placeholder here).
    /// </summary>
    [Collection("Service start")]
    public class ConsoleConnectionTests
    {
        static readonly string AdminLogin = StringTable.GetPropertyName(-1584533297);

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static async Task<T> Next<T>(IAsyncEnumerator<BlipMessageFromService> incoming) where T : BlipMessageFromService
        {
            while (await incoming.MoveNextAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10)))
            {
                if (incoming.Current is T message)
                {
                    return message;
                }
            }
            throw new InvalidOperationException("connection ended");
        }

        internal static async Task WithServiceAsync(Func<int, Task> test)
        {
            int port = FreePort();
            string root = Path.Combine(Path.GetTempPath(), "obvilin-service-" + Guid.NewGuid().ToString("N"));
            var app = Program.Build(new[] { "--ListenPort=" + port, "--RootFolder=" + root });
            await app.StartAsync();
            try
            {
                await test(port);
            }
            finally
            {
                await app.StopAsync();
            }
        }

        static async Task<(BlipClient, IAsyncEnumerator<BlipMessageFromService>)> ConnectAsync(int port)
        {
            var client = new BlipClient("ws://127.0.0.1:" + port + "/connect", socket => { }, _ => { });
            await client.Connect(TimeSpan.FromSeconds(1));
            return (client, client.IncomingMessages.GetAsyncEnumerator());
        }

        [Fact]
        public Task AConsoleOnTheConsolePortAuthenticatesAndMirrorsTheServiceState() => WithServiceAsync(async port =>
        {
            var (client, incoming) = await ConnectAsync(port + 1);
            Assert.Contains(AdminLogin, (await Next<BlipHelloFromService>(incoming)).AuthenticationMechanisms);

            await client.EnqueueMessage(new BlipAuthenticateMessageToService(AdminLogin, ""));

            var response = await Next<BlipAuthenticationResponseMessageFromService>(incoming);
            Assert.True(response.Authenticated);
            Assert.Equal(AuthenticationTicketUserPermission.Admin, response.ActivePermission);
            var snapshot = await Next<BlipUpdateDataSnapshotMessageFromService>(incoming);
            var mirror = new Client.Root();
            new BlipDataClient(mirror, VocabularyCalculator.CalculateVocabulary(mirror)).Process(snapshot.SnapshotMessage, snapshot.ConnectionID);
            Assert.True(mirror.Basic.Operations.EngineStarted.Value);
            await client.Close();
        });

        sealed class SilentTransport : IBlipMessageHandlerTransport
        {
            public void WhenConnectionReady(Func<Task> whenReady, CancellationToken cancellationToken) => whenReady();
            public Task EnqueueMessage(BlipMessageToService message) => Task.CompletedTask;
            public IAsyncEnumerable<BlipMessageFromService> IncomingMessages => None();
            static async IAsyncEnumerable<BlipMessageFromService> None() { await Task.CompletedTask; yield break; }
            public bool IsClosed => false;
            public void CloseIntentionally() { }
        }

        [Fact]
        public void ALoopbackConsoleIsNotTakenAsAuthenticatedBeforeTheServiceAnswers()
        {
            var serialAuth = new BlipClientSerialAuthenticationHandler(new SilentTransport(), _ => Task.CompletedTask);
            IBlipClientAuthenticationIdentity authenticatedAs = null;
            BlipMessageHandling.HandlePostAuth(serialAuth, identity => authenticatedAs = identity);

            serialAuth.Change(new BlipClientAuthenticationHandlerLoopback());

            Assert.Null(authenticatedAs);
        }

        [Fact]
        public Task TheAdminLoginIsRefusedOnTheServicePort() => WithServiceAsync(async port =>
        {
            var (client, incoming) = await ConnectAsync(port);
            await Next<BlipHelloFromService>(incoming);

            await client.EnqueueMessage(new BlipAuthenticateMessageToService(AdminLogin, ""));

            Assert.False((await Next<BlipAuthenticationResponseMessageFromService>(incoming)).Authenticated);
            await client.Close();
        });
    }
}
