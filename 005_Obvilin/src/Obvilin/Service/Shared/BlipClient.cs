using MessagePack;
using Microsoft.AspNetCore.Http;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Obvilin.Service.Shared
{
    public class BlipClient
    {
        private string _connectURL;
        private readonly Action<ClientWebSocket> _configureWebSocket;
        private ClientWebSocket _clientWebSocket;
        private CancellationTokenSource _cancellationTokenSource;
        private ChannelReader<BlipRead> _incomingReads;
        private readonly ObservableValue<WebSocketState> _currentWebSocketState;
        private object _lock;
        private WebSocketClient _webSocketDispatcher;
        private BlipFramer _blipFramer;
        /// <summary>
        /// Upper bound for a single message, in bytes.
        /// </summary>
        private const int maxAllowedSizePerMessages = 20512000;
        private readonly SerialDisposable _stateFlowDisposable;
        private readonly Action<string> _logger;

        /// <summary>
        /// Closes the client
        /// </summary>
        public async Task Close()
        {
            if(_clientWebSocket != null)
            {
                try
                {
                    // Close failures are swallowed, but the state is still re-read so observers
                    // see the final socket state.
                    await _clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
                catch { }
                finally
                {
                    SignalCurrentWebSocketState();
                }
            }
            // Cancels even when no socket was created; this assumes the token source already
            // exists.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Encodes the outgoing message and puts on the queue of outgoing messages
        /// </summary>
        public async Task EnqueueMessage(BlipMessageToService msg)
        {
            var mem = MessagePackSerializer.Serialize(msg).AsMemory();
            var write = new PendingBlipWrite(mem);
            await this.Write(write);
        }

        private async Task Write(PendingBlipWrite write)
        {
            // Messages are silently dropped unless the socket is open and the client is not
            // cancelled.
            if (_clientWebSocket.State == WebSocketState.Open && !_cancellationTokenSource.Token.IsCancellationRequested)
            {
                var mem = write.WriteMemory;
                var mLength = mem.Length;
                int start = 0;
                int len;
                bool isEnd;

                do
                {
                    // Chunks are at most 1024 bytes; a 2500-byte message goes out as 1024, 1024
                    // and 452.
                    len = start + 1024 > mLength ? mLength - start : 1024;
                    // Ends the loop once the last chunk reaches the full length; an empty message
                    // still sends one zero-length chunk.
                    isEnd = (start + len) == mLength;


                    Memory<byte> subMemory = write.WriteMemory.Slice(start, len);
                    await _webSocketDispatcher.WriteMessage(subMemory.ToArray());
                    start += len;
                }
                while (!isEnd);
            }
        }

        /// <summary>
        /// An infinitely-updating flow of messages received from the service
        /// </summary>
        public IAsyncEnumerable<BlipMessageFromService> IncomingMessages { get; }

        /// <summary>
        /// The channel that the client uses for incoming (read) data.
        /// Simply put incoming reads into this Channel and the client will deserialize them and emit the messages
        /// </summary>
        public Channel<BlipRead> ChannelIncomingReads { get; }

        /// <summary>
        /// The channel that the client uses to send outgoing (write) data
        /// </summary>
        public Channel<PendingBlipWrite> ChannelPendingWrites { get; }

        /// <summary>
        /// Whether the Websocket client is closed
        /// </summary>
        public bool IsClosed
        {
            get
            {
                // CloseSent and CloseReceived count as closed, so a half-closed connection already
                // reports true here.
                switch(this._currentWebSocketState.Value())
                {
                    case WebSocketState.Aborted:
                    case WebSocketState.CloseReceived:
                    case WebSocketState.CloseSent:
                    case WebSocketState.Closed:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The current state of the underlying websocket. Monitor this to find out if your connection is open or not.
        /// </summary>
        public StateObservable<WebSocketState> CurrentState
        {
            get { return _currentWebSocketState.AsObservable(); }
        }

        /// <summary>
        /// A Task that never finishes until the client is disconnected / closed / fails.
        /// </summary>
        public Task DoneSendingAndReceiving { get; private set; }


        /// <summary>
        /// Call this to check if the socket is closed or if it's open
        /// </summary>
        private void SignalCurrentWebSocketState()
        {
            // Locked so concurrent callers cannot interleave the read of the current value with
            // the update.
            lock (_lock)
            {
                var newState = _clientWebSocket.State;
                // Only real changes are published, so subscribers never see the same state twice
                // in a row.
                if (_currentWebSocketState.Value() != newState)
                {
                    _currentWebSocketState.Update(newState);
                }
            }
        }

        /// <summary>
        /// Magically converts the incoming Blip Read into the message
        /// </summary>
        private BlipMessageFromService ReadToMessage(BlipRead r)
        {
            var mem = r.ReadMemory;
            var bytes = mem.ToArray();
            BlipMessageFromService res;
            try
            {
                // A frame that cannot be decoded yields null instead of throwing; callers must
                // skip null messages.
                res = _blipFramer.Read(bytes);
            }
            catch
            {
                // A decoding failure may follow a dropped connection, so the socket state is
                // refreshed here.
                SignalCurrentWebSocketState();
                return null;
            }
            return res;
        }

        private async Task OnRead(Memory<byte> bytes, WebSocketClient.MessageControl control)
        {
            // Awaiting the write applies the channel's backpressure to the reader when the channel
            // is bounded.
            await ChannelIncomingReads.Writer.WriteAsync(new BlipRead(bytes));
        }

        private void OnStateChange(WebSocketState s)
        {
            SignalCurrentWebSocketState();
        }

        /// <summary>
        /// The read that is emitted from the incoming channel.
        /// </summary>
        public class BlipRead
        {
            public BlipRead(in Memory<byte> mem)
            {
                this.ReadMemory = mem;
            }
            public Memory<byte> ReadMemory { get; }
        }

        /// <summary>
        /// The bytes of an outgoing message, to be written to the websocket.
        /// </summary>
        public class PendingBlipWrite
        {
            public PendingBlipWrite(in Memory<byte> mem)
            {
                this.WriteMemory = mem;
            }
            public Memory<byte> WriteMemory { get; }
        }

    }
}
