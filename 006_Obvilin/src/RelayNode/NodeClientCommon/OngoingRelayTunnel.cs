/*
 * Runs one end of an encrypted tunnel to another node through a relay. The constructor creates an
 * ephemeral Curve25519 key pair and an RSA-signed negotiation message carrying a random nonce.
 * When the peer's negotiation arrives through HandleTunneledMessage, the peer's RSA key is fetched
 * from the key context and the signature is checked. The shared secret is then hashed into a
 * SecretBox key, and the peer's nonce is sent back sealed under that key. When the peer's verify
 * message opens to this side's own nonce, the state becomes verified, Encrypt callers waiting on
 * the state are released, and the dispatcher is marked Ready. From then on, inbound data is
 * decrypted into the dispatcher's channel, and outbound data flows from EnqueueMessage through
 * Encrypt to the sender.
 */
using Microsoft.Extensions.Logging;
using Sodium;
using Obvilin.Backend.Client;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNodeCommon;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Obvilin.RelayNode.NodeClientCommon
{
    internal class OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates> where TNodeIdentity : INodeIdentity<TNodeIdentityCertificates> where TNodeIdentityCertificates : class, INodeIdentityCertificates
    {
        readonly Func<RelayNodeTunnelMessageMessageToRelay, Task> _tunnelMessageSender;
        readonly INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> _nodeKeyContext;
        readonly TNodeIdentity _nodeIdentity;
        readonly int _reconnectionIndex;
        readonly Action<RelayTunnelPossibleReplacementInfo> _possibleReplacementHandler;
        /// <summary>
        /// Moves Initial → DiffieHellmanNegotiated → DiffieHellmanVerified, or to Cancelled from
        /// any state. It is read and written without a lock.
        /// </summary>
        private OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates>.State _state;
        /// <summary>
        /// RunContinuationsAsynchronously keeps Encrypt callers awaiting this task from running
        /// inline inside Verify or Cancel.
        /// </summary>
        private TaskCompletionSource<bool> _stateIsVerifiedTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly KeyPair _ownDiffieHellmanKeyPair;
        /// <summary>
        /// Null until HandleNegotiateDiffieHellman derives it.
        /// </summary>
        private byte[] _calculatedSecretHashedKey;
        private readonly RSA _ownNodeRSA;
        private readonly byte[] _ownNodePublicKey;
        private readonly RelayTunnelDispatcher _tunnelDispatcher;
        

        public OngoingRelayTunnel(Guid tunnelID, TunnelParticipantInfo otherTunnelParticipantInfo, Func<RelayNodeTunnelMessageMessageToRelay, Task> tunnelMessageSender, INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> nodeKeyContext, TNodeIdentity nodeIdentity, int reconnectionIndex, Action<RelayTunnelPossibleReplacementInfo> possibleReplacementHandler)
        {
            _tunnelMessageSender = tunnelMessageSender;
            _nodeKeyContext = nodeKeyContext;
            _nodeIdentity = nodeIdentity;
            _reconnectionIndex = reconnectionIndex;
            _possibleReplacementHandler = possibleReplacementHandler;
            TunnelID = tunnelID;
            OtherTunnelParticipantInfo = otherTunnelParticipantInfo;
            // Generated per instance, so each tunnel object negotiates with its own ephemeral
            // Diffie-Hellman key.
            _ownDiffieHellmanKeyPair = PublicKeyBox.GenerateKeyPair();
            _ownNodeRSA = _nodeIdentity.RSAKey;
            // Construction fails with ArgumentException when no public key can be taken from the
            // identity's RSA key.
            _ownNodePublicKey = RSACryptoHooks.CryptoHooksGetPublicKey(_ownNodeRSA) ?? throw new ArgumentException("Public key could not be extracted from node identity's RSA key", nameof(nodeIdentity));
            // Encrypt is passed in so that outgoing dispatcher messages wait for verification.
            // With CancellationToken.None, only the dispatcher's own source can cancel it.
            _tunnelDispatcher = new RelayTunnelDispatcher(otherTunnelParticipantInfo, tunnelID, Encrypt, tunnelMessageSender, CancellationToken.None);
            // Built once, so the nonce that Verify checks against stays fixed for the tunnel's
            // lifetime.
            var negotiationResult = MakeNegotiationMessage(_ownDiffieHellmanKeyPair);
            OwnNegotiationMessage = negotiationResult.message;
            OwnNegotiationMessageNonce = negotiationResult.nonce;
        }

        public TunnelParticipantInfo OtherTunnelParticipantInfo { get; set; }
        public RelayNodeNegotiateDiffieHellmanTunnelMessage OwnNegotiationMessage { get; }
        public byte[] OwnNegotiationMessageNonce { get; }

        (RelayNodeNegotiateDiffieHellmanTunnelMessage message, byte[] nonce) MakeNegotiationMessage(KeyPair ownDiffieHellmanKeyPair)
        {
            // 32 random bytes that the peer must return sealed under the shared key to prove it
            // derived that key.
            var nonce = SodiumCore.GetRandomBytes(32);

            // Contents are signed with the node's RSA key and carry the matching public key
            // alongside the Diffie-Hellman public key and the nonce.
            RelayNodeNegotiateDiffieHellmanTunnelMessage msg = new RelayNodeNegotiateDiffieHellmanTunnelMessage(
                new SignatureAndContentsNodeKey<RelayNodeNegotiateDiffieHellmanContents>(
                    new RelayNodeNegotiateDiffieHellmanContents(
                        nonce: nonce,
                        diffieHellmanPublicKey: ownDiffieHellmanKeyPair.PublicKey,
                        publicNodeKeyForSignature: _ownNodePublicKey),
                    _ownNodeRSA));

            return (msg, nonce);
        }

        public Guid TunnelID { get; }

        public async Task<RelayNodeDiffieHellmanEncryptedDataTunnelMessage?> Encrypt(byte[] message)
        {
            // Captured before the state check. If it were captured after Verify swapped in a new
            // source, this caller would wait on a task that only Cancel can complete.
            var stateIsVerifiedTask = _stateIsVerifiedTask.Task;
            if (_state != State.DiffieHellmanVerified)
            {
                // Verify completes this task, and Cancel completes it with false, so a caller
                // waiting here is released either way.
                await stateIsVerifiedTask;

                // Reached after Cancel completes the task with false, so the caller gets null.
                if (_state != State.DiffieHellmanVerified)
                {
                    return null;
                }
            }

            // A fresh random nonce for each message, sent alongside the ciphertext.
            var nonce = SecretBox.GenerateNonce();
            return new RelayNodeDiffieHellmanEncryptedDataTunnelMessage(SecretBox.Create(message, nonce, _calculatedSecretHashedKey), nonce);
        }

        public byte[]? Decrypt(RelayNodeDiffieHellmanEncryptedDataTunnelMessage encrypted)
        {
            // Data is rejected in the Negotiated state too, so messages arriving between
            // negotiation and verification yield null.
            if(_state != State.DiffieHellmanVerified)
            {
                return null;
            }

            var combined = SecretBox.Open(encrypted.EncryptedData, encrypted.Nonce, _calculatedSecretHashedKey);
            return combined;
        }

        /// <summary>
        /// A match proves the peer holds the same derived key and saw this side's negotiation
        /// nonce. The method is async but awaits nothing.
        /// </summary>
        public async Task<bool> Verify(RelayNodeVerifyDiffieHellmanTunnelMessage verifyDiffieHellmanTunnelMessage)
        {
            var nonce = verifyDiffieHellmanTunnelMessage.Nonce;
            var verified = Utilities.Compare(SecretBox.Open(verifyDiffieHellmanTunnelMessage.VerificationValue, nonce, _calculatedSecretHashedKey), OwnNegotiationMessageNonce);
            if (verified)
            {
                _state = State.DiffieHellmanVerified;
                _stateIsVerifiedTask.TrySetResult(true);
                // Once verified, Encrypt checks the state before awaiting, so the fresh source
                // only matters for a later Cancel.
                _stateIsVerifiedTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Runs on every successful Verify, reporting this tunnel as a possible replacement
                // for the same participant.
                _possibleReplacementHandler.Invoke(new RelayTunnelPossibleReplacementInfo(TunnelID, OtherTunnelParticipantInfo));
            }

            return verified;
        }

        public async Task<RelayNodeVerifyDiffieHellmanTunnelMessage?> HandleNegotiateDiffieHellman(RelayNodeNegotiateDiffieHellmanTunnelMessage diffieHellmanTunnelMessage)
        {
            // Goes through the key context's cache or directory lookup, using the participant's
            // node, account and relay type.
            var otherNodeKey = await _nodeKeyContext.GetPublicKeyAssociatedWithNode(OtherTunnelParticipantInfo.NodeID, _nodeIdentity, OtherTunnelParticipantInfo.AccountID, OtherTunnelParticipantInfo.RelayNodeType);
            if (otherNodeKey != null)
            {
                var contents = diffieHellmanTunnelMessage.SignatureAndContents.ReadFromContentsVerifySameKey(otherNodeKey);
                if (contents != null)
                {
                    // Both sides reach the same Curve25519 product from their own private key and
                    // the other's public key. SHA-256 turns it into the 32-byte key that SecretBox
                    // needs.
                    var calculatedSecret = ScalarMult.Mult(_ownDiffieHellmanKeyPair.PrivateKey, contents.DiffieHellmanPublicKey);
                    var calculatedSecretHashedKey = CryptoHash.Sha256(calculatedSecret);
                    _calculatedSecretHashedKey = calculatedSecretHashedKey;
                    // Only Negotiated: data is still refused until the peer's verify message
                    // arrives.
                    _state = State.DiffieHellmanNegotiated;

                    var nonce = contents.Nonce;

                    var nonceNonce = SecretBox.GenerateNonce();

                    // Echoes the peer's nonce, sealed with a newly generated SecretBox nonce that
                    // travels in the message.
                    var encrypted = new RelayNodeVerifyDiffieHellmanTunnelMessage(SecretBox.Create(nonce, nonceNonce, _calculatedSecretHashedKey), nonceNonce);
                    return encrypted;
                }
            }

            // Reached when no key was found or the signature check failed. The message carries the
            // known key, the key claimed in the message, and a dump of the unverified contents.
            throw new Exception($"other node key {OtherTunnelParticipantInfo.NodeID} was {(otherNodeKey == null ? "null" : $"not correct given passed data; known key is {BitConverter.ToString(RSACryptoHooks.CryptoHooksGetPublicKey(otherNodeKey))}")}; key signing message is {BitConverter.ToString(diffieHellmanTunnelMessage.SignatureAndContents.ReadFromContentsWithoutVerifying()?.PublicNodeKeyForSignature ?? Array.Empty<byte>())}  {ObjectDumper.DumpObjectToString(diffieHellmanTunnelMessage.SignatureAndContents.ReadFromContentsWithoutVerifying())}");
        }

        /// <summary>
        /// The first item holds the decrypted payload of a data message. The second item is true
        /// only when a verify message succeeds.
        /// </summary>
        public async Task<(byte[]? receivedDecryptedTunneledMessageOrNull, bool verified)> HandleTunneledMessage(RelayNodeTunnelMessage tunnelMessage, ILogger logger)
        {
            logger.LogTrace("received message in tunnel; {type}; state {state}", tunnelMessage.GetType(), _state);

            switch (tunnelMessage)
            {
                case RelayNodeDiffieHellmanEncryptedDataTunnelMessage encryptedDataTunnelMessage:
                {
                    var decrypted = Decrypt(encryptedDataTunnelMessage);
                    if (decrypted != null)
                    {
                        var dataVar = decrypted;// prevent lambda warning
                        // The payload is queued for the dispatcher's readers and is also returned
                        // to the caller.
                        _tunnelDispatcher.ReceiveDecryptedData(dataVar);
                        return (decrypted, false);
                    }
                    else
                    {
                        throw new Exception("received encrypted message that could not be decrypted because crypto setup is not done yet");
                    }
                }
                case RelayNodeNegotiateDiffieHellmanTunnelMessage negotiateDiffieHellmanTunnelMessage:
                {
                    var responseMessage = await HandleNegotiateDiffieHellman(negotiateDiffieHellmanTunnelMessage);
                    if (responseMessage != null)
                    {
                        // The relay message ID is the first hyphen-separated group of a new GUID,
                        // i.e. 8 hex characters.
                        var messageToRelay = new RelayNodeTunnelMessageMessageToRelay(TunnelID, ((RelayNodeTunnelMessage)responseMessage).ToMsgPackBytes(), Guid.NewGuid().ToString().Split('-', 2)[0]);
                        await _tunnelMessageSender.Invoke(messageToRelay);
                    }
                    break;
                }
                case RelayNodeVerifyDiffieHellmanTunnelMessage verifyDiffieHellmanTunnelMessage:
                {
                    // A verification that does not match falls through to (null, false).
                    if(await Verify(verifyDiffieHellmanTunnelMessage))
                    {
                        _tunnelDispatcher.MarkReady();
                        return (null, true);
                    }

                    break;
                }
            }

            return (null, false);
        }

        /// <summary>
        /// Releases waiting Encrypt calls with false, then fails the dispatcher, which cancels its
        /// reads, sends and pumping.
        /// </summary>
        public void Cancel()
        {
            _state = State.Cancelled;
            _stateIsVerifiedTask.TrySetResult(false);
            _tunnelDispatcher.Cancel();
        }

        enum State
        {
            Initial,
            DiffieHellmanNegotiated,
            DiffieHellmanVerified,
            Cancelled,
        }

        public ITunnelDispatcher Dispatcher => _tunnelDispatcher;

        /// <summary>
        /// Exposes the tunnel as a byte-message stream: sends go through the outer Encrypt and
        /// sender, and decrypted inbound data is buffered in an unbounded channel. State starts at
        /// NotReady and changes only through MarkReady and MarkFailed.
        /// </summary>
        class RelayTunnelDispatcher : ITunnelDispatcher
        {
            private readonly Channel<Memory<byte>> _channelIncomingReads;
            private readonly ChannelReader<Memory<byte>> _incomingReads;
            private readonly Func<byte[], Task<RelayNodeDiffieHellmanEncryptedDataTunnelMessage?>> _encrypt;
            private readonly Func<RelayNodeTunnelMessageMessageToRelay, Task> _messageSender;
            private readonly CancellationToken _providedToken;
            private readonly CancellationTokenSource _ownCancellationTokenSource;
            private readonly CancellationTokenSource _combinedCancellationTokenSource;
            private readonly CancellationToken _effectiveToken;
            public ICurrentValue<TunnelDispatcherState> CurrentState => _currentState.CurrentValue;

            void UpdateState(TunnelDispatcherState state)
            {
                lock(_lock)
                {
                    _currentState.Update(state);// possibility to dedup updates, but not needed right now since we're the only ones with write-access to this state control
                }
            }

            public TunnelParticipantInfo OtherTunnelParticipantInfo { get; }

            public Guid TunnelID { get; }
            private readonly MutableCurrentValue<TunnelDispatcherState> _currentState = new MutableCurrentValue<TunnelDispatcherState>(TunnelDispatcherState.NotReady);
            private readonly object _lock = new object();
            private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

            public RelayTunnelDispatcher(TunnelParticipantInfo otherTunnelParticipantInfo, Guid tunnelID, Func<byte[], Task<RelayNodeDiffieHellmanEncryptedDataTunnelMessage?>> encrypt, Func<RelayNodeTunnelMessageMessageToRelay, Task> messageSender, CancellationToken token)
            {
                _encrypt = encrypt;
                _messageSender = messageSender;
                _providedToken = token;
                CancellationTokenTracing.NameNote(_providedToken, $"relay-tunnel-dispatcher-{tunnelID}-provided");
                _ownCancellationTokenSource = new CancellationTokenSource();
                CancellationTokenTracing.NameNote(_ownCancellationTokenSource, $"relay-tunnel-dispatcher-{tunnelID}-own");
                // Cancelled when either the provided token or the own source is cancelled. Here
                // the provided token is None, so only MarkFailed triggers it.
                _combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_providedToken, _ownCancellationTokenSource.Token);
                CancellationTokenTracing.NameNote(_combinedCancellationTokenSource, $"relay-tunnel-dispatcher-{tunnelID}-combined");
                _effectiveToken = _combinedCancellationTokenSource.Token;
                OtherTunnelParticipantInfo = otherTunnelParticipantInfo;
                TunnelID = tunnelID;
                _channelIncomingReads = Channel.CreateUnbounded<Memory<byte>>();
                _incomingReads = _channelIncomingReads.Reader;
                // The enumerable ends when the effective token is cancelled.
                IncomingMessages = _incomingReads.ReadAllAsync(_effectiveToken); 
            }

            public async Task EnqueueMessage(byte[] msg)
            {
                // After cancellation, outgoing messages are dropped without error.
                if(_effectiveToken.IsCancellationRequested)
                {
                    return;
                }

                // Waits until the tunnel is verified. After a Cancel, null comes back and the
                // throw below fires.
                var encrypted = await _encrypt(msg);
                if(encrypted != null)
                {
                    await _messageSender(new RelayNodeTunnelMessageMessageToRelay(TunnelID, ((RelayNodeTunnelMessage)encrypted).ToMsgPackBytes(), Guid.NewGuid().ToString().Split('-', 2)[0]));
                }
                else
                {
                    throw new Exception("!!!!!!! message not encrypted+sent; msg=" + BitConverter.ToString(msg));
                }
            }

            public IAsyncEnumerable<Memory<byte>> IncomingMessages { get; }
            public Task DoneSendingAndReceiving { get; private set; }

            public Channel<Memory<byte>> ChannelIncomingReads => _channelIncomingReads;

            /// <summary>
            /// Clears the disposables and releases both token sources. The channel is not completed
            /// here.
            /// </summary>
            public void Dispose()
            {
                _compositeDisposable.Clear();
                _ownCancellationTokenSource?.Dispose();
                _combinedCancellationTokenSource?.Dispose();
            }

            public void PumpMessages(Func<Memory<byte>, TunnelPumpMessageControl, Task> messageHandler)
            {
                // Runs on its own. Its Task is not returned, so cancellation cannot be seen by the
                // caller; a message the handler throws on is skipped and pumping goes on.
                Task.Run(async () =>
                {
                    // One control object is shared across all items, so once the handler sets
                    // ShouldStop the loop ends.
                    TunnelPumpMessageControl pumpMessageControl = new TunnelPumpMessageControl();

                    await foreach (var item in IncomingMessages.WithCancellation(_effectiveToken))
                    {
                        try
                        {
                            await messageHandler(item, pumpMessageControl);
                        }
                        catch (Exception)
                        {
                        }

                        // Checked even when the handler threw for this item.
                        if (pumpMessageControl.ShouldStop)
                        {
                            break;
                        }
                    }
                }, _effectiveToken);
            }

            public void MarkReady()
            {
                UpdateState(TunnelDispatcherState.Ready);
            }

            public void MarkFailed()
            {
                UpdateState(TunnelDispatcherState.Failed);
                // Cancelling the own source trips the effective token, which ends channel reads,
                // pumping and further sends.
                _ownCancellationTokenSource.Cancel();
            }

            public void ReceiveDecryptedData(byte[] data)
            {
                // Each write is queued synchronously on the unbounded channel, so messages are
                // queued in the order they arrived.
                if (!_effectiveToken.IsCancellationRequested)
                {
                    _channelIncomingReads.Writer.TryWrite(data);
                }
            }

            public void Cancel()
            {
                // Cancellation and failure are the same transition: state Failed plus token
                // cancellation.
                MarkFailed();
            }
        }
    }
}
