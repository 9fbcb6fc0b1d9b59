/*
 * Wraps a client WebSocket for a binary message protocol. OnMessage writes each received buffer
 * into an unbounded channel, and IncomingMessages reads that channel, decodes each buffer with a
 * BlipFramer and drops those that fail. EnqueueMessage serializes outgoing messages with
 * MessagePack, and Write sends them in slices of at most 1024 bytes. A lock-guarded observable
 * mirrors the socket's State; decode failures, socket state callbacks and Close all refresh it,
 * and Close also cancels the token that ends IncomingMessages.
 */
using System.Linq;
using System.Net.WebSockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using MessagePack;

namespace Obvilin.Service.Shared
{
    public class BlipClient
    {
        /// <summary>
        /// Holds one received buffer; Memory refers to the caller's array rather than copying its
        /// bytes.
        /// </summary>
        public class BlipRead
        {
            public BlipRead(in Memory<byte> mem)
            {
                ReadMemory = mem;
            }

            public Memory<byte> ReadMemory { get; }
        }

        public class PendingBlipWrite
        {
            public PendingBlipWrite(in Memory<byte> mem)
            {
                WriteMemory = mem;
            }

            public Memory<byte> WriteMemory { get; }
        }

        private string _connectURL;

        private readonly Action<ClientWebSocket> _configureWebSocket;

        private ClientWebSocket? _clientWebSocket;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Reports Connecting until SignalCurrentWebSocketState first sees a different socket
        /// state.
        /// </summary>
        private readonly ObservableValue3<WebSocketState> _currentWebSocketState =
            new ObservableValue3<WebSocketState>(WebSocketState.Connecting, null);

        private ChannelReader<BlipRead> _incomingReads;

        private BlipWebSocketDispatcher? _webSocketDispatcher;

        private object _lock = new object();
        private readonly SerialDisposable _stateFlowDisposable = new SerialDisposable();

        private BlipFramer _blipFramer;

        private const int maxAllowedSizePerMessages = 20512000;

        private readonly Action<string> _logger;

        public BlipClient(string connectUrl, Action<ClientWebSocket> configureWebSocket, Action<string> logger)
        {
            _connectURL = connectUrl;
            _configureWebSocket = configureWebSocket;
            _blipFramer = new BlipFramer(logger);
            _logger = logger;
            _cancellationTokenSource = new CancellationTokenSource();
            // Bounded to 256 entries; with the default full mode, writers wait while the channel
            // is full.
            ChannelPendingWrites = Channel.CreateBounded<PendingBlipWrite>(256);
            ChannelIncomingReads = Channel.CreateUnbounded<BlipRead>();
            _incomingReads = ChannelIncomingReads.Reader;
            // Lazy: reading begins only when IncomingMessages is enumerated, and cancelling the
            // token in Close stops it with an OperationCanceledException.
            IncomingMessages = _incomingReads.ReadAllAsync(_cancellationTokenSource.Token)
                .Select(ParseRead)
                .Where(m => m != null)
                .Select(m => m!);
        }

        public IAsyncEnumerable<BlipMessageFromService> IncomingMessages { get; }

        public Channel<BlipRead> ChannelIncomingReads { get; }

        public Channel<PendingBlipWrite> ChannelPendingWrites { get; }

        /// <summary>
        /// Reads the cached state, not the live socket; both half-closed states count as closed,
        /// while None, Connecting and Open give false.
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

        public ObservableValue<WebSocketState> CurrentState => _currentWebSocketState.NonBlocking();

        /// <summary>
        /// Attempts a normal close handshake and swallows any failure, but still records the
        /// resulting state; the token is cancelled last, even when no socket exists.
        /// </summary>
        public async Task Close()
        {
            if (_clientWebSocket != null)
            {
                try
                {
                    await _clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty,
                        CancellationToken.None);
                }
                catch
                {
                }
                finally
                {
                    SignalCurrentWebSocketState();
                }
            }

            _cancellationTokenSource.Cancel();
        }

        public Task DoneSendingAndReceiving { get; private set; }

        /// <summary>
        /// Pushes the socket's live State only when it differs from the cached value, so
        /// subscribers see no repeated updates; requires _clientWebSocket to be set.
        /// </summary>
        private void SignalCurrentWebSocketState()
        {
            lock (_lock)
            {
                var currentWebSocketState = _clientWebSocket!.State;
                if (_currentWebSocketState.Value != currentWebSocketState)
                {
                    _currentWebSocketState.Update(currentWebSocketState);
                }
            }
        }

        /// <summary>
        /// Copies the buffer to an array for BlipFramer.Read; any exception yields null, which
        /// IncomingMessages filters out, and triggers a state refresh.
        /// </summary>
        private BlipMessageFromService? ParseRead(BlipRead r)
        {
            var mem = r.ReadMemory;
            var memArr = mem.ToArray();
            try
            {
                var msg = _blipFramer.Read(memArr);
                return msg;
            }
            catch
            {
                SignalCurrentWebSocketState();
                return null;
            }
        }

        private async Task OnMessage(Memory<byte> bytes, BlipWebSocketDispatcher.FrameControl control)
        {
            await ChannelIncomingReads.Writer.WriteAsync(new BlipRead(bytes));
        }

        private void OnWebSocketState(WebSocketState s)
        {
            SignalCurrentWebSocketState();
        }

        /// <summary>
        /// Sends at once through Write rather than through a queue, so the task completes after the
        /// last slice reaches the dispatcher.
        /// </summary>
        public async Task EnqueueMessage(BlipMessageToService msg)
        {
            var mem = MessagePackSerializer.Serialize(msg).AsMemory();
            await Write(new PendingBlipWrite(mem));
        }

        private async Task Write(PendingBlipWrite write)
        {
            // If the socket is not Open or Close has cancelled, the message is silently dropped
            // and never retried.
            if (_clientWebSocket!.State == WebSocketState.Open && !_cancellationTokenSource.Token.IsCancellationRequested)
            {
                var reserved = write.WriteMemory;

                int mem_bounds = reserved.Length;
                var count = 0;
                bool isEofStop;

                do
                {
                    // For 2500 bytes the slices are 1024 at 0, 1024 at 1024 and 452 at 2048, where
                    // count+next_stop reaches 2500 and ends the loop; an empty message sends one
                    // empty slice.
                    var next_stop = ((count + 1024) > mem_bounds) ? mem_bounds - count : 1024;
                    isEofStop = (count + next_stop == mem_bounds);

                    var mem = write.WriteMemory.Slice(count, next_stop);
                    // ToArray copies each slice, so the dispatcher receives its own array.
                    await _webSocketDispatcher!.SendAsync(mem.ToArray(), false, null);
                    count += next_stop;
                } while (!isEofStop);
            }
        }
    }
}
