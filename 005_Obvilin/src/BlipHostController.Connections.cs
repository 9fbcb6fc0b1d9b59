#nullable enable
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.RelayCommunicationCommon;

internal sealed partial class BlipHostController
{
    /// <summary>
    /// The route consoles connect to.
    /// </summary>
    public const string ConnectPath = "/connect";

    /// <summary>
    /// Serves one console over the WebSocket its request opens, until either side closes it.
    /// </summary>
    public async Task AcceptConnectionAsync(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        var endpoints = context.Connection.RemoteIpAddress == null || context.Connection.LocalIpAddress == null
            ? ((IPEndPoint, IPEndPoint)?)null
            : (new IPEndPoint(context.Connection.RemoteIpAddress, context.Connection.RemotePort), new IPEndPoint(context.Connection.LocalIpAddress, context.Connection.LocalPort));
        var connection = new BlipConnection(this, socket, new global::ConnectionInfo(endpoints), loggerFactory.CreateLogger<BlipConnection>());
        using var stopping = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token, context.RequestAborted);
        await connection.RunAsync(stopping.Token);
    }

    /// <summary>
    /// One console's connection: messages to the service arrive as a stream of MessagePack values
    /// (in WebSocket messages of any size); messages from the service go out gzipped and masked in
    /// frames. Until it authenticates, a console gets only the hello and the authentication replies;
    /// then it gets the state tree (the snapshot, then its changes) and its messages are handled.
    /// </summary>
    private sealed class BlipConnection
    {
        private const int FrameSize = 65536;

        private readonly BlipHostController host;
        private readonly WebSocket socket;
        private readonly global::ConnectionInfo connectionInfo;
        private readonly ILogger logger;
        private readonly Guid connectionId = Guid.NewGuid();
        private readonly MessageContext context;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly SerialDisposable dataSubscription = new SerialDisposable();
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private EndpointDescriptor? endpoint;
        private int sequence;

        public BlipConnection(BlipHostController host, WebSocket socket, global::ConnectionInfo connectionInfo, ILogger logger)
        {
            this.host = host;
            this.socket = socket;
            this.connectionInfo = connectionInfo;
            this.logger = logger;
            context = new MessageContext(connectionId);
            subscriptions.Add(dataSubscription);
        }

        public async Task RunAsync(CancellationToken stopping)
        {
            try
            {
                Send(new BlipHelloFromService(host.GetMetrics(), host.GetAuthenticationMechanisms(), null));
                var pending = new List<byte>();
                var buffer = new byte[16384];
                while (socket.State == WebSocketState.Open && !stopping.IsCancellationRequested)
                {
                    WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, stopping);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    pending.AddRange(new ArraySegment<byte>(buffer, 0, received.Count));
                    foreach (BlipMessageToService message in TakeMessages(pending))
                    {
                        await HandleAsync(message);
                    }
                }
            }
            catch (Exception e) when (IsIgnorableException(e))
            {
            }
            finally
            {
                subscriptions.Dispose();
            }
        }

        /// <summary>
        /// The whole MessagePack values at the start of the received bytes; a value still
        /// incomplete stays for the next receive.
        /// </summary>
        private static List<BlipMessageToService> TakeMessages(List<byte> pending)
        {
            var messages = new List<BlipMessageToService>();
            while (pending.Count > 0)
            {
                var bytes = new ReadOnlySequence<byte>(pending.ToArray());
                var reader = new MessagePackReader(bytes);
                try
                {
                    reader.Skip();
                }
                catch (EndOfStreamException)
                {
                    break;
                }
                int length = (int)reader.Consumed;
                messages.Add(MessagePackSerializer.Deserialize<BlipMessageToService>(bytes.Slice(0, length)));
                pending.RemoveRange(0, length);
            }
            return messages;
        }

        private async Task HandleAsync(BlipMessageToService message)
        {
            switch (message)
            {
                case BlipAuthenticateMessageToService authenticate:
                    await AuthenticateAsync(authenticate);
                    return;
                case BlipAuthenticateRespondToChallengeMessageToService:
                    // No mechanism here asks a challenge, so there is none to answer.
                    Send(new BlipAuthenticationResponseMessageFromService(endpoint != null, GetPermission(), false));
                    return;
                case BlipShunAuthenticationMessageToService shun:
                    SetEndpoint(null);
                    Send(new BlipAuthenticationShunnedMessageFromService(true, shun.BecauseOfInvalidation));
                    return;
            }
            EndpointDescriptor? current = endpoint;
            if (current == null)
            {
                logger.LogInformation(nameof(HandleAsync) + " {Message} before authentication", message.GetType().Name);
                return;
            }
            Action<BlipMessageFromService> respond = Send;
            MessageRouter router = host.blipRouter;
            switch (message)
            {
                case BlipSubscribeToMessageToService subscribe:
                    Subscribe(subscribe.SubscriptionType);
                    break;
                case BlipQueryMetricsMessageToService:
                    Send(new BlipMetricList(host.GetMetrics()));
                    break;
                case BlipDetectTransportTypeMessageToService:
                    Send(new BlipTransportTypeMessageFromService(nameof(WebSocket), connectionId));
                    break;
                case BlipTestWriteMessageToService test:
                    logger.LogInformation(nameof(BlipTestWriteMessageToService) + " {Text}", test.Test);
                    break;
                case BlipOperationalCommandMessageToService command when command.Command == BlipOperationalCommand.Restart:
                    router.IsAccessible(current);
                    break;
                case BlipOperationalCommandMessageToService command when command.Command == BlipOperationalCommand.Upgrade:
                    router.CanSubscribe(current, command.Parameter, respond);
                    break;
                case BlipOperationalCommandMessageToService command when command.Command == BlipOperationalCommand.TriggerLicenseCheck:
                    router.CanWrite(current);
                    break;
                case BlipOperationalCommandMessageToService command when command.Command == BlipOperationalCommand.TriggerMetrics:
                    Send(new BlipMetricList(host.GetMetrics()));
                    break;
                case BlipPairWithAccountMessageToService pair:
                    router.CanUpdate(current, pair.AccountPairingKey, pair.RememberKey);
                    break;
                case BlipUnpairWithAccountMessageToService:
                    router.CanRead(current);
                    break;
                case BlipTriggerLicenseCheckMessageToService:
                    router.Reset();
                    break;
                default:
                    router.Dispatch(current, message, respond, context);
                    break;
            }
        }

        /// <summary>
        /// Asks the authorizer whose mechanism the console names; an endpoint it grants
        /// authenticates the connection, which then receives the state tree.
        /// </summary>
        private async Task AuthenticateAsync(BlipAuthenticateMessageToService authenticate)
        {
            var request = new CredentialRequest(connectionInfo, host.hostContext.CurrentSession.Value(), new AdminBlockList(Array.Empty<Guid>()), logger);
            Task<EndpointResult>? pending = host.adminLogin.HandleRequest(authenticate.Mechanism, authenticate.Token, request)
                ?? host.adminCommand.HandleCommand(authenticate.Mechanism, authenticate.Token, request);
            EndpointResult? result = pending == null ? null : await pending;
            EndpointDescriptor? granted = result == null || result.IsRejected() ? null : result.GetDescriptor();
            UserRole? role = granted?.RateLimit();
            Send(new BlipAuthenticationResponseMessageFromService(granted != null, role == null ? null : (AuthenticationTicketUserPermission)(int)role.Value, false));
            SetEndpoint(granted);
        }

        private AuthenticationTicketUserPermission? GetPermission()
        {
            UserRole? role = endpoint?.RateLimit();
            return role == null ? null : (AuthenticationTicketUserPermission)(int)role.Value;
        }

        /// <summary>
        /// An authenticated connection gets the snapshot now and each change after it; losing the
        /// endpoint stops them.
        /// </summary>
        private void SetEndpoint(EndpointDescriptor? granted)
        {
            endpoint = granted;
            if (granted == null)
            {
                dataSubscription.Disposable = null;
                return;
            }
            BlipDataSnapshots? snapshots = host.snapshots.Value();
            if (snapshots != null)
            {
                Send(new BlipUpdateDataSnapshotMessageFromService(snapshots.Full, connectionId));
            }
            dataSubscription.Disposable = host.incrementalUpdates
                .Where(update => update.Full.Changes.Count > 0)
                .Subscribe(update => Send(new BlipUpdateDataIncrementalMessageFromService(update.Full, connectionId)));
        }

        private void Subscribe(BlipSubscribeToMessageToServiceSubscriptionType subscriptionType)
        {
            if (subscriptionType == BlipSubscribeToMessageToServiceSubscriptionType.Observation)
            {
                subscriptions.Add(host.detectorHost.GetObservations()
                    .Subscribe(records => Send(new BlipObservationList(records.Select(record => record.ToObservation()).ToArray()))));
            }
            else if (subscriptionType == BlipSubscribeToMessageToServiceSubscriptionType.Metric)
            {
                Send(new BlipMetricList(host.GetMetrics()));
            }
        }

        /// <summary>
        /// Sends one message: gzipped MessagePack, masked, in one frame or (when large) in
        /// numbered frames of one message id.
        /// </summary>
        private void Send(BlipMessageFromService message)
        {
            var packed = new MemoryStream();
            using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
            {
                gzip.Write(MessagePackSerializer.Serialize(message));
            }
            byte[] bytes = packed.ToArray();
            Guid messageId = Guid.NewGuid();
            int seq = Interlocked.Increment(ref sequence);
            int count = (bytes.Length + FrameSize - 1) / FrameSize;
            var frames = new List<byte[]>();
            for (int i = 0; i < Math.Max(count, 1); i++)
            {
                byte[] part = bytes.Skip(i * FrameSize).Take(FrameSize).ToArray();
                byte[] mask = RandomNumberGenerator.GetBytes(4);
                for (int j = 0; j < part.Length; j++)
                {
                    part[j] ^= mask[j % 4];
                }
                frames.Add(MessagePackSerializer.Serialize(new BlipMessageFrame(messageId, seq, i, part, count > 1 ? count : 0, (mask[0], mask[1], mask[2], mask[3]))));
            }
            _ = WriteAsync(frames);
        }

        private async Task WriteAsync(IReadOnlyList<byte[]> frames)
        {
            await sendLock.WaitAsync();
            try
            {
                foreach (byte[] frame in frames)
                {
                    if (socket.State != WebSocketState.Open)
                    {
                        return;
                    }
                    await socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);
                }
            }
            catch (Exception e) when (IsIgnorableException(e))
            {
            }
            finally
            {
                sendLock.Release();
            }
        }
    }

    readonly AdminLoginHandler adminLogin = new AdminLoginHandler();
    readonly AdminCommandHandler adminCommand = new AdminCommandHandler();

    /// <summary>
    /// The mechanisms a console may authenticate with.
    /// </summary>
    IReadOnlyList<string> GetAuthenticationMechanisms() => new[] { adminLogin.Route, adminCommand.CommandName };

    /// <summary>
    /// The service's metrics as it last took them.
    /// </summary>
    IReadOnlyList<BlipMetric> GetMetrics() => blockingProvider.ToBlipMetrics(null);
}
