using MsgPack.Serialization;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;
using Security.Cryptography.X509Certificates;
using Obvilin.ClientCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Text;
using System.Text.RegularExpressions;

namespace Obvilin.RemoteStatus.Common.Communication
{
   /// <summary>
   /// One instance per contract. It holds two HttpClients: one for polls, auth and route lookups,
   /// and one for posting messages and the stop request.
   /// </summary>
   internal class RelayLink
   {
      /// <summary>
      /// Services the host supplies: identities, the signing and decrypting certificate, tokens,
      /// sender key lookup and a hook called before stopping.
      /// </summary>
      public interface IContract
      {
         /// <summary>
         /// Only used to derive the account-wide AES key and IV in IntraAccountEncryption, so nodes
         /// with the same value can read each other's account messages.
         /// </summary>
         Guid ActualAccountID { get; }
         /// <summary>
         /// Used as the recipient ID for account-wide sends, and compared with the RecipientID of
         /// incoming wrappers to choose the account decryption path.
         /// </summary>
         Guid RemoteStatusAccountID { get; }
         /// <summary>
         /// Goes into every outgoing header as SenderID. It is also the recipient of RTT probes and
         /// the ID that selects the peer decryption path on receipt.
         /// </summary>
         Guid NodeID { get; }
         /// <summary>
         /// Its private key signs every outgoing header and decrypts the RSA-wrapped AES key of
         /// peer messages addressed to this node.
         /// </summary>
         X509Certificate2 Certificate { get; }
         /// <summary>
         /// Its result is UTF-8 encoded, base64 encoded and sent as the bearer value to relay/auth
         /// in exchange for the quick token.
         /// </summary>
         Task<string> GetRelayTokenAsync();
         IRelayMessageRecipient MessageRecipient { get; }
         /// <summary>
         /// Concatenated directly with "relay/route", so any separating slash must already be part
         /// of this string.
         /// </summary>
         string RelaySelectorServerEndpoint { get; }
         Task<RSACryptoServiceProvider> GetSignatureKeyAsync(Guid senderID); // must return null if unknown
         /// <summary>
         /// Called at the start of CallStop, before pending polls are cancelled and relay/stop is
         /// posted.
         /// </summary>
         void AllowTimeForStop();
      }

      /// <summary>
      /// Receives decrypted, deserialized messages. Both methods are called from task
      /// continuations, with accountID set to the contract's RemoteStatusAccountID and nodeID set
      /// to the sender's ID.
      /// </summary>
      public interface IRelayMessageRecipient
      {
         /// <summary>
         /// Called for messages whose RecipientID equals this node's NodeID, after peer decryption.
         /// </summary>
         void ReceivedRelayMessageFromNode(Guid accountID, Guid nodeID, RemoteStatusRelayMessage message);
         /// <summary>
         /// Called for messages whose RecipientID equals the RemoteStatusAccountID, after
         /// account-wide decryption.
         /// </summary>
         void ReceivedRelayMessageFromAccount(Guid accountID, Guid nodeID, RemoteStatusRelayMessage message);
      }

      /// <summary>
      /// The constructor only prepares state. No network traffic happens until
      /// AcquireRelayQuickToken is called.
      /// </summary>
      public RelayLink(IContract contract)
      {
         _contract = contract;
         // Starts with just the selector endpoint. UpdateCurrentServers later replaces it with
         // authorities and certificates.
         _mutableCurrentValueRelayServerInfo = new ClientCommon.MutableCurrentValue<RelayServerInfo>(new RelayServerInfo(_contract.RelaySelectorServerEndpoint, null, null, null));
         _intraAccountEncryption = new IntraAccountEncryption(_contract.ActualAccountID);
         _peerEncryption = new PeerEncryption(_contract.Certificate);
         _pollHttpClient = new HttpClient();
         // A long poll that outlasts 55 seconds is cancelled by HttpClient and reaches the
         // OnlyOnCanceled continuation in StartNewLongPoll, which starts a new poll. The same
         // limit applies to auth and route requests, because they share this client.
         _pollHttpClient.Timeout = TimeSpan.FromSeconds(55);
         _sendHttpClient = new HttpClient();
         // Cached because every non-empty poll body is unpacked with it.
         _pollMessagesResultSerializer = MessagePackSerializer.Get<PollMessagesResult>();
      }

      /// <summary>
      /// Backed by a BehaviorSubject that starts at false, so each new subscriber receives the
      /// current state at once.
      /// </summary>
      public IObservable<bool> ConnectedObservable
      {
         get
         {
            return _connectedObservable.AsObservable();
         }
      }

      /// <summary>
      /// Runs after every successful relay/auth, including re-authentication after a 401. Disposing
      /// the old registration first leaves only one cancellation callback, which stops the relay
      /// session and publishes false. The first poll is started before true is published.
      /// </summary>
      private void WhenHasRelayQuickToken(CancellationToken cancellationToken)
      {
         if (_whenCancelledRegistration != null)
         {
            _whenCancelledRegistration.Dispose();
         }
         _whenCancelledRegistration = cancellationToken.Register(() =>
         {
            CallStop();
            _connectedObservable.OnNext(false);
         });
         StartNewLongPoll(cancellationToken);
         _connectedObservable.OnNext(true);
      }

