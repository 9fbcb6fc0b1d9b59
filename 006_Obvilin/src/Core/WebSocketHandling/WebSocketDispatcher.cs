/*
 * Wraps one WebSocket, or a chain of client sockets that it reconnects, in two background loops
 * and a pair of channels, so callers exchange whole binary messages instead of frames.
 * ReadMessages reassembles received fragments into complete messages and posts them to an
 * unbounded channel. IncomingMessages and the pump job started by PumpMessages consume that
 * channel. EnqueueMessage posts WriteRecord entries to a bounded channel, and WriteMessages splits
 * each entry into 1024-byte frames. Each state change is pushed into a BehaviorSubject, and
 * ConnectAndStartDispatching subscribes to its Closed and Aborted values to build a new
 * ClientWebSocket through PerformReconnection. The loops start only through StartDispatching or
 * ConnectAndStartDispatching, and Dispose stops them by cancelling the dispatcher's own token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Core.WebSocketHandling
{
    /// <summary>
    /// The channels are created once and outlive reconnections, so messages keep flowing through
    /// the same IncomingMessages sequence when the underlying socket changes.
    /// </summary>
    internal class WebSocketDispatcher : IDisposable
    {
        /// <summary>
        /// Replaced by PerformReconnection on each new attempt. The read and write loops copy it
        /// into a local at start, so a replacement does not affect loops already running against
        /// the previous socket.
        /// </summary>
        private WebSocket _webSocket;
        /// <summary>
        /// Cancelled when either the caller's token or _ownCancellationTokenSource is cancelled,
        /// through the linked source built in the constructor. It bounds IncomingMessages,
        /// StartDispatching and every ConnectionAttempt.
        /// </summary>
        private readonly CancellationToken _effectiveToken;
        private readonly ChannelReader<Memory<byte>> _incomingReads;
        /// <summary>
        /// Upper bound in bytes for one reassembled incoming message; ReadMessages closes with
        /// MessageTooBig once the running total exceeds it.
        /// </summary>
        private readonly int _maxAllowedSizePerMessages;
        private readonly string _debugName;
        private CancellationToken _providedToken;
        /// <summary>
        /// Cancelled by ReadMessages on an oversized message and by Dispose, which ends everything
        /// linked to _effectiveToken.
        /// </summary>
        private CancellationTokenSource _ownCancellationTokenSource;
        private CancellationTokenSource _combinedCancellationTokenSource;
        private Task _readMessagesTask;
        private Task _writeMessagesTask;
        /// <summary>
        /// Set only by PerformReconnection. Its ID tags WriteRecords, and its token stops the loops
        /// of that connection when the next attempt disposes it.
        /// </summary>
        private ConnectionAttempt _currentConnectionAttempt;
        private ReconnectionInfo _reconnectionInfo;
        /// <summary>
        /// Handler kept from PumpMessages so PerformReconnection can start a fresh pump job after
        /// reconnecting.
        /// </summary>
        private Func<Memory<byte>, PumpMessageControl, Task> _durableMessagePump;
        /// <summary>
        /// Non-null while a pump job is running. It is checked and changed under _lock, so at most
        /// one job consumes IncomingMessages at a time.
        /// </summary>
        private Guid? _currentPumpJob;

        /// <summary>
        /// Starts at Connecting. As a BehaviorSubject it hands its latest state to each new
        /// subscriber, so a subscriber added after a Closed push is notified at once.
        /// </summary>
        private readonly BehaviorSubject<WebSocketState> _currentWebSocketState = new BehaviorSubject<WebSocketState>(WebSocketState.Connecting);
        /// <summary>
        /// Guards the state subject against use after disposal, the swap of
        /// _currentConnectionAttempt, the pump job slot and the duplicate-closure check in
        /// ConnectAndStartDispatching.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// No-op defaults, so logging calls need no null checks until SetDebugLogger or
        /// SetDebugBlackBoxLogger replaces them.
        /// </summary>
        private Action<string> _debugLog = s => { };
        private Action<(string, string, string)> _debugBlackBoxLog = s => { };
        /// <summary>
        /// Holds the subscriptions from WhenClosedOrAborted; Dispose clears it first so shutdown
        /// state changes no longer trigger reconnection.
        /// </summary>
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

        /// <summary>
        /// Builds the token chain and channels but starts no loops. The write channel holds 256
        /// records, so EnqueueMessage waits when it is full, while the read channel is unbounded.
        /// IncomingMessages reads the shared channel and ends when _effectiveToken is cancelled.
        /// </summary>
        public WebSocketDispatcher(WebSocket webSocket, int maxAllowedSizePerMessages, string debugName, CancellationToken token)
        {
            _webSocket = webSocket;
            _providedToken = token;
            CancellationTokenTracing.NameNote(_providedToken, debugName + "-provided");
            _maxAllowedSizePerMessages = maxAllowedSizePerMessages;
            _debugName = debugName;
            _ownCancellationTokenSource = new CancellationTokenSource();
            CancellationTokenTracing.NameNote(_ownCancellationTokenSource, debugName + "-own");
            _combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_providedToken, _ownCancellationTokenSource.Token);
            _effectiveToken = _combinedCancellationTokenSource.Token;
            CancellationTokenTracing.NameNote(_combinedCancellationTokenSource, debugName + "-combined");
            ChannelPendingWrites = Channel.CreateBounded<WriteRecord>(256);
            ChannelIncomingReads = Channel.CreateUnbounded<Memory<byte>>();
            _incomingReads = ChannelIncomingReads.Reader;
            IncomingMessages = ChannelReaderExtensions.ReadAllAsync(_incomingReads, _effectiveToken);
        }

        public IObservable<WebSocketState> CurrentState => _currentWebSocketState.AsObservable();

        public IAsyncEnumerable<Memory<byte>> IncomingMessages { get; }

        /// <summary>
        /// Completes when both loops of the latest StartDispatchingWithToken call have finished. It
        /// is null until a loop is started and is reassigned on each reconnection.
        /// </summary>
        public Task DoneSendingAndReceiving { get; private set; }

        public Channel<Memory<byte>> ChannelIncomingReads { get; }

        public Channel<WriteRecord> ChannelPendingWrites { get; }

        /// <summary>
        /// The IsDisposed check and the OnNext run under _lock, so Dispose cannot dispose the
        /// subject between them. The same state can be pushed several times, for example Closed
        /// from both loops.
        /// </summary>
        private void SignalCurrentWebSocketState()
        {
            lock (_lock)
            {
                if (_currentWebSocketState.IsDisposed)
                {
                    return;
                }

                CheckAndLogIfWebSocketIsAborted();
                _currentWebSocketState.OnNext(_webSocket.State);
            }
        }

        /// <summary>
        /// Only logs and does not change state. A stack trace is captured so the log shows which
        /// call path observed Aborted.
        /// </summary>
        private void CheckAndLogIfWebSocketIsAborted()
        {
            if (_webSocket.State == WebSocketState.Aborted)
            {
                StackTrace trace = new StackTrace();
                _debugLog($"TRANSITIONING INTO ABORTED!!!!! trace: {trace}");
                _debugBlackBoxLog(("websocket-aborted", trace.ToString(), "websocket arrived in Aborted"));
            }
        }

        /// <summary>
        /// Receives into one 2048-byte buffer and copies each fragment into parts until
        /// EndOfMessage, then joins them into one array and writes it to the incoming channel.
        /// Example: a 5000-byte message arriving as fragments of 2048, 2048 and 904 bytes is joined
        /// into one 5000-byte array. The loop runs while the captured socket is Open. Cancellation
        /// is logged rather than rethrown, and the finally step always publishes the final state.
        /// </summary>
        private async Task ReadMessages(CancellationToken cancellationToken)
        {
            ChannelWriter<Memory<byte>> incomingWriter = ChannelIncomingReads.Writer;
            Memory<byte> buffer = new Memory<byte>(new byte[2048]);
            List<byte[]> parts = new List<byte[]>();
            int totalSize = 0;
            // Captured once so log lines keep naming the attempt this loop started with, even
            // after _currentConnectionAttempt moves on.
            string startedConnectionID = _currentConnectionAttempt?.ConnectionAttemptID ?? "<noattempt>";
            WebSocket webSocket = _webSocket;

            try
            {
                try
                {
                    while (webSocket.State == WebSocketState.Open)
                    {
                        CheckAndLogIfWebSocketIsAborted();
                        _debugLog("ReadMessages; " + _debugName + " " + startedConnectionID + "; receiving...");

                        ValueWebSocketReceiveResult result = await webSocket.ReceiveAsync(buffer, cancellationToken);

                        _debugLog($"ReadMessages; {_debugName} {startedConnectionID}; received {result.MessageType}");
                        CheckAndLogIfWebSocketIsAborted();

                        // On a peer Close, the close handshake is completed without a token so
                        // cancellation cannot cut it short. The state is published before and
                        // after. The continue re-tests the loop condition, which ends the loop
                        // once the socket is no longer Open.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            SignalCurrentWebSocketState();
                            await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                            SignalCurrentWebSocketState();
                            continue;
                        }

                        // Only binary messages are accepted. A text frame makes this side close
                        // the socket with a reason, which also ends the loop.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            SignalCurrentWebSocketState();
                            await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "text messages not supported", cancellationToken);
                            SignalCurrentWebSocketState();
                            continue;
                        }

                        // ToArray copies the received bytes out of the shared buffer, because the
                        // next ReceiveAsync overwrites it.
                        parts.Add(buffer.Slice(0, result.Count).ToArray());
                        totalSize += result.Count;

                        // The running total is checked per fragment, so an oversized message is
                        // rejected before it is fully received. With a limit of 4096 and 2048-byte
                        // fragments, the third fragment brings the total to 6144 and closes the
                        // socket. Cancelling the own token then stops the writer and every other
                        // consumer of _effectiveToken, not only this loop.
                        if (_maxAllowedSizePerMessages < totalSize)
                        {
                            await webSocket.CloseAsync(WebSocketCloseStatus.MessageTooBig, "Message too big", cancellationToken);
                            _ownCancellationTokenSource.Cancel();
                            return;
                        }

                        if (!result.EndOfMessage)
                        {
                            continue;
                        }

                        // The total is known only now, so the final array is allocated once and
                        // each part is copied at its running offset.
                        Memory<byte> message = new Memory<byte>(new byte[totalSize]);
                        int offset = 0;
                        foreach (byte[] part in parts)
                        {
                            int length = part.Length;
                            part.CopyTo(message.Slice(offset, length));
                            offset += length;
                        }

                        // Reset before the next message so parts from one message never carry into
                        // the next.
                        parts.Clear();
                        totalSize = 0;

                        // The channel is unbounded, so this write completes without waiting for a
                        // consumer.
                        await incomingWriter.WriteAsync(message, cancellationToken);
                    }

                    _debugLog($"ReadMessages; {_debugName} {startedConnectionID}; state is no longer Open, it is instead {webSocket.State}; close? {webSocket.CloseStatus} descr {webSocket.CloseStatusDescription}");
                }
                catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
                {
                    // Cancellation through this loop's own token is the expected way to stop, so
                    // it is logged and swallowed.
                    _debugLog("ReadMessages; " + _debugName + " " + startedConnectionID + "; websocket cancellation token was canceled at " + e.StackTrace);
                }
                catch (OperationCanceledException e)
                {
                    // Any other OperationCanceledException is also logged and swallowed instead of
                    // faulting the task.
                    _debugLog("ReadMessages; " + _debugName + " " + startedConnectionID + "; websocket cancelled but with unrelated cancellation token!? " + e.StackTrace);
                }
            }
            finally
            {
                SignalCurrentWebSocketState();
            }
        }

        /// <summary>
        /// Drains the pending-writes channel while the captured socket is Open, sending each record
        /// as binary frames of at most 1024 bytes and invoking its callback afterwards. The nested
        /// loops wait for data when the channel is empty, then take every record already queued
        /// without awaiting again. Cancellation ends the loop and is logged rather than rethrown,
        /// and the finally step publishes the final state.
        /// </summary>
        private async Task WriteMessages(CancellationToken cancellationToken)
        {
            WebSocket webSocket = _webSocket;
            // Null when dispatching was started through StartDispatching without a connection
            // attempt; it is kept unformatted for the cardinality comparison below.
            string actualStartedConnectionID = _currentConnectionAttempt?.ConnectionAttemptID;
            string startedConnectionID = actualStartedConnectionID ?? "<noattempt>";
            ChannelReader<WriteRecord> pendingWritesReader = ChannelPendingWrites.Reader;

            _debugLog("WriteMessages; " + _debugName + " " + startedConnectionID + "; start loop (this is " + actualStartedConnectionID + ")");

            try
            {
                while (webSocket.State == WebSocketState.Open)
                {
                    while (webSocket.State == WebSocketState.Open && await pendingWritesReader.WaitToReadAsync(cancellationToken))
                    {
                        while (webSocket.State == WebSocketState.Open && pendingWritesReader.TryRead(out WriteRecord record))
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            (Memory<byte> mem, Action after, string cardinality) = record;

                            _debugLog($"WriteMessages; {_debugName} {startedConnectionID}; dequeued message of total {mem.Length} bytes; cardinality={cardinality} (this is {actualStartedConnectionID}; current is {Volatile.Read(ref _currentConnectionAttempt)?.ConnectionAttemptID})");

                            // A record tied to a specific attempt is sent only by the loop started
                            // for that attempt; any other loop takes it off the channel and drops
                            // it. A loop with no attempt of its own drops every record whose
                            // required ID is non-null. Records with a null ID are sent by
                            // whichever loop reads them.
                            if (cardinality != null && cardinality != actualStartedConnectionID)
                            {
                                _debugLog($"WriteMessages; {_debugName} {startedConnectionID}; skipping message of total {mem.Length} bytes due to cardinality={cardinality} (this is {actualStartedConnectionID})");
                                continue;
                            }

                            // Splits the message into 1024-byte frames and flags the last one as
                            // the end. Example: 2500 bytes go out as 1024, 1024 and 452, with
                            // isEnd true only on the third. An empty message still goes out as one
                            // zero-length frame with isEnd set, because the do-while body runs
                            // once.
                            int tot = mem.Length;
                            int cursor = 0;
                            bool isEnd;

                            do
                            {
                                int length = cursor + 1024 > tot ? tot - cursor : 1024;
                                isEnd = cursor + length == tot;
                                Memory<byte> chunk = mem.Slice(cursor, length);

                                try
                                {
                                    CheckAndLogIfWebSocketIsAborted();
                                    cancellationToken.ThrowIfCancellationRequested();
                                    _debugLog($"WriteMessages; {_debugName} {startedConnectionID}; sending {chunk.Length} bytes...");
                                    await webSocket.SendAsync((ReadOnlyMemory<byte>)chunk, WebSocketMessageType.Binary, isEnd, cancellationToken);
                                    _debugLog($"WriteMessages; {_debugName} {startedConnectionID}; sent {chunk.Length} bytes");
                                    CheckAndLogIfWebSocketIsAborted();
                                }
                                catch (WebSocketException e)
                                {
                                    // A WebSocketException is logged and the chunk loop moves on.
                                    // An Aborted socket is published so subscribers, including the
                                    // reconnection logic, see it.
                                    _debugLog($"WriteMessages; {_debugName} {startedConnectionID}; caught exception: {e}; state = {webSocket.State}; close? {webSocket.CloseStatus} descr {webSocket.CloseStatusDescription}");

                                    if (webSocket.State == WebSocketState.Aborted)
                                    {
                                        SignalCurrentWebSocketState();
                                    }
                                }

                                cursor += length;
                            }
                            while (!isEnd);

                            // Runs once the chunk loop has ended, and only for records that were
                            // not skipped.
                            after?.Invoke();
                        }
                    }
                }

                _debugLog($"WriteMessages; {_debugName}; state is no longer Open, it is instead {webSocket.State}; close? {webSocket.CloseStatus} descr {webSocket.CloseStatusDescription}");
            }
            catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
            {
                _debugLog("WriteMessages; websocket cancellation token was canceled at " + e.StackTrace);
            }
            catch (OperationCanceledException e)
            {
                _debugLog("WriteMessages; websocket cancelled but with unrelated cancellation token!? " + e.StackTrace);
            }
            finally
            {
                _debugLog("WriteMessages; " + _debugName + " " + startedConnectionID + "; end loop (this is " + actualStartedConnectionID + "; current is " + Volatile.Read(ref _currentConnectionAttempt)?.ConnectionAttemptID + ")");
                SignalCurrentWebSocketState();
            }
        }

        /// <summary>
        /// A null argument leaves the current logger in place.
        /// </summary>
        public void SetDebugLogger(Action<string> debugLogger)
        {
            if (debugLogger != null)
            {
                _debugLog = debugLogger;
            }
        }

        public void SetDebugBlackBoxLogger(Action<(string, string, string)> debugBlackBoxLogger)
        {
            if (debugBlackBoxLogger != null)
            {
                _debugBlackBoxLog = debugBlackBoxLogger;
            }
        }

        /// <summary>
        /// Unless canBeResentOnDifferentConnection is true, the record is tied to the attempt
        /// current at enqueue time, so a write loop for a later attempt drops it instead of sending
        /// it on the new socket. The returned task completes once the record is in the channel, not
        /// when it is sent; whenWritten reports the send.
        /// </summary>
        public async Task EnqueueMessage(byte[] msg, bool canBeResentOnDifferentConnection = false, Action whenWritten = null)
        {
            string requiredConnectionAttemptID = canBeResentOnDifferentConnection ? null : Volatile.Read(ref _currentConnectionAttempt)?.ConnectionAttemptID;
            await Write(new WriteRecord(msg.AsMemory(), whenWritten, requiredConnectionAttemptID));
        }

        private async Task Write(WriteRecord writeRecord)
        {
            // Passing default means no cancellation, so with 256 records already pending this
            // waits until the writer frees a slot.
            await ChannelPendingWrites.Writer.WriteAsync(writeRecord, default);
        }

        /// <summary>
        /// Publishes the new socket's state before the loops start, so the subject reflects that
        /// socket. Both loops then start with the same token.
        /// </summary>
        private void StartDispatchingWithToken(CancellationToken token)
        {
            _currentWebSocketState.OnNext(_webSocket.State);
            _readMessagesTask = ReadMessages(token);
            _writeMessagesTask = WriteMessages(token);
            DoneSendingAndReceiving = Task.WhenAll(_writeMessagesTask, _readMessagesTask);
        }

        /// <summary>
        /// Starts the loops on the socket given to the constructor, without reconnection, under
        /// _effectiveToken.
        /// </summary>
        public void StartDispatching()
        {
            StartDispatchingWithToken(_effectiveToken);
        }

        /// <summary>
        /// Does nothing unless ConnectAndStartDispatching has stored reconnection info. Otherwise
        /// it swaps in a new attempt and disposes the previous one under _lock, which cancels that
        /// attempt's token and stops loops started for it. A new ClientWebSocket from the factory
        /// replaces _webSocket before connecting. A failed connect is reported through
        /// WhenConnectingFailed. On success it runs WhenConnected, then starts the loops on the
        /// attempt's token and restarts message pumping.
        /// </summary>
        private async Task PerformReconnection()
        {
            ReconnectionInfo info = _reconnectionInfo;
            if (info == null)
            {
                return;
            }

            ConnectionAttempt attempt = new ConnectionAttempt(_effectiveToken, _debugName);
            lock (_lock)
            {
                _currentConnectionAttempt?.Dispose();
                _currentConnectionAttempt = attempt;
            }

            ClientWebSocket webSocket = info.WebSocketFactory();
            _webSocket = webSocket;

            bool connected = false;
            try
            {
                await webSocket.ConnectAsync(info.Uri, _currentConnectionAttempt.CancellationToken);
                connected = true;
            }
            catch (Exception e)
            {
                info.WhenConnectingFailed(e);
            }

            if (connected)
            {
                await info.WhenConnected((_currentConnectionAttempt.ConnectionAttemptID, 0));
                StartDispatchingWithToken(_currentConnectionAttempt.CancellationToken);
                PumpAccordingToDurableMessagePump();
            }
        }

        /// <summary>
        /// Requires the constructor's socket to be a ClientWebSocket, though the first connection
        /// uses a new one from webSocketFactory. A Closed or Aborted state, or a failed connect,
        /// calls handleClosureAbortOrError. If shouldReconnectTask returns true, it waits 0.75
        /// seconds and runs PerformReconnection on the thread pool. The first connection also
        /// starts on the thread pool, so this method returns before connecting.
        /// </summary>
        public void ConnectAndStartDispatching(Uri uri, Func<(string, int), Task> whenConnected, Func<(int, ReconnectionReason, Exception, string), Task<bool>> shouldReconnectTask, Func<ClientWebSocket> webSocketFactory)
        {
            if (!(_webSocket is ClientWebSocket))
            {
                throw new InvalidOperationException("Can't perform ConnectAndStartDispatching on something else than a ClientWebSocket");
            }

            // Declared before ReconnectionInfo with a no-op body so the failure callback can refer
            // to it. The lambda captures the variable, so it calls the handler assigned below.
            Action<ReconnectionReason, Exception> handleClosureAbortOrError = (r, exc) => { };

            _reconnectionInfo = new ReconnectionInfo(uri, whenConnected, shouldReconnectTask, webSocketFactory, exception =>
            {
                handleClosureAbortOrError(ReconnectionReason.Error, exception);
            });

            // Remembers the attempt ID last handled, so repeated Closed or Aborted pushes for one
            // connection lead to at most one reconnection decision.
            string previouslyClosedConnectionID = null;

            handleClosureAbortOrError = (reason, exception) =>
            {
                lock (_lock)
                {
                    string connectionAttemptID = _currentConnectionAttempt?.ConnectionAttemptID;
                    _debugLog($"connection attempt ID {connectionAttemptID}; reason {reason}; exception {exception}");

                    // Example: both loops publish Closed for attempt X. The first call records X
                    // and proceeds, and the second finds X already recorded and returns.
                    if (previouslyClosedConnectionID == connectionAttemptID)
                    {
                        return;
                    }

                    previouslyClosedConnectionID = connectionAttemptID;
                }

                Task.Run(async () =>
                {
                    // Checked both before asking and after the delay, so a Dispose or caller
                    // cancellation during either wait stops the chain.
                    if (_effectiveToken.IsCancellationRequested)
                    {
                        _debugLog("has stopped, don't continue reconnecting. [A]");
                        return;
                    }

                    if (await shouldReconnectTask((0, reason, exception, _currentConnectionAttempt?.ConnectionAttemptID ?? "")))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.75));

                        if (_effectiveToken.IsCancellationRequested)
                        {
                            _debugLog("has stopped, don't continue reconnecting. [B]");
                            return;
                        }

                        await PerformReconnection();
                    }
                });
            };

            WhenClosedOrAborted(isClosed =>
            {
                if (isClosed)
                {
                    handleClosureAbortOrError(ReconnectionReason.Closed, null);
                    return;
                }

                handleClosureAbortOrError(ReconnectionReason.Aborted, null);
            });

            Task.Run(async () =>
            {
                await PerformReconnection();
            });
        }

        /// <summary>
        /// The subscription fires for each Closed or Aborted value pushed, passing true for Closed.
        /// Because of the BehaviorSubject, it also fires at once if the latest state already is one
        /// of them. Subscriptions are kept until Dispose.
        /// </summary>
        public void WhenClosedOrAborted(Action<bool> actIsClosed)
        {
            IDisposable subscription = _currentWebSocketState
                .Where(s => s == WebSocketState.Closed || s == WebSocketState.Aborted)
                .Subscribe(s => actIsClosed(s == WebSocketState.Closed));

            _compositeDisposable.Add(subscription);
        }

        /// <summary>
        /// Clears subscriptions first so the cancellation below cannot trigger reconnection. The
        /// IsDisposed check makes a second call skip Cancel on a source the first call already
        /// disposed. The subject is disposed under _lock, so SignalCurrentWebSocketState, which
        /// checks IsDisposed under the same lock, never pushes into a disposed subject.
        /// </summary>
        public void Dispose()
        {
            _compositeDisposable.Clear();
            if (!_currentWebSocketState.IsDisposed)
            {
                _ownCancellationTokenSource.Cancel();
            }

            lock (_lock)
            {
                _currentWebSocketState?.Dispose();
            }

            _ownCancellationTokenSource?.Dispose();
            _combinedCancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Stores the handler so it survives reconnections, then starts a pump job unless one is
        /// already running.
        /// </summary>
        public void PumpMessages(Func<Memory<byte>, PumpMessageControl, Task> messageHandler)
        {
            _durableMessagePump = messageHandler;

            if (IncomingMessages != null)
            {
                PumpAccordingToDurableMessagePump();
            }
        }

        /// <summary>
        /// The slot is claimed under _lock and released in the job's finally, so a call while a job
        /// is active is ignored, while a later call, such as after reconnection, starts a new one.
        /// Each message from IncomingMessages goes to the handler, and handler exceptions are
        /// logged before the next message. The job ends when the handler calls Stop, or when the
        /// enumeration ends or throws, for example on cancellation.
        /// </summary>
        private void PumpAccordingToDurableMessagePump()
        {
            Func<Memory<byte>, PumpMessageControl, Task> messagePump = _durableMessagePump;
            if (messagePump == null)
            {
                return;
            }

            lock (_lock)
            {
                if (_currentPumpJob.HasValue)
                {
                    _debugLog?.Invoke($"%%% ignored re-pumping messages %%% existing job={_currentPumpJob.Value}");
                    return;
                }

                _currentPumpJob = Guid.NewGuid();
            }

            Task.Run(async () =>
            {
                _debugLog?.Invoke($"%%% begin pumping messages %%% job={_currentPumpJob}");
                // One control per job, shared across its messages; after Stop the job ends, and
                // the next job starts with a fresh control.
                PumpMessageControl control = new PumpMessageControl();

                try
                {
                    await foreach (Memory<byte> message in IncomingMessages)
                    {
                        try
                        {
                            await messagePump(message, control);
                        }
                        catch (Exception e)
                        {
                            _debugLog?.Invoke($"%%% message handler failed %%% job={_currentPumpJob}; exception: {e}");
                        }

                        if (control.ShouldStop)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    _debugLog?.Invoke($"%%% stopped pumping messages %%% job={_currentPumpJob}");

                    lock (_lock)
                    {
                        _currentPumpJob = null;
                    }
                }
            });
        }

        /// <summary>
        /// A null RequiredConnectionAttemptID lets any write loop send the record; OnCompletion may
        /// be null.
        /// </summary>
        public record WriteRecord(Memory<byte> ToWrite, Action OnCompletion, string RequiredConnectionAttemptID);

        /// <summary>
        /// Gives each connection its own cancellation. Its token is cancelled either by the
        /// dispatcher's stopping token or by Dispose, which cancels the direct source before
        /// disposing both sources.
        /// </summary>
        private class ConnectionAttempt : IDisposable
        {
            private readonly CancellationTokenSource _directTokenSource;
            private readonly CancellationTokenSource _linkedTokenSource;

            public string DebugName { get; }

            /// <summary>
            /// The first dash-separated group of a new Guid string, eight hex characters, short
            /// enough for log lines.
            /// </summary>
            public string ConnectionAttemptID { get; } = Guid.NewGuid().ToString().Split('-')[0];

            public ConnectionAttempt(CancellationToken stoppingToken, string debugName)
            {
                DebugName = debugName;
                _directTokenSource = new CancellationTokenSource();
                CancellationTokenTracing.NameNote(_directTokenSource, debugName + "#connection-attempt-" + ConnectionAttemptID + "-direct");
                _linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, _directTokenSource.Token);
                CancellationTokenTracing.NameNote(_linkedTokenSource, debugName + "#connection-attempt-" + ConnectionAttemptID + "-linked");
            }

            public CancellationToken CancellationToken => _linkedTokenSource.Token;

            public void Dispose()
            {
                _directTokenSource.Cancel();
                _directTokenSource.Dispose();
                _linkedTokenSource.Dispose();
            }
        }

        private record ReconnectionInfo(
            Uri Uri,
            Func<(string, int), Task> WhenConnected,
            Func<(int, ReconnectionReason, Exception, string), Task<bool>> ShouldReconnectTask,
            Func<ClientWebSocket> WebSocketFactory,
            Action<Exception> WhenConnectingFailed);

        public record ClosedOrAbortInfo(bool wasClosed, string closedReason, Exception abortReason);

        /// <summary>
        /// Passed to the pump handler; once Stop is called, the pump job breaks after the current
        /// message's handler returns.
        /// </summary>
        public class PumpMessageControl
        {
            public bool ShouldStop { get; private set; }

            public void Stop()
            {
                ShouldStop = true;
            }
        }

        public enum ReconnectionReason
        {
            Closed = 0,
            Aborted = 1,
            Error = 2,
        }
    }
}
