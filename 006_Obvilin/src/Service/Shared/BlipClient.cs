/*
 * Keeps a reconnecting WebSocket link to a service through WebSocketDispatcher, sending
 * MessagePack-serialized messages in pieces of at most 1024 bytes and decoding received messages
 * with BlipFramer. Connect must run first, because it builds the dispatcher and every socket that
 * Write, Close and the state tracking then use. Received bytes go from the dispatcher into
 * ChannelIncomingReads, and IncomingMessages drains that channel, decodes each entry and drops
 * entries that produce no message. The socket state is copied into CurrentState on each dispatcher
 * state change, on Close and on a decode failure.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MessagePack;
using Newtonsoft.Json;
using System.Reactive.Linq;
using System.Security.Cryptography;
using MessagePack.Resolvers;
using Microsoft.AspNetCore.SignalR.Client;
using Obvilin.Core.Common;
using Obvilin.Core.WebSocketHandling;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using System.Reactive.Disposables;

namespace Obvilin.Service.Shared
{
    public class BlipClient
    {
        private string _connectURL;
        private readonly Action<ClientWebSocket> _configureWebSocket;

        /// <summary>
        /// Set by Connect's socket factory each time it creates a socket, so after a reconnect it
        /// holds the newest one; it is null before Connect.
        /// </summary>
        private ClientWebSocket? _clientWebSocket;
        /// <summary>
        /// Cancelled only by Close, and shared by IncomingMessages, Write, the dispatcher and the
        /// reconnect check.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private ChannelReader<BlipRead> _incomingReads;
        private readonly MutableCurrentValue<WebSocketState> _currentWebSocketState = new MutableCurrentValue<WebSocketState>(WebSocketState.Connecting);
        private object _lock = new object();

        WebSocketDispatcher? _webSocketDispatcher;

        private BlipFramer _blipFramer;

        /// <summary>
        /// Handed to the dispatcher in Connect; BlipFramer uses the same number as its frame limit.
        /// </summary>
        private const int maxAllowedSizePerMessages = 20512000;
        
        /// <summary>
        /// Assigning a new subscription disposes the previous one, so calling Connect again leaves
        /// a single state subscription.
        /// </summary>
        private readonly SerialDisposable _stateFlowDisposable = new SerialDisposable();
        private readonly Action<string> _logger;

        public async Task Close()
        {
            // Before Connect there is no socket, so Close only cancels the token.
            if (_clientWebSocket is { })
            {
                try
                {
                    await _clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch
                {
                    // whatever!
                }
                finally
                {
                    // This runs in finally so the mirrored state is refreshed whether the close
                    // handshake succeeded or threw.
                    SignalCurrentWebSocketState();
                }
            }

            // Cancelling ends IncomingMessages, turns Write into a no-op and makes the next
            // reconnect check return false.
            _cancellationTokenSource.Cancel();
        }

        public BlipClient(String connectUrl, Action<ClientWebSocket> configureWebSocket, Action<string> logger)
        {
            _connectURL = connectUrl;
            _configureWebSocket = configureWebSocket;
            _blipFramer = new BlipFramer(logger);
            _logger = logger;

            _cancellationTokenSource = new CancellationTokenSource();

            this.ChannelPendingWrites = Channel.CreateBounded<PendingBlipWrite>(256);
            // Unbounded, so the dispatcher's writes never wait for a slow consumer; unread
            // messages accumulate in memory.
            this.ChannelIncomingReads = Channel.CreateUnbounded<BlipRead>();
            this._incomingReads = this.ChannelIncomingReads.Reader;

            // Lazy: nothing is read until a caller enumerates, and cancelling the token ends the
            // enumeration.
            this.IncomingMessages =
                 this._incomingReads.ReadAllAsync(this._cancellationTokenSource.Token)
                .Select(r =>
                {
                    var data = r.ReadMemory.ToArray();
                    try
                    {
                        return this._blipFramer.Read(data);
                    }
                    catch
                    {
                        // A message that fails to decode refreshes the state and yields null,
                        // which the Where below filters out, and the stream goes on with the next
                        // read. Incomplete frames also return null and are dropped the same way.
                        SignalCurrentWebSocketState();
                        return null;
                    }
                })
                .Where(m => m is { })
                .Select(m => m!);
        }

        /// <summary>
        /// Opens the WebSocket and returns once the first connection stands; a dropped or failed
        /// connection is tried again after retryPeriod until the client is closed.
        /// </summary>
        public async Task Connect(TimeSpan retryPeriod)
        {
            // RunContinuationsAsynchronously keeps the rest of Connect from running inline inside
            // the dispatcher's whenConnected callback.
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Func<ClientWebSocket> webSocketFactory = () =>
            {
                var webSocket = new ClientWebSocket();
                _configureWebSocket?.Invoke(webSocket);
                _clientWebSocket = webSocket;
                return webSocket;
            };

            // The first socket is built here, and the same factory is also handed to the
            // dispatcher below.
            _webSocketDispatcher = new WebSocketDispatcher(webSocketFactory(), maxAllowedSizePerMessages, "blip", _cancellationTokenSource.Token);
            // The control argument is ignored, and every received payload is queued as a BlipRead.
            _webSocketDispatcher.PumpMessages(async (memory, control) => await ChannelIncomingReads.Writer.WriteAsync(new BlipRead(memory)));
            _stateFlowDisposable.Disposable = _webSocketDispatcher.CurrentState.Subscribe(_ => SignalCurrentWebSocketState());
            _webSocketDispatcher.ConnectAndStartDispatching(new Uri(_connectURL),
                whenConnected: _ =>
                {
                    connected.TrySetResult(true);
                    return Task.CompletedTask;
                },
                shouldReconnectTask: async _ =>
                {
                    // Each attempt waits retryPeriod and then allows a retry, unless Close has
                    // already cancelled the token.
                    await Task.Delay(retryPeriod);
                    return !_cancellationTokenSource.IsCancellationRequested;
                },
                webSocketFactory: webSocketFactory);
            await connected.Task;
        }

        public async Task EnqueueMessage(BlipMessageToService msg)
        {
            // Plain MessagePack with default options; no gzip, masking or framing is applied,
            // unlike received data.
            var rm = MessagePack.MessagePackSerializer.Serialize(msg).AsMemory();
            await Write(new PendingBlipWrite(rm));
        }

        private async Task Write(PendingBlipWrite write)
        {
            // Calling this before Connect throws NullReferenceException. When the socket is not
            // Open or the client is cancelled, the message is not sent and the call just
            // completes.
            if (_clientWebSocket!.State == WebSocketState.Open && !this._cancellationTokenSource.Token.IsCancellationRequested)
            {
                var tot = write.WriteMemory.Length;
                var cursor = 0;
                bool isEnd;
                do
                {
                    // For 2500 bytes the lengths are 1024, 1024 and 452, and isEnd turns true on
                    // the third. An empty message sends one zero-length piece.
                    var length = cursor + 1024 > tot ? tot - cursor : 1024;
                    isEnd = cursor + length == tot;
                    var writeSlice = write.WriteMemory.Slice(cursor, length);
                    // Each piece is copied into its own array and queued in order, one await at a
                    // time.
                    await _webSocketDispatcher!.EnqueueMessage(writeSlice.ToArray());
                    cursor += length;
                } while (!isEnd);
            }
        }

        public IAsyncEnumerable<BlipMessageFromService> IncomingMessages { get; }

        public Channel<BlipRead> ChannelIncomingReads { get; }

        public Channel<PendingBlipWrite> ChannelPendingWrites { get; }

        /// <summary>
        /// Reads the mirrored state rather than the live socket; None, Connecting and Open give
        /// false.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                switch (_currentWebSocketState.Value)
                {
                    case WebSocketState.Aborted:
                    case WebSocketState.CloseReceived:
                    case WebSocketState.CloseSent:
                    case WebSocketState.Closed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public ICurrentValue<WebSocketState> CurrentState => _currentWebSocketState.CurrentValue;

        private void SignalCurrentWebSocketState()
        {
            // The lock keeps read-compare-update atomic when the dispatcher callback, Close and a
            // decode failure signal at the same time.
            lock (_lock)
            {
                var newState = _clientWebSocket!.State;
                // Update is called only when the state actually changed, never for a repeat.
                if (_currentWebSocketState.Value != newState)
                {
                    _currentWebSocketState.Update(newState);
                }
            }
        }

        public Task? DoneSendingAndReceiving { get; private set; }

        public class PendingBlipWrite
        {
            /// <summary>
            /// The Memory is stored as given, so it shares the caller's buffer rather than copying
            /// the bytes.
            /// </summary>
            public PendingBlipWrite(in Memory<byte> mem)
            {
                this.WriteMemory = mem;
            }

            public Memory<byte> WriteMemory { get; }
        }

        public class BlipRead
        {
            public BlipRead(in Memory<byte> mem)
            {
                ReadMemory = mem;
            }

            public Memory<byte> ReadMemory { get; }
        }
    }
}