      /// <summary>
      /// Cancels every outstanding request on the poll client, so polls end in the cancelled
      /// continuation, which does not restart because the token is already cancelled by then. The
      /// relay/stop post is fired without waiting for its result.
      /// </summary>
      private void CallStop()
      {
         _contract.AllowTimeForStop();
         _pollHttpClient.CancelPendingRequests();
         var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _baseURL + "relay/stop");
         // Same bearer format as poll and post: the quick token as UTF-8 bytes, then base64.
         httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(Encoding.UTF8.GetBytes(_relayQuickToken)));
         _sendHttpClient.SendAsync(httpRequestMessage);
      }

      /// <summary>
      /// Each value is an immutable snapshot, replaced as a whole under _connections_L whenever a
      /// flow message arrives.
      /// </summary>
      public ClientCommon.CurrentValue<ImmutableHashSet<Guid>> ConnectedNodeIDs
      {
         get
         {
            return _connectedNodesMutableCurrentValue.CurrentValue;
         }
      }

      /// <summary>
      /// Until the first flow message has delivered tallies, calls are queued with their UTC time.
      /// Afterwards the message is sent only if at least one requested target type has a positive
      /// count. Example: with tallies {a: 2} and targetTypes [a, b], type a counts 2 and the
      /// message is sent. With targetTypes [] Any is false and nothing is sent.
      /// </summary>
      public void SendMessageToAccount(byte[] uncompressedMessage, string[] targetTypes)
      {
         if (_waitingForFirstTally)
         {
            // The closure calls this method again, so the tally check is made at replay time, when
            // _waitingForFirstTally is already false.
            _messagesPendingTally.Add(Tuple.Create<Action, DateTime>(() => SendMessageToAccount(uncompressedMessage, targetTypes), DateTime.UtcNow));
         }
         else
         {
            // A local copy of the reference, so the whole check uses one dictionary even if
            // UpdateTargetTypeTallies assigns a new one in the meantime.
            var tally = _targetTypeTallies;

            // do we have a node of correct TargetType that can receive this message?
            if (!targetTypes.Any(targetType => tally.GetOrDefault(targetType) > 0)) 
            {
               return; // empty list or no matching node exists
            }

            // Compression must come before encryption, because the receiving side decrypts first
            // and then decompresses.
            var compressedMessage = CompressDecryptedData(uncompressedMessage);
            var encryptedMessage = _intraAccountEncryption.Encrypt(compressedMessage);
            // Addressed to the account ID rather than a node, with the target types carried in the
            // header.
            SendEncryptedMessageToRecipient(encryptedMessage, _contract.RemoteStatusAccountID, targetTypes);
         }
      }

      /// <summary>
      /// The probe bytes come from the check and are sent without compression or encryption,
      /// addressed to this node's own ID. WhenSent runs just before each send attempt. A reply is
      /// recognized in HandleIncomingMessage as an 8-byte payload that a pending check accepts.
      /// </summary>
      public void SendRTTMessage()
      {
         var check = RTTCheck.Make();
         _checks = _checks.Add(check);
         var bytes = check.InitialMessage;
         SendEncryptedMessageToRecipient(bytes, _contract.NodeID, null, check.WhenSent);
      }

      /// <summary>
      /// No tally check here. node.PublicKey is a hex string that PeerEncryption parses into an RSA
      /// key, and the message goes to node.NodeID.
      /// </summary>
      public void SendMessageToNode(byte[] uncompressedMessage, IRelayLinkNode node)
      {
         var compressedMessage = CompressDecryptedData(uncompressedMessage);
         var encryptedMessage = _peerEncryption.EncryptForRecipient(compressedMessage, node.PublicKey);
         SendEncryptedMessageToRecipient(encryptedMessage, node.NodeID, null);
      }

      /// <summary>
      /// Reverses CompressDecryptedData. Input that is not valid gzip throws out of this method
      /// into the caller's continuation.
      /// </summary>
      private byte[] DecompressDecryptedData(byte[] bytes)
      {
         using (var compressedStream = new MemoryStream(bytes))
         {
            using (var resultStream = new MemoryStream())
            {
               using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
               {
                  zipStream.CopyTo(resultStream);
               }
               // Read after the gzip stream is disposed; only the input stream is closed by that
               // dispose.
               return resultStream.ToArray();
            }
         }
      }

      /// <summary>
      /// Gzip writes its last block and footer only when the stream is disposed, so ToArray must
      /// come after the inner using ends or the output would be truncated.
      /// </summary>
      private byte[] CompressDecryptedData(byte[] bytes)
      {
         using (var compressedStream = new MemoryStream())
         {
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
            {
               zipStream.Write(bytes, 0, bytes.Length);
            }
            return compressedStream.ToArray();
         }
      }

      /// <summary>
      /// Builds and posts the signed envelope. The SHA-256 of the payload goes into the header, and
      /// the header is signed, so the signature also covers the payload. VerifySignature and
      /// VerifyHash undo these steps on receipt. If the link is not connected, the finished
      /// envelope is dropped rather than queued.
      /// </summary>
      private void SendEncryptedMessageToRecipient(byte[] encryptedMessage, Guid nodeID, string[] targetTypes, Action whenSending = null)
      {
         var wrapper = new RelayedMessageWrapper(); // prepare the wrapper, which we need to generate pre-signature hash and signature
         wrapper.EncryptedData = encryptedMessage;
         // The hash covers only EncryptedData, which is why the payload is set on the wrapper
         // before hashing.
         var hashBytes = GenerateHash(wrapper);
         wrapper.Header = new RelayedMessageWrapperHeader
         {
            SenderID = this._contract.NodeID,
            RecipientID = nodeID,
            EncryptedDataHash = hashBytes,
            TargetTypes = targetTypes
         };
         if (_protocolTrace)
         {
            // Trace output, written only when protocol tracing is switched on.
            wLog2.Log(string.Format("$RELAY$ send message from {0} to {1}, types {2}, hash {3}", wrapper.Header.SenderID, wrapper.Header.RecipientID, targetTypes, hashBytes), 0);
         }

         // The signature is over the MessagePack bytes of the header. The receiver packs its
         // deserialized header again and hashes that, so both sides must produce identical bytes
         // for the header.
         var headerSerializer = MessagePackSerializer.Get<RelayedMessageWrapperHeader>();
         var headerBytes = headerSerializer.PackSingleObject(wrapper.Header);
         byte[] hash;
         using (SHA256 sha = new SHA256CryptoServiceProvider())
         {
            hash = sha.ComputeHash(headerBytes);
         }
         RSA rsa;
         var pkContainer = _contract.Certificate;
         // CNG-held keys are wrapped in RSACng. Otherwise the private key is exported as XML,
         // including private parameters, and loaded into a new RSACryptoServiceProvider, which
         // needs an exportable key.
         if (pkContainer.HasCngKey())
         {
            var cngKey = pkContainer.GetCngPrivateKey();
            rsa = new global::Security.Cryptography.RSACng(cngKey);
         }
         else
         {
            rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(pkContainer.PrivateKey.ToXmlString(true));
         }
         // The formatter signs a ready-made hash. SetHashAlgorithm tells it which digest
         // identifier to embed in the PKCS#1 v1.5 signature, and it must match the receiver's
         // deformatter.
         var formatter = new RSAPKCS1SignatureFormatter(rsa);
         formatter.SetHashAlgorithm("SHA256");
         var signature = formatter.CreateSignature(hash);
         wrapper.Signature = signature;

         // serialize wrapper, which contains signed and encrypted
         // header, and add the rest of the message
         var wrapperSerializer = MessagePackSerializer.Get<RelayedMessageWrapper>();
         var signedBytes = wrapperSerializer.PackSingleObject(wrapper);

         // The BehaviorSubject's current value decides whether to send. When it is false, all the
         // hashing and signing above is discarded.
         if (_connectedObservable.Value)
         {
            SendWrappedMessage(signedBytes, whenSending);
         }
      }

      /// <summary>
      /// Posts the envelope through the shared retry helper. The lambda builds a new
      /// HttpRequestMessage on each attempt, because a request message cannot be sent twice.
      /// whenSending runs right before each attempt's SendAsync, so an RTT timestamp reflects the
      /// latest attempt.
      /// </summary>
      private void SendWrappedMessage(byte[] serializedBytes, Action whenSending = null)
      {
         var task = BackendTypes.Requests.RetryLogic.WithRetrial<HttpResponseMessage>(() =>
         {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _baseURL + "relay/post");
            // The token field is read on each attempt, so a retry after re-authentication uses the
            // newer quick token.
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(Encoding.UTF8.GetBytes(_relayQuickToken)));
            var byteArrayContent = new ByteArrayContent(serializedBytes);
            httpRequestMessage.Content = byteArrayContent;
            if (whenSending != null)
            {
               whenSending();
            }
            var t = _sendHttpClient.SendAsync(httpRequestMessage);
            return t;
      }, (str) => wLog2.Log(str, 4), BackendTypes.Requests.RetryLogic.InsistentBriefRetrialPauses, (ae) => wLog2.Log(string.Format("Could not send wrapped message ({1} bytes): {0}", ae, serializedBytes.Length), 4));

         // The byte count is added only after the retried send completes. If the task faulted,
         // reading Result throws inside this continuation and nothing is counted. Interlocked is
         // used because continuations from several sends can run at once.
         task.ContinueWith((t) =>
         {
             var responseResult = t.Result;
             Interlocked.Add(ref this._sentBytes, serializedBytes.Length);
         });
      }

      /// <summary>
      /// Chooses a path by the runtime type of Data: connect flow, disconnect flow, relayed
      /// message, or unknown. Flow updates happen synchronously under the lock. Relayed messages
      /// are checked and delivered in a continuation after the sender key lookup, so messages from
      /// one poll can reach the recipient in a different order.
      /// </summary>
      private void HandleIncomingMessage(RelayedMessage relayedMessage, string relayLogPrefix)
      {
         var flowMessageConnectedData = relayedMessage.Data as FlowMessageConnectedData;
         var flowMessageDisconnectedData = relayedMessage.Data as FlowMessageDisconnectedData;
         var relayedMessageData = relayedMessage.Data as RelayedMessageData;
         if (flowMessageConnectedData != null) // flow message
         {
            // This lock also covers the tally update and the replay of pending account messages
            // that UpdateTargetTypeTallies triggers.
            lock (_connections_L)
            {
               if (_protocolTrace)
               {
                  wLog2.Log(string.Format("$RELAY## #FlowMessageConnectedData#; {0} nodes connected", flowMessageConnectedData.NodeIDs.Length), 0);
               }
               var connectedNodes = _connectedNodesMutableCurrentValue.Value;
               // Several IDs go through a builder, so only one new set is made. A single ID uses
               // Add directly. With zero IDs the set stays the same, but the tallies below are
               // still replaced.
               if (flowMessageConnectedData.NodeIDs.Length > 1)
               {
                  var builder = connectedNodes.ToBuilder();
                  foreach (var nodeID in flowMessageConnectedData.NodeIDs)
                  {
                     builder.Add(nodeID);
                  }
                  connectedNodes = builder.ToImmutable();
               }
               else if (flowMessageConnectedData.NodeIDs.Length == 1)
               {
                  connectedNodes = connectedNodes.Add(flowMessageConnectedData.NodeIDs[0]);
               }

               // The tallies are replaced before the node set is published, and this call also
               // ends the wait for the first tally.
               UpdateTargetTypeTallies(flowMessageConnectedData.TargetTypeTallies);
               _connectedNodesMutableCurrentValue.Value = connectedNodes;
            }
         }
         else if (flowMessageDisconnectedData != null) // flow message
         {
            // Mirrors the connect case. Removing an ID that is not in the set leaves the set
            // unchanged.
            lock (_connections_L)
            {
               if (_protocolTrace)
               {
                  wLog2.Log(string.Format("$RELAY## #FlowMessageDisconnectedData#; {0} nodes disconnected", flowMessageDisconnectedData.NodeIDs.Length), 0);
               }
               var connectedNodes = _connectedNodesMutableCurrentValue.Value;
               if (flowMessageDisconnectedData.NodeIDs.Length > 1)
               {
                  var builder = connectedNodes.ToBuilder();
                  foreach (var nodeID in flowMessageDisconnectedData.NodeIDs)
                  {
                     builder.Remove(nodeID);
                  }
                  connectedNodes = builder.ToImmutable();
               }
               else if (flowMessageDisconnectedData.NodeIDs.Length == 1)
               {
                  connectedNodes = connectedNodes.Remove(flowMessageDisconnectedData.NodeIDs[0]);
               }

               UpdateTargetTypeTallies(flowMessageDisconnectedData.TargetTypeTallies);
               _connectedNodesMutableCurrentValue.Value = connectedNodes;
            }
         }
         else if (relayedMessageData != null) // relayed message
         {
            // Collects the payload size at each stage. Stages not reached stay 0 in the log line.
            var metrics = new MetricsForRelayedMessage();
            var encryptedWrapper = relayedMessageData.Data;
            metrics.SetOriginalSize(encryptedWrapper.Length);
            var wrapperSerializer = MessagePackSerializer.Get<RelayedMessageWrapper>();
            // Unpacking happens synchronously, so a malformed wrapper throws into
            // StartNewLongPoll's try block, and the rest of that poll's messages are skipped.
            var wrapper = wrapperSerializer.UnpackSingleObject(encryptedWrapper);
            var senderID = wrapper.Header.SenderID;
            var recipientID = wrapper.Header.RecipientID;
            // The key is looked up for each message by the sender ID in the header. The contract
            // returns null for senders it does not know.
            var sigTask = _contract.GetSignatureKeyAsync(senderID);
            // Runs after the lookup finishes. Exceptions in here, such as a decrypt or decompress
            // failure, fault this continuation instead of reaching the poll's catch block.
            sigTask.ContinueWith((signatureRSAResult) => {
               var signatureRSA = signatureRSAResult.Result;
               // An unknown sender is always logged, at level 2 with forced metrics, even when
               // tracing is off.
               if (signatureRSA == null)
               {
                  wLog2.Log(string.Format("$RELAY## received following message but couldn't verify signature, could not look up signature for sender {0}! (recipient {1})", senderID, recipientID), 2);
                  metrics.Log(true); // bad to not log this
                  return;
               }
               // verify signature
               if (!VerifySignature(wrapper, signatureRSA))
               {
                  return;
               }
               // verify encrypted data is intact
               if (!VerifyHash(wrapper))
               {
                  return;
               }

               // A message addressed to neither the account ID nor this node's ID matches no
               // branch and is dropped.
               bool isRecipientAccountId = (recipientID == _contract.RemoteStatusAccountID);
               bool isRecipientNodeId = (recipientID == _contract.NodeID);
               if (isRecipientAccountId)
               {
                  metrics.SetEncryptedDataSize(wrapper.EncryptedData.Length);
                  var decryptedBytes = _intraAccountEncryption.Decrypt(wrapper.EncryptedData);
                  metrics.SetDecryptedDataSize(decryptedBytes.Length);
                  var uncompressedDecryptedData = DecompressDecryptedData(decryptedBytes);
                  metrics.SetDecryptedAndDecompressedDataSize(uncompressedDecryptedData.Length);
                  InterpretDecryptedAccountMessage(senderID, uncompressedDecryptedData, metrics);
               }
               else if (isRecipientNodeId)
               {
                  // check whether the incoming message is "RTT response" message
                  var encryptedDataAsBytes = wrapper.EncryptedData;
                  // RTT replies travel without encryption as 8 bytes. A peer-encrypted payload has
                  // at least a 4-byte length prefix plus an RSA block, so it is longer and skips
                  // this test.
                  if (encryptedDataAsBytes.Length == 8)
                  {
                     foreach (var rttCheck in _checks)
                     {
                        var checkResult = rttCheck.CheckRTTResponse(encryptedDataAsBytes);
                        if (checkResult.HasValue)
                        {
                           // The timestamp uses local time (DateTime.Now), while pending-tally
                           // ages use UTC.
                           var rttResult = new RTTCheckResult(checkResult.Value, DateTime.Now);
                           _latestRttCheckResultMutableCurrentValue.Value = rttResult;
                           // The loop runs over the snapshot that existed before this assignment
                           // and returns at once, so replacing the set here does not disturb it.
                           // Checks that never match stay in _checks.
                           _checks = _checks.Remove(rttCheck);
                           metrics.SetDecryptedAndDecompressedDataSize(encryptedDataAsBytes.Length); // log it as if a message didn't just get thrown away
                           return;
                        }
                     }
                  }

                  // Peer path: unwrap the AES key with this certificate's private key, decrypt,
                  // decompress, then deserialize and deliver.
                  metrics.SetEncryptedDataSize(wrapper.EncryptedData.Length);
                  var decryptedBytes = _peerEncryption.Decrypt(wrapper.EncryptedData);
                  metrics.SetDecryptedDataSize(decryptedBytes.Length);
                  var uncompressedDecryptedData = DecompressDecryptedData(decryptedBytes);
                  metrics.SetDecryptedAndDecompressedDataSize(uncompressedDecryptedData.Length);
                  InterpretDecryptedNodeMessage(senderID, uncompressedDecryptedData, metrics);
               }
            });
         }
         else
         {
            // Logged at level 2 whatever the trace setting, naming the runtime types so unknown
            // relay payloads can be identified.
            wLog2.Log(relayLogPrefix + " received completely unknown message!? " + (relayedMessage == null ? "<null>" : "msg type: " + relayedMessage.GetType().FullName + ", data: " + (relayedMessage.Data == null ? "<null>" : relayedMessage.Data.GetType().FullName)), 2);
         }
      }

      /// <summary>
      /// Static, so all RelayLink instances in the process share it for their flow-message updates.
      /// </summary>
      private static object _connections_L = new object();

      /// <summary>
      /// Holds null until the first matching RTT reply arrives. Each reply replaces the value.
      /// </summary>
      public ClientCommon.ICurrentValue<RTTCheckResult> LatestRttCheckResultCurrentValue
      {
         get
         {
            return _latestRttCheckResultMutableCurrentValue;
         }
      }

      /// <summary>
      /// Replaces the dictionary instead of changing it, which keeps SendMessageToAccount's local
      /// snapshot consistent. ToDictionary throws if a target type appears twice. The flag is
      /// cleared before the replay, so replayed sends take the sending branch instead of queuing
      /// again.
      /// </summary>
      private void UpdateTargetTypeTallies(TargetTypeTally[] connectedDataTargetTypeTallies)
      {
         _targetTypeTallies = connectedDataTargetTypeTallies.ToDictionary((t) => t.TargetType, (t) => t.Count);
         _waitingForFirstTally = false;
         SendMessagesPendingTally();
      }

      /// <summary>
      /// Sends each queued message enqueued within the last 15 seconds and drops older ones.
      /// Example: with a message queued at t=10 s and another at t=0, a tally arriving at t=20 sets
      /// the cutoff to t=5, so the first is sent and the second is dropped. The list is cleared at
      /// the end. Replayed calls do not add to it, because the flag is already false.
      /// </summary>
      private void SendMessagesPendingTally()
      {
         var longAgo = DateTime.UtcNow - TimeSpan.FromSeconds(15);
         foreach (var item in _messagesPendingTally)
         {
            if (item.Item2 < longAgo) // skip messages pending tally that are stale; just discard
            {
               continue;
            }
            item.Item1(); // item1 is an action; this action does not remove itself from pending tally
         }
         _messagesPendingTally.Clear();
      }

      /// <summary>
      /// Unpacks the frame and returns its Data. On any exception it logs the exception and a
      /// dash-separated hex dump of the bytes, and returns null.
      /// </summary>
      private RemoteStatusRelayMessage InterpretMessage(byte[] decryptedData)
      {
         try
         {
            var messageFrameSerializer = MessagePackSerializer.Get<RemoteStatusRelayMessageFrame>();
            var messageFrame = messageFrameSerializer.UnpackSingleObject(decryptedData);
            return messageFrame.Data;
         }
         catch (Exception e)
         {
            wLog2.Log("$RELAY$ Exception trying to interpret a message: " + e + "; message data: " + BitConverter.ToString(decryptedData), 2);
         }
         return null;
      }

      /// <summary>
      /// Used for messages addressed to this node. The metrics are logged even when interpretation
      /// fails, with the type shown as unknown.
      /// </summary>
      private void InterpretDecryptedNodeMessage(Guid senderID, byte[] decryptedData, MetricsForRelayedMessage metrics)
      {
         var message = InterpretMessage(decryptedData);
         if (message != null)
         {
            metrics.SetType(message.GetType());
            _contract.MessageRecipient.ReceivedRelayMessageFromNode(_contract.RemoteStatusAccountID, senderID, message);
         }
         metrics.Log();
      }

      /// <summary>
      /// Used for account-addressed messages, with the same null handling and metrics logging as
      /// the node path.
      /// </summary>
      private void InterpretDecryptedAccountMessage(Guid senderID, byte[] decryptedData, MetricsForRelayedMessage metrics)
      {
         var message = InterpretMessage(decryptedData);
         if (message != null)
         {
            metrics.SetType(message.GetType());
            _contract.MessageRecipient.ReceivedRelayMessageFromAccount(_contract.RemoteStatusAccountID, senderID, message);
         }
         metrics.Log();
      }

      /// <summary>
      /// A SHA-256 over the encrypted payload only (32 bytes), used both when building the header
      /// and when checking it.
      /// </summary>
      private static byte[] GenerateHash(RelayedMessageWrapper wrapper)
      {
         using (var hashProvider = new SHA256CryptoServiceProvider())
         {
            return hashProvider.ComputeHash(wrapper.EncryptedData);
         }
      }
      /// <summary>
      /// True only when the hash carried in the header equals a freshly computed hash of the
      /// received payload.
      /// </summary>
      private static bool VerifyHash(RelayedMessageWrapper wrapper)
      {
         var expectedHash = GenerateHash(wrapper);
         return SequenceEqualByteArray(wrapper.Header.EncryptedDataHash, expectedHash);
      }

      /// <summary>
      /// Compares lengths first and then byte by byte, returning at the first difference.
      /// </summary>
      private static bool SequenceEqualByteArray(byte[] a, byte[] b)
      {
         if (a.Length != b.Length) // if length different, no need to check
         {
            return false;
         }
         for (int i = 0; i < a.Length; i++)
         {
            if (a[i] != b[i])
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// The inverse of the signing steps in SendEncryptedMessageToRecipient: pack the header
      /// again, hash it with SHA-256 and check the PKCS#1 v1.5 signature with the sender's public
      /// key. Returns false on a mismatch.
      /// </summary>
      private static bool VerifySignature(RelayedMessageWrapper wrapper, RSACryptoServiceProvider publicKey)
      {
         // verify signature in header
         var formatter = new RSAPKCS1SignatureDeformatter(publicKey);
         formatter.SetHashAlgorithm("SHA256");

         var headerSerializer = MessagePackSerializer.Get<RelayedMessageWrapperHeader>();
         var headerBytes = headerSerializer.PackSingleObject(wrapper.Header);
         byte[] headerHash;
         using (SHA256 sha = new SHA256CryptoServiceProvider())
         {
            headerHash = sha.ComputeHash(headerBytes);
         }
         var ok = formatter.VerifySignature(headerHash, wrapper.Signature);
         return ok;
      }

      // Link state management -------------------------------

      public class RTTCheckResult
      {
         /// <summary>
         /// The measured round trip, and the local time when the reply was matched.
         /// </summary>
         private readonly TimeSpan _elapsed;
         private readonly DateTime _timestamp;

         public RTTCheckResult(TimeSpan elapsed, DateTime timestamp)
         {
            _elapsed = elapsed;
            _timestamp = timestamp;
         }
         public TimeSpan Elapsed { get { return _elapsed; } }
         public DateTime Timestamp { get { return _timestamp; } }
      }

      /// <summary>
      /// Publishes false only on the change into the failed state, so a run of failed polls emits a
      /// single false.
      /// </summary>
      private void MarkAsFailedAndReconnecting()
      {
         if (!_currentlyFailed)
         {
            _connectedObservable.OnNext(false);
            _currentlyFailed = true;
         }
      }

      /// <summary>
      /// Publishes true only when recovering from a failed state. The first true after
      /// authentication comes from WhenHasRelayQuickToken instead.
      /// </summary>
      private void MarkAsOnline()
      {
         if (_currentlyFailed)
         {
            _connectedObservable.OnNext(true);
            _currentlyFailed = false;
         }
      }

      /// <summary>
      /// The current connection state. Its Value also decides whether
      /// SendEncryptedMessageToRecipient posts anything.
      /// </summary>
      private readonly BehaviorSubject<bool> _connectedObservable = new BehaviorSubject<bool>(false);
      private readonly ClientCommon.MutableCurrentValue<ImmutableHashSet<Guid>> _connectedNodesMutableCurrentValue = new ClientCommon.MutableCurrentValue<ImmutableHashSet<Guid>>(ImmutableHashSet<Guid>.Empty);
      /// <summary>
      /// Pending RTT probes. The set is immutable, so the receive path can loop over a snapshot
      /// while replacing the field.
      /// </summary>
      private ImmutableHashSet<RTTCheck> _checks = ImmutableHashSet<RTTCheck>.Empty;
      private readonly ClientCommon.MutableCurrentValue<RTTCheckResult> _latestRttCheckResultMutableCurrentValue = new ClientCommon.MutableCurrentValue<RTTCheckResult>(null);
      /// <summary>
      /// Counts of connected nodes per target type, taken from the latest flow message. It stays
      /// empty until the first one arrives.
      /// </summary>
      private Dictionary<string, int> _targetTypeTallies = new Dictionary<string, int>();
      /// <summary>
      /// Deferred account sends, each with the UTC time it was queued. Replayed and cleared by
      /// SendMessagesPendingTally.
      /// </summary>
      private List<Tuple<Action, DateTime>> _messagesPendingTally = new List<Tuple<Action, DateTime>>();

      private Subject<RelayedMessage> _incomingMessagesSubject = new Subject<RelayedMessage>();

      /// <summary>
      /// Tracks the last published failure state, so that the failed and online markers emit only
      /// on changes.
      /// </summary>
      private bool _currentlyFailed = false;
      /// <summary>
      /// True until the first flow message arrives. While it is true, SendMessageToAccount queues
      /// instead of sending.
      /// </summary>
      private bool _waitingForFirstTally = true;

      /// <summary>
      /// 500 and 503 always count as a broken relay. 403 counts as broken unless the relay's header
      /// has the first value "roger". Any other status is treated as working, including 2xx.
      /// Example: 403 without that header returns true, which sends the poll down the error path
      /// and marks the link failed.
      /// </summary>
      private bool ResponseIndicatesNonFunctionalRelay(HttpResponseMessage responseMessage)
      {
         bool hasHeader = false;
         IEnumerable<string> headerValueEnumerable;
         if (responseMessage.Headers.TryGetValues("X-Obvilin-Relay", out headerValueEnumerable))
         {
            var headerValue = headerValueEnumerable.FirstOrDefault();
            if (headerValue == "roger")
               hasHeader = true;
         }
         switch (responseMessage.StatusCode)
         {
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.ServiceUnavailable:
               return true;
            case HttpStatusCode.Forbidden:
               if (hasHeader)
                  return false;
               return true;
         }
         return false;
      }

      /// <summary>
      /// Running totals of posted envelope bytes and received poll body bytes, updated with
      /// Interlocked.
      /// </summary>
      public long SentBytes { get { return _sentBytes; } }
      public long ReceivedBytes { get { return _receivedBytes; } }

      /// <summary>
      /// Lets a host time each poll by its ID. PollEnded is reported only for polls that got an
      /// HTTP response other than 401 handled by re-auth, and then only with errored set for a
      /// broken relay. Faulted or cancelled requests report no end.
      /// </summary>
      public interface IPollTiming
      {
         void PollStarted(Guid pollID);
         void PollEnded(Guid pollID, bool errored);
      }

      private long _sentBytes = 0;
      private long _receivedBytes = 0;
      private IPollTiming _pollTiming;

      /// <summary>
      /// Can be set or changed at any time. Null turns the callbacks off, since every call site
      /// checks for it.
      /// </summary>
      internal void SetPollTiming(IPollTiming pollTiming)
      {
         _pollTiming = pollTiming;
      }

      /// <summary>
      /// Sends one GET and attaches three continuations: completed, faulted and cancelled. Apart
      /// from the 401 path, which leaves restarting to re-authentication, each path starts the next
      /// poll unless polling is cancelled. This keeps a single poll outstanding per chain.
      /// </summary>
      private void StartNewLongPoll(CancellationToken cancelPolling)
      {
         var pollID = Guid.NewGuid();
         // A fresh ID for each poll, sent as clientTraceID and used in every log line for it, so
         // client and server logs can be matched.
         var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, _baseURL + "relay/poll?clientTraceID=" + pollID);
         var relayLogPrefix = "$RELAY$ poll [" + pollID + "] ";
         if (_protocolTrace)
         {
            wLog2.Log(relayLogPrefix + " for " + _contract.NodeID, 0);
         }
         httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(Encoding.UTF8.GetBytes(_relayQuickToken)));

         if (_pollTiming != null)
         {
            _pollTiming.PollStarted(pollID);
         }
         var pollRequestTask = _pollHttpClient.SendAsync(httpRequestMessage);
         // start polling again after a set, little time, if we have not been cancelled
         pollRequestTask.ContinueWith(pollResult => // this gets called when task is finished
         {
            // Reading Result here is safe, because this continuation runs only
            // OnlyOnRanToCompletion.
            var response = pollResult.Result;

            if (_protocolTrace)
            {
               if (response.Headers.Contains("X-Obvilin-TraceIdentifier"))
               {
                  wLog2.Log(relayLogPrefix + " associated with X-Obvilin-TraceIdentifier = >" + string.Join("; ", response.Headers.GetValues("X-Obvilin-TraceIdentifier")) + "<", 0);
               }
               else
               {
                  wLog2.Log(relayLogPrefix + " missing X-Obvilin-TraceIdentifier!!! status code = " + response.StatusCode, 0);
               }
            }

            // The quick token was rejected. No poll is started here; AcquireRelayQuickToken gets a
            // new token and resumes polling through WhenHasRelayQuickToken.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
               if (_protocolTrace)
               {
                  wLog2.Log(relayLogPrefix + " failed with unauth", 0);
               }
               if (_pollTiming != null)
               {
                  _pollTiming.PollEnded(pollID, false);
               }
               AcquireRelayQuickToken(cancelPolling);
            }
            else
            {
               var responseIndicatesNonFunctionalRelay = ResponseIndicatesNonFunctionalRelay(response);
               if (!responseIndicatesNonFunctionalRelay)
               {
                  if (_protocolTrace)
                  {
                     wLog2.Log(relayLogPrefix + " ended successfully", 0);
                  }
                  if (_pollTiming != null)
                  {
                     _pollTiming.PollEnded(pollID, false);
                  }
                  // The next poll is started before this body is read, so receiving overlaps the
                  // next request.
                  if (!cancelPolling.IsCancellationRequested)
                  {
                     StartNewLongPoll(cancelPolling);
                  }

                  MarkAsOnline();
                  // The body is read asynchronously. Its handling runs in yet another
                  // continuation.
                  var task = response.Content.ReadAsByteArrayAsync();
                  task.ContinueWith((bytesResult) =>
                  {
                     var bytes = bytesResult.Result;
                     // An empty body means the poll ended without messages.
                     if (bytes.Length == 0)
                     {
                        if (_protocolTrace)
                        {
                           wLog2.Log(relayLogPrefix + " Received a zero byte message from polling; status code: " + response.StatusCode, 5);
                        }
                        return; // timeout on polling?
                     }
                     try
                     {
                        // Bytes are counted before unpacking, so bodies that fail to unpack are
                        // still included in ReceivedBytes.
                        Interlocked.Add(ref this._receivedBytes, bytes.Length);
                        var result = _pollMessagesResultSerializer.UnpackSingleObject(bytes);
                        if (result == null)
                        {
                           if (_protocolTrace)
                           {
                              wLog2.Log(relayLogPrefix + " unpacking unpacked null", 0);
                           }
                           return;
                        }

                        if (result.Messages == null)
                        {
                           if (_protocolTrace)
                           {
                              wLog2.Log(relayLogPrefix + " messages = null", 0);
                           }
                           return;
                        }

                        if (result.Messages.Length == 0)
                        {
                           if (_protocolTrace)
                           {
                              wLog2.Log(relayLogPrefix + " poll did not have any messages", 0);
                           }
                           return;
                        }

                        // Messages are handled in the order received. An exception from one
                        // message ends the loop, and the later messages of this poll are dropped.
                        foreach (var relayedMessage in result.Messages)
                        {
                           HandleIncomingMessage(relayedMessage, relayLogPrefix);
                        }
                     }
                     catch (Exception e)
                     {
                        wLog2.Log(relayLogPrefix + " Could not unpack/handle relayed message; exception (" + e + ")", 2);
                     }
                  });
               }
               else
               {
                  // Broken-relay path: report an errored end if timing is attached, start another
                  // poll at once unless cancelled, and mark the link failed.
                  if (_pollTiming != null)
                  {
                     if (_protocolTrace)
                     {
                        wLog2.Log(relayLogPrefix + " ended with error", 0);
                     }
                     _pollTiming.PollEnded(pollID, true);
                  }
                  if (!cancelPolling.IsCancellationRequested)
                  {
                     StartNewLongPoll(cancelPolling);
                  }
                  MarkAsFailedAndReconnecting();
               }
            }
         }, TaskContinuationOptions.OnlyOnRanToCompletion);

         // Network-level failures end up here. Handle returning true marks every inner exception
         // as observed, so none surfaces as an unobserved task exception.
         pollRequestTask.ContinueWith(pollTask => // a faulted request is handled here
              {
                 pollTask.Exception.Handle(e => // observe the exception so it is not rethrown
                 {
                    return true;
                 });
                 MarkAsFailedAndReconnecting();
                 if (!cancelPolling.IsCancellationRequested)
                 {
                    if (_protocolTrace)
                    {
                       wLog2.Log(relayLogPrefix + " Exception polling; retry since not cancelled... (" + pollTask.Exception + ")", 0);
                    }
                    StartNewLongPoll(cancelPolling);
                 }
                 else 
                 {
                    if (_protocolTrace)
                    {
                       wLog2.Log(relayLogPrefix + " Exception polling; not retrying since cancelled... (" + pollTask.Exception + ")", 0);
                    }
                 }
              }, TaskContinuationOptions.OnlyOnFaulted);

         // Both the 55-second HttpClient timeout and CancelPendingRequests from CallStop arrive
         // here as cancellations. Only CallStop coincides with a cancelled token, so a timeout
         // leads to a new poll.
         pollRequestTask.ContinueWith(pollTask => // timeout exception is handled here, and this method simply retries the HTTP GET
              {
                 MarkAsFailedAndReconnecting();
                 if (!cancelPolling.IsCancellationRequested)
                 {
                    if (_protocolTrace)
                    {
                       wLog2.Log(relayLogPrefix + " Canceled when polling (likely timeout); retrying since not actually cancelled... (" + pollTask.Exception + ")", 0);
                    }
                    StartNewLongPoll(cancelPolling);
                 }
              }, TaskContinuationOptions.OnlyOnCanceled);
      }

      /// <summary>
      /// Also carries relay/auth and relay/route requests, so CancelPendingRequests in CallStop
      /// cancels those too.
      /// </summary>
      private HttpClient _pollHttpClient;
      private HttpClient _sendHttpClient;
      private MessagePackSerializer<PollMessagesResult> _pollMessagesResultSerializer;
      private IntraAccountEncryption _intraAccountEncryption;
      /// <summary>
      /// Replaced on every successful authentication, so only the latest token's callback stays
      /// registered.
      /// </summary>
      private IDisposable _whenCancelledRegistration;
      /// <summary>
      /// Static, so the trace switch affects every RelayLink instance and MetricsForRelayedMessage
      /// logging.
      /// </summary>
      public static bool ProtocolTrace => _protocolTrace;

      public static void SetProtocolTrace(bool logProtocolTrace)
      {
         _protocolTrace = logProtocolTrace;
      }

      private PeerEncryption _peerEncryption;

      private static bool _protocolTrace = false;

      /// <summary>
      /// Null until the first successful relay/auth. Poll, post and stop all send it as base64 of
      /// its UTF-8 bytes.
      /// </summary>
      private string _relayQuickToken;
      private string _baseURL;
      private IContract _contract;
      /// <summary>
      /// Hybrid encryption for one recipient: a fresh AES key and IV for each message, wrapped with
      /// the recipient's RSA key using OAEP. Output layout: a 4-byte big-endian length, the RSA
      /// block, then the AES ciphertext.
      /// </summary>
      private class PeerEncryption
      {
         private const string _peerToPeerSalt = "SY$P";
         /// <summary>
         /// 32 key bytes give AES-256. 16 IV bytes match AES's 128-bit block.
         /// </summary>
         private const int keyByteLength = 32;
         private const int ivByteLength = 16;
         private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate;

         public PeerEncryption(X509Certificate2 certificate)
         {
            _certificate = certificate;
         }

         /// <summary>
         /// Encrypts directly with this certificate's own public key using RSA-OAEP, without an AES
         /// layer, so the input has to fit in one RSA block.
         /// </summary>
         public byte[] Encrypt(byte[] bytes)
         {
            var myPublicKey = (RSACryptoServiceProvider)_certificate.PublicKey.Key;
            byte[] encryptedData = myPublicKey.Encrypt(bytes, true);
            return encryptedData;
         }

         /// <summary>
         /// Turns pairs of hex digits into bytes, with i &lt;&lt; 1 being the index of a pair's
         /// first digit. Example: "0aFF" becomes [0x0A, 0xFF]. An odd number of characters throws.
         /// </summary>
         public static byte[] StringToByteArrayFastest(string hex) {
            if ((hex.Length % 2) == 1)
               throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < (hex.Length >> 1); ++i)
            {
               arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
         }

         /// <summary>
         /// Maps a hex character by its code: below 58 subtracts 48, below 97 subtracts 55,
         /// otherwise subtracts 87. Example: '7' gives 7, 'B' (66) gives 11, 'b' (98) gives 11.
         /// </summary>
         public static int GetHexVal(char hex) {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
         }

         /// <summary>
         /// Turns the hex string into the encoded key bytes, wraps them in a PublicKey with a fixed
         /// algorithm identifier and parameters, and takes its RSA key.
         /// </summary>
         private static RSACryptoServiceProvider GetPublicKeyFromPublicKeyString(string publicKey)
         {
            var pkBytes = RelayLink.PeerEncryption.StringToByteArrayFastest(publicKey);
            var algorithmOid = new Oid("1.2.840.113549.1.1.1");
            var encoded = new AsnEncodedData(pkBytes);
            var parameters = new AsnEncodedData(new byte[2] { 0x05, 0x00 });
            var key = new System.Security.Cryptography.X509Certificates.PublicKey(algorithmOid, parameters, encoded);
            var rsaKey = (System.Security.Cryptography.RSACryptoServiceProvider)key.Key;
            return rsaKey;
         }

         private RSACryptoServiceProvider GetPublicKeyAsKey(string publicKey)
         {
            return GetPublicKeyFromPublicKeyString(publicKey);
         }

         /// <summary>
         /// The AES key and IV come from BouncyCastle's SecureRandom. Worked size: a 100-byte input
         /// pads to 112 bytes under the default CBC and PKCS7 settings, and a 2048-bit recipient
         /// key yields a 256-byte OAEP block, so the result is 4 + 256 + 112 = 372 bytes.
         /// </summary>
         public byte[] EncryptForRecipient(byte[] bytes, string recipientPublicKey)
         {
            // generate opaque key that we use to symmetrically encrypt message
            var secureRandom = new SecureRandom();
            var keyBytes = new byte[keyByteLength];
            secureRandom.NextBytes(keyBytes);
            var ivBytes = new byte[ivByteLength];
            secureRandom.NextBytes(ivBytes);

            // encrypt the message using symmetric encryption + X509 key + opaque key
            byte[] encryptedData;
            var recipientPublicRSAKey = GetPublicKeyAsKey(recipientPublicKey);
            using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
            {
               aesCryptoServiceProvider.Key = keyBytes; // now I have a key
               aesCryptoServiceProvider.IV = ivBytes;   // and an IV

               // encrypt data using key + IV as symmetric key
               var encryptor = aesCryptoServiceProvider.CreateEncryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV);

               using (var destinationStream = new MemoryStream())
               {
                  using (var cryptoStream = new CryptoStream(destinationStream, encryptor, CryptoStreamMode.Write))
                  {
                     cryptoStream.Write(bytes, 0, bytes.Length);
                  }
                  encryptedData = destinationStream.ToArray();
               }
            }
            var keyAndIV = new byte[keyByteLength + ivByteLength];
            Array.Copy(keyBytes, 0, keyAndIV, 0, keyByteLength);
            Array.Copy(ivBytes, 0, keyAndIV, keyByteLength, ivByteLength);
            // The 48 bytes of key and IV are RSA-encrypted with OAEP padding, the true argument.
            // Decrypt must use the same padding.
            var encryptedKeyAndIVData = recipientPublicRSAKey.Encrypt(keyAndIV, true);

            var byteLen = encryptedKeyAndIVData.Length;
            // Converted to network byte order, so the prefix is big-endian on any host. Example:
            // 256 is written as 00 00 01 00. Decrypt reverses this with NetworkToHostOrder.
            var netOrderEncryptedKeyAndIVDataLen = IPAddress.HostToNetworkOrder(byteLen);
            var result = new byte[4 + encryptedKeyAndIVData.Length + encryptedData.Length];
            var byteLenBytes = BitConverter.GetBytes(netOrderEncryptedKeyAndIVDataLen);
            int offset = 0;
            Array.Copy(byteLenBytes, 0, result, offset, 4);
            offset += 4;
            Array.Copy(encryptedKeyAndIVData, 0, result, offset, encryptedKeyAndIVData.Length);
            offset += encryptedKeyAndIVData.Length;
            Array.Copy(encryptedData, 0, result, offset, encryptedData.Length);

            return result;
         }

         /// <summary>
         /// Reads the length prefix to find where the RSA block ends, unwraps key and IV with this
         /// certificate's private key, and AES-decrypts the rest. A wrong key or corrupted data
         /// throws a CryptographicException.
         /// </summary>
         public byte[] Decrypt(byte[] bytes)
         {
            var len = new byte[4];
            int offset = 0;
            Array.Copy(bytes, offset, len, 0, 4);
            offset += 4;
            var intLen = BitConverter.ToInt32(len, 0);
            var byteLen = System.Net.IPAddress.NetworkToHostOrder(intLen);
            var encryptedKeyAndIVData = new byte[byteLen];
            Array.Copy(bytes, offset, encryptedKeyAndIVData, 0, byteLen);
            offset += byteLen;
            var encryptedDataLength = bytes.Length - offset;
            var encryptedData = new byte[encryptedDataLength];
            Array.Copy(bytes, offset, encryptedData, 0, encryptedDataLength);

            var myPrivateKey = (RSACryptoServiceProvider)_certificate.PrivateKey;
            var keyAndIVData = myPrivateKey.Decrypt(encryptedKeyAndIVData, true);
            var key = new byte[keyByteLength];
            var iv = new byte[ivByteLength];
            Array.Copy(keyAndIVData, 0, key, 0, keyByteLength);
            Array.Copy(keyAndIVData, keyByteLength, iv, 0, ivByteLength);
            using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
            {
               aesCryptoServiceProvider.Key = key; // now I have a key
               aesCryptoServiceProvider.IV = iv; // and an IV

               // decrypt data using key + IV as symmetric key
               var decryptor = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV);

               using (var destinationStream = new MemoryStream())
               {
                  using (var stream = new MemoryStream(encryptedData))
                  {
                     using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                     {
                        cryptoStream.CopyTo(destinationStream);
                     }
                  }
                  return destinationStream.ToArray();
               }
            }
         }

      }
      /// <summary>
      /// Account-wide symmetric encryption. Key and IV are derived once in the constructor from the
      /// account ID with PBKDF2, so every node built with the same ID derives the same pair and can
      /// decrypt the others' messages.
      /// </summary>
      private class IntraAccountEncryption
      {
         private static readonly string _saltBasis = "SY$PD1R";
         private const int _iterations = 8000;

         private readonly Guid _accountID;
         private readonly byte[] _salt;
         private readonly byte[] _rgbKey;
         private readonly byte[] _rgbIV;
         private readonly AesCryptoServiceProvider _algorithm;

         public IntraAccountEncryption(Guid accountID)
         {
            _accountID = accountID;
            // The salt is a constant prefix plus 11 characters, starting at index 7, of the ID's
            // 32-digit form without hyphens.
            _salt = System.Text.Encoding.UTF8.GetBytes(_saltBasis + accountID.ToString("N").Substring(7, 11));
            // The password is the ID in its default hyphenated form, hashed with 8000 iterations.
            var pdb = new Rfc2898DeriveBytes(accountID.ToString(), _salt, _iterations);

            _algorithm = new AesCryptoServiceProvider();
            // KeySize and BlockSize are in bits, and >> 3 turns them into bytes: with AES defaults
            // of 256 and 128, that is a 32-byte key and a 16-byte IV. Consecutive GetBytes calls
            // return consecutive output, so the key and IV differ.
            _rgbKey = pdb.GetBytes(_algorithm.KeySize >> 3);
            _rgbIV = pdb.GetBytes(_algorithm.BlockSize >> 3);
         }

         public byte[] Encrypt(byte[] bytes)
         {
            // A new transform is made on each call from the stored key and IV. Encrypt and Decrypt
            // share only the algorithm object.
            var encryptor = _algorithm.CreateEncryptor(_rgbKey, _rgbIV);
            using (var destinationStream = new MemoryStream())
            {
               using (var cryptoStream = new CryptoStream(destinationStream, encryptor, CryptoStreamMode.Write))
               {
                  cryptoStream.Write(bytes, 0, bytes.Length);
               }
               return destinationStream.ToArray();
            }
         }

         /// <summary>
         /// Mirrors Encrypt. Data not encrypted under this account's key usually fails on padding
         /// with a CryptographicException.
         /// </summary>
         public byte[] Decrypt(byte[] bytes)
         {
            var decryptor = _algorithm.CreateDecryptor(_rgbKey, _rgbIV);

            using (var stream = new MemoryStream(bytes))
            {
               using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
               {
                  using (var destinationStream = new MemoryStream())
                  {
                     cryptoStream.CopyTo(destinationStream);
                     return destinationStream.ToArray();
                  }
               }
            }
         }

      }

      /// <summary>
      /// Carries one relayed message's sizes through unwrap, decrypt and decompress, for a single
      /// log line.
      /// </summary>
      private class MetricsForRelayedMessage
      {
         private int _originalDataLength;
         private int _encryptedDataLength;
         private int _decryptedDataLength;
         private int _decryptedAndDecompressedDataLength;
         private Type _messageType = null;

         public void SetOriginalSize(int originalDataLength)
         {
            this._originalDataLength = originalDataLength;
         }

         public void SetEncryptedDataSize(int encryptedDataLength)
         {
            this._encryptedDataLength = encryptedDataLength;
         }

         public void SetDecryptedDataSize(int decryptedDataLength)
         {
            this._decryptedDataLength = decryptedDataLength;
         }

         public void SetDecryptedAndDecompressedDataSize(int decryptedAndDecompressedDataLength)
         {
            this._decryptedAndDecompressedDataLength = decryptedAndDecompressedDataLength;
         }

         public void SetType(Type messageType)
         {
            this._messageType = messageType;
         }

         /// <summary>
         /// Writes only when tracing is on or when forced. Forced lines use level 2 and traced ones
         /// level 0. Sizes are printed with thousands separators, for example 12,345.
         /// </summary>
         public void Log(bool force = false)
         {
            if (_protocolTrace || force)
            {
               var logStr = string.Format("$RELAY## {0}; original {1:#,##0} encr {2:#,##0} decr {3:#,##0} deco {4:#,##0}", _messageType == null ? "<unknown message>" : "#" + _messageType.Name + "#", _originalDataLength, _encryptedDataLength, _decryptedDataLength, _decryptedAndDecompressedDataLength);
               wLog2.Log(logStr, force ? 2 : 0);
            }
         }
      }

      /// <summary>
      /// An immutable snapshot. The first value holds the full selector endpoint string with null
      /// certificates. Later values from UpdateCurrentServers hold URI authorities (host[:port])
      /// instead.
      /// </summary>
      public class RelayServerInfo
      {
         private readonly string _relaySelectorServerEndpoint;
         private readonly X509Certificate2 _selectorCertificate;
         private readonly string _relayServerEndpoint;
         private readonly X509Certificate2 _relayServerCertificate;

         public X509Certificate2 SelectorCertificate
         {
            get { return _selectorCertificate; }
         }
         public X509Certificate2 RelayServerCertificate
         {
            get { return _relayServerCertificate; }
         }
         public RelayServerInfo(string relaySelectorServerEndpoint, X509Certificate2 selectorCertificate, string relayServerEndpoint, X509Certificate2 relayServerCertificate)
         {
            _relaySelectorServerEndpoint = relaySelectorServerEndpoint;
            _selectorCertificate = selectorCertificate;
            _relayServerEndpoint = relayServerEndpoint;
            _relayServerCertificate = relayServerCertificate;
         }

         public string RelaySelectorServerEndpoint
         {
            get { return _relaySelectorServerEndpoint; }
         }
         public string RelayServerEndpoint
         {
            get { return _relayServerEndpoint; }
         }

      }

      private void UpdateCurrentServers(string relaySelectorServerEndpoint, X509Certificate2 selectorCertificate, string baseUrl, X509Certificate2 relayServerCertificate)
      {
         var selectorUrl = new Uri(relaySelectorServerEndpoint);
         string selectorUrlString = selectorUrl.Authority;

         var burl = new Uri(baseUrl);
         string relayUrlString = burl.Authority;

         _mutableCurrentValueRelayServerInfo.Value = new RelayServerInfo(selectorUrlString, selectorCertificate, relayUrlString, relayServerCertificate);
      }

      private readonly ClientCommon.MutableCurrentValue<RelayServerInfo> _mutableCurrentValueRelayServerInfo;

      /// <summary>
      /// Observers see a new value after each route lookup and each successful auth.
      /// </summary>
      public ClientCommon.ICurrentValue<RelayServerInfo> ServerInfoCurrentValue
      {
         get
         {
            return _mutableCurrentValueRelayServerInfo;
         }
      }

      /// <summary>
      /// Returns at once, and everything runs in continuations. It gets the contract's token, then
      /// either authorizes directly or first posts the account and node IDs to relay/route on the
      /// selector to learn the relay base URL. Authorizing posts the token to relay/auth, records
      /// the relay's certificate, stores the quick token and starts polling.
      /// </summary>
      public void AcquireRelayQuickToken(CancellationToken cancellationToken)
      {
         var task = _contract.GetRelayTokenAsync();

         task.ContinueWith(t =>
         {
            string token = t.Result;

            // Shared by both branches below. It relies on _baseURL already being set.
            Action authorize = () =>
            {
               var authTask = BackendTypes.Requests.RetryLogic.WithRetrial<HttpResponseMessage, PostAuthResponse>(() =>
               {
                  var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _baseURL + "relay/auth");
                  var rawBytes = Encoding.UTF8.GetBytes(token);
                  var base64string = Convert.ToBase64String(rawBytes);
                  httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", base64string);
                  var authRequestTask = _pollHttpClient.SendAsync(httpRequestMessage);
                  return authRequestTask;
               }, (ResponseMessage) =>
               {
                  // The certificate last seen for that host's service point. It is null if none
                  // was recorded, and the snapshot then carries null.
                  var certificate = ServicePointManager.FindServicePoint(ResponseMessage.RequestMessage.RequestUri).Certificate;
                  var certificateV2 = certificate == null ? null : new X509Certificate2(certificate);
                  _relayServerCertificate2 = certificateV2;
                  UpdateCurrentServers(_contract.RelaySelectorServerEndpoint, _relaySelectorCertificate2, _baseURL, certificateV2);
                  // The JSON body is read by blocking on Result inside the retry helper's
                  // conversion step.
                  var jsonStr = ResponseMessage.Content.ReadAsStringAsync().Result;
                  var authResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PostAuthResponse>(jsonStr);
                  return authResponse;
               }, (str) => wLog2.Log(str, 4), BackendTypes.Requests.RetryLogic.InsistentBriefRetrialPauses, (ae) => wLog2.Log(string.Format("Could not request authentication token: {0}", ae), 4));

               authTask.ContinueWith((authRTask) =>
               {
                  var authR = authRTask.Result;
                  // A null response is logged and ends acquisition: no polling starts, and nothing
                  // is retried later.
                  if (authR == null)
                  {
                     wLog2.Log(string.Format("Could not request authentication token; probably running with test backend but production relay, so databases are disjoint. Don't keep trying!"), 4);
                     return;
                  }
                  // Stored before WhenHasRelayQuickToken, because StartNewLongPoll reads this
                  // field for its bearer header.
                  _relayQuickToken = authR.QuickToken;
                  if (_protocolTrace)
                  {
                     wLog2.Log("Now has authentication token", 0);
                  }
                  WhenHasRelayQuickToken(cancellationToken);
               });
            };
            if (_relayServerEndpoint != null)
            {
               authorize();
            }
            else
            {
               var routeRequestUri = new Uri(_contract.RelaySelectorServerEndpoint + "relay/route");
               var json = new RemoteStatusRouteJson_v1() { RemoteStatusAccountID = _contract.RemoteStatusAccountID, NodeID = _contract.NodeID };
               var jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(json);

               var lookupTask = BackendTypes.Requests.RetryLogic.WithRetrial(() =>
               {
                  var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, routeRequestUri);
                  var stringContent = new StringContent(jsonStr, Encoding.UTF8, "application/json");
                  httpRequestMessage.Content = stringContent;

                  var t2 = _pollHttpClient.SendAsync(httpRequestMessage);
                  return t2;
               }, (routeResponse) =>
               {
                  var certificate = ServicePointManager.FindServicePoint(routeRequestUri).Certificate;
                  var certificateV2 = certificate == null ? null : new X509Certificate2(certificate);
                  var jsonStr2 = routeResponse.Content.ReadAsStringAsync().Result;
                  var routeResult = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoteStatusRouteResult_v1>(jsonStr2);
                  Match m = Regex.Match(routeResult.UrlAuthority, @"^(?<rest>.+?)(?<port>:(?<portnum>\d+))?$");
                  if (m.Success)
                  {
                     var authorityRest = m.Groups["rest"].Value;
                     int? portnum = default(int?);
                     if (m.Groups["portnum"].Success && m.Groups["portnum"].Value.Length > 0)
                     {
                        portnum = int.Parse(m.Groups["portnum"].Value);
                     }
                     var forSureUri = portnum == null ? new UriBuilder("https", authorityRest) : new UriBuilder("https", authorityRest, portnum.Value);
                     forSureUri.Path = "/";

                     string baseUrl = forSureUri.ToString();
                     return Tuple.Create(baseUrl, certificateV2);
                  }
                  else
                  {
                     // Reached when the pattern fails, for example on an empty authority.
                     throw new Exception("Route URL authority was not valid; " + routeResult.UrlAuthority);
                  }


               }, (str) => wLog2.Log(str, 4), BackendTypes.Requests.RetryLogic.InsistentBriefRetrialPauses, (ae) => wLog2.Log(string.Format("Could not request Relay server to connect to: {0}", ae), 4));

               // The selector certificate is recorded and the relay certificate is cleared,
               // because a new relay was chosen. _baseURL is set before authorize runs, since
               // relay/auth is built from it.
               lookupTask.ContinueWith((t3) =>
               {
                  var t3Result = t3.Result;
                  var baseUrl = t3Result.Item1;
                  var newCertificate = t3Result.Item2;
                  _relaySelectorCertificate2 = newCertificate;
                  _relayServerCertificate2 = null;
                  _baseURL = baseUrl;
                  UpdateCurrentServers(_contract.RelaySelectorServerEndpoint, newCertificate, _baseURL, null);
                  authorize();
               });


            }
         });
      }


      private string _relayServerEndpoint = null;
      /// <summary>
      /// Selector certificate from the latest route lookup. It is passed again when a successful
      /// auth publishes server info.
      /// </summary>
      private X509Certificate2 _relaySelectorCertificate2 = null;
      /// <summary>
      /// Relay server certificate from the latest successful auth, cleared whenever a new route is
      /// looked up.
      /// </summary>
      private X509Certificate2 _relayServerCertificate2 = null;
   }
}
