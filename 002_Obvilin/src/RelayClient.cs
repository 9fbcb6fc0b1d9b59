using MsgPack.Serialization;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;
using Security.Cryptography.X509Certificates;
using Obvilin.ClientCommon;
using Obvilin.RemoteStatus.Common.Communication;
using System;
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
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

internal sealed class RelayClient
{
	private string authToken;
	private string relayBaseUrl;
	private HttpClient httpClient;
	private HttpClient sendHttpClient;
	private MessagePackSerializer<MessageList> messageListSerializer;
	private RelayClient.AesEncryptor aesEncryptor;
	private IDisposable cancellationRegistration;
	private RelayClient.RsaEnvelope rsaEnvelope;
	private RelayClient.IClientContext context;
	private RelayClient.IRequestListener requestListener;
	private readonly MutableCurrentValue<RelayClient.ServerEndpoints> serverEndpoints;
	private long bytesSent = 0L;
	private long bytesReceived = 0L;
	private readonly BehaviorSubject<bool> connectionState = new BehaviorSubject<bool>(false);
	private readonly MutableCurrentValue<ImmutableHashSet<Guid>> connectedNodes = new MutableCurrentValue<ImmutableHashSet<Guid>>(ImmutableHashSet<Guid>.Empty);
	private ImmutableHashSet<PendingRequest> pendingRequests = ImmutableHashSet<PendingRequest>.Empty;
	private readonly MutableCurrentValue<RelayClient.LastSyncInfo> lastSyncInfo = new MutableCurrentValue<RelayClient.LastSyncInfo>((RelayClient.LastSyncInfo)null);
	private Dictionary<string, int> targetTypeTallies = new Dictionary<string, int>();
	private List<Tuple<Action, DateTime>> queuedMessages = new List<Tuple<Action, DateTime>>();
	private bool isDisconnected = false;
	private bool awaitingTallies = true;
	private string registeredRelayUrl = null;
	private X509Certificate2 registrationCertificate = null;
	private X509Certificate2 relayCertificate = null;
	private static object syncRoot = new object();
	private static bool debugLogging = false;

	public RelayClient(RelayClient.IClientContext context)
	{
		this.context = context;
		this.serverEndpoints = new MutableCurrentValue<RelayClient.ServerEndpoints>(new RelayClient.ServerEndpoints(this.context.GetBaseUrl(), null, null, null));
		this.aesEncryptor = new RelayClient.AesEncryptor(this.context.GetEncryptionKeyId());
		this.rsaEnvelope = new RelayClient.RsaEnvelope(this.context.GetClientCertificate());
		this.httpClient = new HttpClient();
		this.httpClient.Timeout = TimeSpan.FromSeconds(55.0);
		this.sendHttpClient = new HttpClient();
		this.messageListSerializer = MessagePackSerializer.Get<MessageList>();
	}

	public IObservable<bool> GetConnectionState()
	{
		return this.connectionState.AsObservable<bool>();
	}

	private void Connect(CancellationToken cancellationToken)
	{
		if (this.cancellationRegistration != null)
		{
			this.cancellationRegistration.Dispose();
		}
		this.cancellationRegistration = cancellationToken.Register(new Action(this.OnCancelled));
		this.StartLongPoll(cancellationToken);
		this.connectionState.OnNext(true);
	}

	private void Disconnect()
	{
		this.context.ResetSession();
		this.httpClient.CancelPendingRequests();
		HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, this.relayBaseUrl + StringResolver.GetString(2036311504));
		requestMessage.Headers.Authorization = new AuthenticationHeaderValue(StringResolver.GetString(2036317009), Convert.ToBase64String(Encoding.UTF8.GetBytes(this.authToken)));
		this.sendHttpClient.SendAsync(requestMessage);
	}

	public CurrentValue<ImmutableHashSet<Guid>> GetConnectedNodes()
	{
		return this.connectedNodes.CurrentValue;
	}

	public void SendOrQueueMessage(byte[] payload, string[] targetTypes)
	{
		if (this.awaitingTallies)
		{
			this.queuedMessages.Add(new Tuple<Action, DateTime>(() => this.SendOrQueueMessage(payload, targetTypes), DateTime.UtcNow));
		}
		else
		{
			Dictionary<string, int> tallies = this.targetTypeTallies;
			Func<string, bool> predicate = (string targetType) => DictionaryExtensions.GetOrDefault<string, int>(tallies, targetType) > 0;
			if (!targetTypes.Any(predicate))
			{
				return;
			}
			byte[] data = this.Compress(payload);
			byte[] encryptedData = this.aesEncryptor.Encrypt(data);
			this.SendEnvelope(encryptedData, this.context.GetServerId(), targetTypes, null);
		}
	}

	public void SendNewRequest()
	{
		PendingRequest request = PendingRequest.Create();
		this.pendingRequests = this.pendingRequests.Add(request);
		byte[] data = request.GetPayload();
		this.SendEnvelope(data, this.context.GetClientId(), null, new Action(request.MarkSent));
	}

	public void SendEncrypted(byte[] payload, IIdentifiedItem recipient)
	{
		byte[] data = this.Compress(payload);
		byte[] encryptedData = this.rsaEnvelope.EncryptEnvelope(data, recipient.GetName());
		this.SendEnvelope(encryptedData, recipient.GetId(), null, null);
	}

	private byte[] Decompress(byte[] data)
	{
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			using (MemoryStream memoryStream2 = new MemoryStream())
			{
				using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
				{
					gzipStream.CopyTo(memoryStream2);
				}
				return memoryStream2.ToArray();
			}
		}
	}

	private byte[] Compress(byte[] data)
	{
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
			{
				gzipStream.Write(data, 0, data.Length);
			}
			return memoryStream.ToArray();
		}
	}

	private void SendEnvelope(byte[] encryptedData, Guid recipientId, string[] targetTypes, Action onSending)
	{
		SignedEnvelope envelope = new SignedEnvelope();
		envelope.EncryptedData = encryptedData;
		byte[] encryptedDataHash = RelayClient.ComputeDataHash(envelope);
		EnvelopeHeader header = new EnvelopeHeader();
		header.SenderID = this.context.GetClientId();
		header.RecipientID = recipientId;
		header.EncryptedDataHash = encryptedDataHash;
		header.TargetTypes = targetTypes;
		envelope.Header = header;

		if (RelayClient.debugLogging)
		{
			wLog2.Log(string.Format(StringResolver.GetString(2036311523), new object[]
			{
				envelope.Header.SenderID,
				envelope.Header.RecipientID,
				targetTypes,
				encryptedDataHash
			}), 0);
		}
		byte[] array = MessagePackSerializer.Get<EnvelopeHeader>().PackSingleObject(envelope.Header);
		byte[] array2;
		using (SHA256 sha = new SHA256CryptoServiceProvider())
		{
			array2 = sha.ComputeHash(array);
		}
		X509Certificate2 certificate = this.context.GetClientCertificate();
		RSA rsa;
		if (certificate.HasCngKey())
		{
			CngKey cngKey = certificate.GetCngPrivateKey();
			rsa = new Security.Cryptography.RSACng(cngKey);
		}
		else
		{
			rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(certificate.PrivateKey.ToXmlString(true));
		}
		RSAPKCS1SignatureFormatter signatureFormatter = new RSAPKCS1SignatureFormatter(rsa);
		signatureFormatter.SetHashAlgorithm(StringResolver.GetString(2036257396));
		byte[] signature = signatureFormatter.CreateSignature(array2);
		envelope.Signature = signature;
		byte[] data = MessagePackSerializer.Get<SignedEnvelope>().PackSingleObject(envelope);
		if (this.connectionState.Value)
		{
			this.PostWithRetry(data, onSending);
		}
	}

	private void PostWithRetry(byte[] data, Action onSending)
	{
		Func<Task<HttpResponseMessage>> func = delegate
		{
			HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, this.relayBaseUrl + StringResolver.GetString(2036311305));
			httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(StringResolver.GetString(2036317009), Convert.ToBase64String(Encoding.UTF8.GetBytes(this.authToken)));
			ByteArrayContent content = new ByteArrayContent(data);
			httpRequestMessage.Content = content;
			if (onSending != null)
			{
				onSending();
			}
			return this.sendHttpClient.SendAsync(httpRequestMessage);
		};
		TimeSpan[] retryDelays = BackendClient.RetryPolicy.GetPollingRetryDelays();
		Action<string> action = (string message) => wLog2.Log(message, 4);
		Action<AggregateException> action2 = delegate(AggregateException ex)
		{
			wLog2.Log(string.Format(StringResolver.GetString(2036311320), ex, data.Length), 4);
		};
		Task<HttpResponseMessage> task = BackendClient.RetryPolicy.RetryWithBackoff<HttpResponseMessage>(func, action, retryDelays, action2);
		task.ContinueWith(delegate(Task<HttpResponseMessage> completed)
		{
			HttpResponseMessage result = completed.Result;
			Interlocked.Add(ref this.bytesSent, (long)data.Length);
		});
	}

	private void HandleServerMessage(ServerMessage message, string label)
	{
		object messageData = message == null ? null : (object)message.Data;
		NodeTallyReport tallyReport = messageData as NodeTallyReport;
		NodeRemovedNotice removedNotice = messageData as NodeRemovedNotice;
		RelayNotice relayNotice = messageData as RelayNotice;

		if (tallyReport != null)
		{
			lock (RelayClient.syncRoot)
			{
				if (RelayClient.debugLogging)
				{
					wLog2.Log(string.Format(StringResolver.GetString(2036311587), tallyReport.NodeIDs.Length), 0);
				}
				ImmutableHashSet<Guid> immutableHashSet = this.connectedNodes.Value;
				if (tallyReport.NodeIDs.Length > 1)
				{
					ImmutableHashSet<Guid>.Builder builder = immutableHashSet.ToBuilder();
					Guid[] nodeIDs = tallyReport.NodeIDs;
					for (int i = 0; i < nodeIDs.Length; i++)
					{
						Guid item = nodeIDs[i];
						builder.Add(item);
					}
					immutableHashSet = builder.ToImmutable();
				}
				else if (tallyReport.NodeIDs.Length == 1)
				{
					immutableHashSet = immutableHashSet.Add(tallyReport.NodeIDs[0]);
				}
				this.ApplyTargetTypeTallies(tallyReport.TargetTypeTallies);
				this.connectedNodes.Value = immutableHashSet;
			}
		}
		else if (removedNotice != null)
		{
			lock (RelayClient.syncRoot)
			{
				if (RelayClient.debugLogging)
				{
					wLog2.Log(string.Format(StringResolver.GetString(2036311648), removedNotice.NodeIDs.Length), 0);
				}
				ImmutableHashSet<Guid> immutableHashSet2 = this.connectedNodes.Value;
				if (removedNotice.NodeIDs.Length > 1)
				{
					ImmutableHashSet<Guid>.Builder builder2 = immutableHashSet2.ToBuilder();
					Guid[] nodeIDs2 = removedNotice.NodeIDs;
					for (int i = 0; i < nodeIDs2.Length; i++)
					{
						Guid item2 = nodeIDs2[i];
						builder2.Remove(item2);
					}
					immutableHashSet2 = builder2.ToImmutable();
				}
				else if (removedNotice.NodeIDs.Length == 1)
				{
					immutableHashSet2 = immutableHashSet2.Remove(removedNotice.NodeIDs[0]);
				}
				this.ApplyTargetTypeTallies(removedNotice.TargetTypeTallies);
				this.connectedNodes.Value = immutableHashSet2;
			}
		}
		else if (relayNotice != null)
		{
			RelayClient.TransferStats stats = new RelayClient.TransferStats();
			byte[] noticeData = relayNotice.Data;
			stats.SetInputLength(noticeData.Length);
			MessagePackSerializer<SignedEnvelope> serializer = MessagePackSerializer.Get<SignedEnvelope>();
			SignedEnvelope envelope = serializer.UnpackSingleObject(noticeData);
			Guid senderID = envelope.Header.SenderID;
			Guid recipientID = envelope.Header.RecipientID;
			Task<RSACryptoServiceProvider> task = this.context.GetPublicKeyAsync(senderID);
			task.ContinueWith(delegate(Task<RSACryptoServiceProvider> completed)
			{
				RSACryptoServiceProvider result = completed.Result;
				if (result == null)
				{
					wLog2.Log(string.Format(StringResolver.GetString(2036316221), senderID, recipientID), 2);
					stats.LogStats(true);
					return;
				}
				if (!RelayClient.HasValidSignature(envelope, result))
				{
					return;
				}
				if (!RelayClient.HasValidDataHash(envelope))
				{
					return;
				}
				bool forServer = recipientID == this.context.GetServerId();
				bool forClient = recipientID == this.context.GetClientId();
				if (forServer)
				{
					stats.SetEncryptedLength(envelope.EncryptedData.Length);
					byte[] bytes = this.aesEncryptor.Decrypt(envelope.EncryptedData);
					stats.SetDecryptedLength(bytes.Length);
					byte[] array = this.Decompress(bytes);
					stats.SetOutputLength(array.Length);
					this.DispatchServerFrame(senderID, array, stats);
				}
				else if (forClient)
				{
					byte[] encryptedData2 = envelope.EncryptedData;
					if (encryptedData2.Length == 8)
					{
						foreach (PendingRequest current in this.pendingRequests)
						{
							TimeSpan? duration = current.TryMatch(encryptedData2);
							if (duration.HasValue)
							{
								RelayClient.LastSyncInfo value = new RelayClient.LastSyncInfo(duration.Value, DateTime.Now);
								this.lastSyncInfo.Value = value;
								this.pendingRequests = this.pendingRequests.Remove(current);
								stats.SetOutputLength(encryptedData2.Length);
								return;
							}
						}
					}
					stats.SetEncryptedLength(envelope.EncryptedData.Length);
					byte[] decrypted = this.rsaEnvelope.DecryptEnvelope(envelope.EncryptedData);
					stats.SetDecryptedLength(decrypted.Length);
					byte[] array2 = this.Decompress(decrypted);
					stats.SetOutputLength(array2.Length);
					this.DispatchClientFrame(senderID, array2, stats);
				}
			});
		}
		else
		{
			wLog2.Log(label + StringResolver.GetString(2036311727) + ((message == null) ? StringResolver.GetString(2036241919) : (StringResolver.GetString(2036311773) + message.GetType().FullName + StringResolver.GetString(2036311788) + ((message.Data == null) ? StringResolver.GetString(2036241919) : message.Data.GetType().FullName))), 2);
		}
	}

	public ICurrentValue<RelayClient.LastSyncInfo> GetLastSyncInfo()
	{
		return this.lastSyncInfo;
	}

	private void ApplyTargetTypeTallies(TargetTypeTally[] tallies)
	{
		this.targetTypeTallies = tallies.ToDictionary((TargetTypeTally tally) => tally.TargetType, (TargetTypeTally tally) => tally.Count);
		this.awaitingTallies = false;
		this.FlushQueuedMessages();
	}

	private void FlushQueuedMessages()
	{
		DateTime dateTime = DateTime.UtcNow - TimeSpan.FromSeconds(15.0);
		foreach (Tuple<Action, DateTime> tuple in this.queuedMessages)
		{
			if (tuple.Item2 < dateTime)
			{
				return;
			}
			tuple.Item1();
		}
	}

	private MessageBase ParseFrame(byte[] data)
	{
		try
		{
			MessagePackSerializer<RemoteStatusRelayMessageFrame> messagePackSerializer = MessagePackSerializer.Get<RemoteStatusRelayMessageFrame>();
			RemoteStatusRelayMessageFrame frame = messagePackSerializer.UnpackSingleObject(data);
			return frame.Data;
		}
		catch (Exception ex)
		{
			wLog2.Log(string.Concat(new object[]
			{
				StringResolver.GetString(2036311805),
				ex,
				StringResolver.GetString(2036311861),
				BitConverter.ToString(data)
			}), 2);
			return null;
		}
	}

	private void DispatchClientFrame(Guid senderId, byte[] data, RelayClient.TransferStats stats)
	{
		MessageBase frame = this.ParseFrame(data);
		if (frame != null)
		{
			stats.SetFrameType(frame.GetType());
			this.context.GetStatusSink().StoreClientStatusEntry(this.context.GetServerId(), senderId, frame);
		}
		stats.LogStats(false);
	}

	private void DispatchServerFrame(Guid senderId, byte[] data, RelayClient.TransferStats stats)
	{
		MessageBase frame = this.ParseFrame(data);
		if (frame != null)
		{
			stats.SetFrameType(frame.GetType());
			this.context.GetStatusSink().StoreServerStatusEntry(this.context.GetServerId(), senderId, frame);
		}
		stats.LogStats(false);
	}

	private static byte[] ComputeDataHash(SignedEnvelope envelope)
	{
		using (SHA256CryptoServiceProvider sha256CryptoServiceProvider = new SHA256CryptoServiceProvider())
		{
			return sha256CryptoServiceProvider.ComputeHash(envelope.EncryptedData);
		}
	}

	private static bool HasValidDataHash(SignedEnvelope envelope)
	{
		byte[] array = RelayClient.ComputeDataHash(envelope);
		return RelayClient.BytesEqual(envelope.Header.EncryptedDataHash, array);
	}

	private static bool BytesEqual(byte[] first, byte[] second)
	{
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	private static bool HasValidSignature(SignedEnvelope envelope, RSACryptoServiceProvider publicKey)
	{
		RSAPKCS1SignatureDeformatter signatureDeformatter = new RSAPKCS1SignatureDeformatter(publicKey);
		signatureDeformatter.SetHashAlgorithm(StringResolver.GetString(2036257396));
		MessagePackSerializer<EnvelopeHeader> messagePackSerializer = MessagePackSerializer.Get<EnvelopeHeader>();
		byte[] inArray = messagePackSerializer.PackSingleObject(envelope.Header);
		byte[] data;
		using (SHA256 sha = new SHA256CryptoServiceProvider())
		{
			data = sha.ComputeHash(inArray);
		}
		bool result = signatureDeformatter.VerifySignature(data, envelope.Signature);
		return result;
	}

	private void MarkDisconnected()
	{
		if (!this.isDisconnected)
		{
			this.connectionState.OnNext(false);
			this.isDisconnected = true;
		}
	}

	private void MarkConnected()
	{
		if (this.isDisconnected)
		{
			this.connectionState.OnNext(true);
			this.isDisconnected = false;
		}
	}

	private bool IsServerFailure(HttpResponseMessage response)
	{
		bool flag = false;
		IEnumerable<string> source;
		if (response.Headers.TryGetValues(StringResolver.GetString(2036311874), out source))
		{
			string text = source.FirstOrDefault<string>();
			if (text == StringResolver.GetString(2036311899))
			{
				flag = true;
			}
		}
		switch (response.StatusCode)
		{
		case HttpStatusCode.InternalServerError:
		case HttpStatusCode.ServiceUnavailable:
			return true;
		case HttpStatusCode.Forbidden:
			if (!flag)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	public long GetBytesSent()
	{
		return this.bytesSent;
	}

	public long GetBytesReceived()
	{
		return this.bytesReceived;
	}

	internal void SetRequestListener(RelayClient.IRequestListener listener)
	{
		this.requestListener = listener;
	}

	private void StartLongPoll(CancellationToken cancellationToken)
	{
		Guid requestId = Guid.NewGuid();
		HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, string.Concat(this.relayBaseUrl, StringResolver.GetString(2036311919), requestId));
		string label = string.Concat(StringResolver.GetString(2036311951), requestId, StringResolver.GetString(2036216108));
		if (RelayClient.debugLogging)
		{
			wLog2.Log(string.Concat(label, StringResolver.GetString(2036311962), this.context.GetClientId()), 0);
		}
		requestMessage.Headers.Authorization = new AuthenticationHeaderValue(StringResolver.GetString(2036317009), Convert.ToBase64String(Encoding.UTF8.GetBytes(this.authToken)));
		if (this.requestListener != null)
		{
			this.requestListener.NotifyRequestStarted(requestId);
		}
		Task<HttpResponseMessage> task = this.httpClient.SendAsync(requestMessage);
		task.ContinueWith(delegate(Task<HttpResponseMessage> completed)
		{
			this.OnResponseReceived(completed, requestId, label, cancellationToken);
		}, TaskContinuationOptions.OnlyOnRanToCompletion);
		task.ContinueWith(delegate(Task<HttpResponseMessage> completed)
		{
			this.OnRequestFaulted(completed, label, cancellationToken);
		}, TaskContinuationOptions.OnlyOnFaulted);
		task.ContinueWith(delegate(Task<HttpResponseMessage> completed)
		{
			this.OnRequestCanceled(completed, label, cancellationToken);
		}, TaskContinuationOptions.OnlyOnCanceled);
	}

	private void OnResponseReceived(Task<HttpResponseMessage> completed, Guid requestId, string label, CancellationToken cancellationToken)
	{
		HttpResponseMessage response = completed.Result;
		if (RelayClient.debugLogging)
		{
			if (response.Headers.Contains(StringResolver.GetString(2036316560)))
			{
				wLog2.Log(string.Concat(label, StringResolver.GetString(2036316595), string.Join(StringResolver.GetString(2036249149), response.Headers.GetValues(StringResolver.GetString(2036316560))), StringResolver.GetString(2036236734)), 0);
			}
			else
			{
				wLog2.Log(string.Concat(label, StringResolver.GetString(2036316649), response.StatusCode), 0);
			}
		}
		if (response.StatusCode == HttpStatusCode.Unauthorized)
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(label, StringResolver.GetString(2036316717)), 0);
			}
			if (this.requestListener != null)
			{
				this.requestListener.NotifyRequestCompleted(requestId, false);
			}
			this.RegisterClient(cancellationToken);
		}
		else if (!this.IsServerFailure(response))
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(label, StringResolver.GetString(2036316743)), 0);
			}
			if (this.requestListener != null)
			{
				this.requestListener.NotifyRequestCompleted(requestId, false);
			}
			if (!cancellationToken.IsCancellationRequested)
			{
				this.StartLongPoll(cancellationToken);
			}
			this.MarkConnected();
			Task<byte[]> readTask = response.Content.ReadAsByteArrayAsync();
			readTask.ContinueWith(delegate(Task<byte[]> read)
			{
				this.OnBodyRead(read, response, label);
			});
		}
		else
		{
			if (this.requestListener != null)
			{
				if (RelayClient.debugLogging)
				{
					wLog2.Log(string.Concat(label, StringResolver.GetString(2036316761)), 0);
				}
				this.requestListener.NotifyRequestCompleted(requestId, true);
			}
			if (!cancellationToken.IsCancellationRequested)
			{
				this.StartLongPoll(cancellationToken);
			}
			this.MarkDisconnected();
		}
	}

	private void OnRequestFaulted(Task<HttpResponseMessage> completed, string label, CancellationToken cancellationToken)
	{
		completed.Exception.Handle((Exception ex) => true);
		this.MarkDisconnected();
		if (!cancellationToken.IsCancellationRequested)
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(new object[]
				{
					label,
					StringResolver.GetString(2036316785),
					completed.Exception,
					StringResolver.GetString(2036264093)
				}), 0);
			}
			this.StartLongPoll(cancellationToken);
		}
		else
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(new object[]
				{
					label,
					StringResolver.GetString(2036316840),
					completed.Exception,
					StringResolver.GetString(2036264093)
				}), 0);
			}
		}
	}

	private void OnRequestCanceled(Task<HttpResponseMessage> completed, string label, CancellationToken cancellationToken)
	{
		this.MarkDisconnected();
		if (!cancellationToken.IsCancellationRequested)
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(new object[]
				{
					label,
					StringResolver.GetString(2036316908),
					completed.Exception,
					StringResolver.GetString(2036264093)
				}), 0);
			}
			this.StartLongPoll(cancellationToken);
		}
	}

	private void OnBodyRead(Task<byte[]> read, HttpResponseMessage response, string label)
	{
		byte[] body = read.Result;
		if (body.Length == 0)
		{
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Concat(label, StringResolver.GetString(2036316344), response.StatusCode), 5);
			}
		}
		else
		{
			try
			{
				Interlocked.Add(ref this.bytesReceived, (long)body.Length);
				MessageList messageList = this.messageListSerializer.UnpackSingleObject(body);
				if (messageList == null)
				{
					if (RelayClient.debugLogging)
					{
						wLog2.Log(string.Concat(label, StringResolver.GetString(2036316408)), 0);
					}
					return;
				}
				if (messageList.Messages == null)
				{
					if (RelayClient.debugLogging)
					{
						wLog2.Log(string.Concat(label, StringResolver.GetString(2036316441)), 0);
					}
					return;
				}
				if (messageList.Messages.Length == 0)
				{
					if (RelayClient.debugLogging)
					{
						wLog2.Log(string.Concat(label, StringResolver.GetString(2036316470)), 0);
					}
					return;
				}
				foreach (ServerMessage message in messageList.Messages)
				{
					this.HandleServerMessage(message, label);
				}
			}
			catch (Exception ex)
			{
				wLog2.Log(string.Concat(new object[]
				{
					label,
					StringResolver.GetString(2036316508),
					ex,
					StringResolver.GetString(2036264093)
				}), 2);
			}
		}
	}

	public static bool IsDebugLogging()
	{
		return RelayClient.debugLogging;
	}

	public void RegisterClient(CancellationToken cancellationToken)
	{
		Task<string> task = this.context.GetRegistrationToken();
		task.ContinueWith(delegate(Task<string> completed)
		{
			this.OnTokenReceived(completed.Result, cancellationToken);
		});
	}

	private void OnTokenReceived(string registrationToken, CancellationToken cancellationToken)
	{
		Action requestToken = () => this.RequestToken(registrationToken, cancellationToken);
		if (this.registeredRelayUrl == null)
		{
			Uri registerUri = new Uri(this.context.GetBaseUrl() + StringResolver.GetString(2036311239));
			RegisterRequestBody body = new RegisterRequestBody();
			body.ServerId = this.context.GetServerId();
			body.ClientId = this.context.GetClientId();
			string json = JsonConvert.SerializeObject(body);
			Func<Task<HttpResponseMessage>> sendRequest = () => this.SendRegisterRequest(registerUri, json);
			Func<HttpResponseMessage, Tuple<string, X509Certificate2>> readResponse = (HttpResponseMessage response) => this.ReadRegistrationResponse(registerUri, response);
			TimeSpan[] retryDelays = BackendClient.RetryPolicy.GetPollingRetryDelays();
			Action<string> logMessage = new Action<string>(RelayClient.LogRetryMessage);
			Action<AggregateException> logError = new Action<AggregateException>(RelayClient.LogRegistrationError);
			Task<Tuple<string, X509Certificate2>> registration = BackendClient.RetryPolicy.RetryWithRefinement<HttpResponseMessage, Tuple<string, X509Certificate2>>(sendRequest, readResponse, logMessage, retryDelays, logError);
			registration.ContinueWith(delegate(Task<Tuple<string, X509Certificate2>> completed)
			{
				this.ApplyRegistration(completed.Result, requestToken);
			});
		}
		else
		{
			requestToken();
		}
	}

	private static void LogRetryMessage(string message)
	{
		wLog2.Log(message, 4);
	}

	private static void LogRegistrationError(AggregateException ex)
	{
		wLog2.Log(string.Format(StringResolver.GetString(2036311249), ex), 4);
	}

	private Task<HttpResponseMessage> SendRegisterRequest(Uri registerUri, string json)
	{
		HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, registerUri);
		StringContent content = new StringContent(json, Encoding.UTF8, StringResolver.GetString(2036257375));
		requestMessage.Content = content;
		return this.httpClient.SendAsync(requestMessage);
	}

	private Tuple<string, X509Certificate2> ReadRegistrationResponse(Uri registerUri, HttpResponseMessage response)
	{
		X509Certificate servicePointCertificate = ServicePointManager.FindServicePoint(registerUri).Certificate;
		X509Certificate2 certificate = servicePointCertificate == null ? null : new X509Certificate2(servicePointCertificate);
		string json = response.Content.ReadAsStringAsync().Result;
		RegisterResponse registration = JsonConvert.DeserializeObject<RegisterResponse>(json);
		Match match = Regex.Match(registration.RelayAddress, StringResolver.GetString(2036311125));
		if (match.Success)
		{
			string host = match.Groups[StringResolver.GetString(2036311162)].Value;
			int? port = null;
			Group portGroup = match.Groups[StringResolver.GetString(2036311183)];
			if (portGroup.Success && portGroup.Value.Length > 0)
			{
				port = int.Parse(match.Groups[StringResolver.GetString(2036311183)].Value);
			}
			UriBuilder builder = !port.HasValue ? new UriBuilder(StringResolver.GetString(2036256160), host) : new UriBuilder(StringResolver.GetString(2036256160), host, port.Value);
			builder.Path = StringResolver.GetString(2036329495);
			string relayUrl = builder.ToString();
			return Tuple.Create<string, X509Certificate2>(relayUrl, certificate);
		}
		throw new Exception(StringResolver.GetString(2036311197) + registration.RelayAddress);
	}

	private void ApplyRegistration(Tuple<string, X509Certificate2> registration, Action requestToken)
	{
		string relayUrl = registration.Item1;
		X509Certificate2 certificate = registration.Item2;
		this.registrationCertificate = certificate;
		this.relayCertificate = null;
		this.relayBaseUrl = relayUrl;
		this.SetEndpoints(this.context.GetBaseUrl(), certificate, this.relayBaseUrl, null);
		requestToken();
	}

	private void RequestToken(string registrationToken, CancellationToken cancellationToken)
	{
		Func<Task<HttpResponseMessage>> sendRequest = () => this.SendTokenRequest(registrationToken);
		Func<HttpResponseMessage, TokenResponse> readResponse = new Func<HttpResponseMessage, TokenResponse>(this.ReadTokenResponse);
		TimeSpan[] retryDelays = BackendClient.RetryPolicy.GetPollingRetryDelays();
		Action<string> logMessage = new Action<string>(RelayClient.LogRetryMessage);
		Action<AggregateException> logError = (AggregateException ex) => wLog2.Log(string.Format(StringResolver.GetString(2036317028), ex), 4);
		Task<TokenResponse> task = BackendClient.RetryPolicy.RetryWithRefinement<HttpResponseMessage, TokenResponse>(sendRequest, readResponse, logMessage, retryDelays, logError);
		task.ContinueWith(delegate(Task<TokenResponse> completed)
		{
			this.ApplyToken(completed.Result, cancellationToken);
		});
	}

	private Task<HttpResponseMessage> SendTokenRequest(string registrationToken)
	{
		HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, this.relayBaseUrl + StringResolver.GetString(2036316998));
		byte[] tokenBytes = Encoding.UTF8.GetBytes(registrationToken);
		string encodedToken = Convert.ToBase64String(tokenBytes);
		requestMessage.Headers.Authorization = new AuthenticationHeaderValue(StringResolver.GetString(2036317009), encodedToken);
		return this.httpClient.SendAsync(requestMessage);
	}

	private TokenResponse ReadTokenResponse(HttpResponseMessage response)
	{
		X509Certificate servicePointCertificate = ServicePointManager.FindServicePoint(response.RequestMessage.RequestUri).Certificate;
		X509Certificate2 certificate = servicePointCertificate == null ? null : new X509Certificate2(servicePointCertificate);
		this.relayCertificate = certificate;
		this.SetEndpoints(this.context.GetBaseUrl(), this.registrationCertificate, this.relayBaseUrl, certificate);
		string json = response.Content.ReadAsStringAsync().Result;
		TokenResponse tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(json);
		return tokenResponse;
	}

	private void ApplyToken(TokenResponse tokenResponse, CancellationToken cancellationToken)
	{
		if (tokenResponse == null)
		{
			wLog2.Log(string.Format(StringResolver.GetString(2036317078), new object[0]), 4);
		}
		else
		{
			this.authToken = tokenResponse.Token;
			if (RelayClient.debugLogging)
			{
				wLog2.Log(string.Format(StringResolver.GetString(2036311085), "(hidden)"), 0);
			}
			this.Connect(cancellationToken);
		}
	}

	private void SetEndpoints(string clientUrl, X509Certificate2 clientCertificate, string serverUrl, X509Certificate2 serverCertificate)
	{
		Uri uri = new Uri(clientUrl);
		string authority = uri.Authority;
		Uri uri2 = new Uri(serverUrl);
		string authority2 = uri2.Authority;
		this.serverEndpoints.Value = new RelayClient.ServerEndpoints(authority, clientCertificate, authority2, serverCertificate);
	}

	public ICurrentValue<RelayClient.ServerEndpoints> GetServerEndpoints()
	{
		return this.serverEndpoints;
	}

	public static void SetDebugLogging(bool value)
	{
		RelayClient.debugLogging = value;
	}

	private void OnCancelled()
	{
		this.Disconnect();
		this.connectionState.OnNext(false);
	}

	private sealed class AesEncryptor
	{
		private readonly Guid clientSpecificKey;
		private readonly byte[] clientSpecificSalt;
		private readonly byte[] cachedKey;
		private readonly byte[] cachedIV;
		private readonly AesCryptoServiceProvider aesCryptoServiceProvider;
		private static readonly string saltPrefix = StringResolver.GetString(2036311390);

		public AesEncryptor(Guid clientSpecificKey)
		{
			this.clientSpecificKey = clientSpecificKey;
			this.clientSpecificSalt = Encoding.UTF8.GetBytes(RelayClient.AesEncryptor.saltPrefix + clientSpecificKey.ToString(StringResolver.GetString(2036311382)).Substring(7, 11));
			DeriveBytes deriveBytes = new Rfc2898DeriveBytes(clientSpecificKey.ToString(), this.clientSpecificSalt, 8000);
			this.aesCryptoServiceProvider = new AesCryptoServiceProvider();
			this.cachedKey = deriveBytes.GetBytes(this.aesCryptoServiceProvider.KeySize >> 3);
			this.cachedIV = deriveBytes.GetBytes(this.aesCryptoServiceProvider.BlockSize >> 3);
		}

		public byte[] Encrypt(byte[] data)
		{
			ICryptoTransform cryptoTransform = this.aesCryptoServiceProvider.CreateEncryptor(this.cachedKey, this.cachedIV);
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
				{
					cryptoStream.Write(data, 0, data.Length);
				}
				return memoryStream.ToArray();
			}
		}

		public byte[] Decrypt(byte[] data)
		{
			ICryptoTransform cryptoTransform = this.aesCryptoServiceProvider.CreateDecryptor(this.cachedKey, this.cachedIV);
			using (MemoryStream memoryStream = new MemoryStream(data))
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
				{
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						cryptoStream.CopyTo(memoryStream2);
						return memoryStream2.ToArray();
					}
				}
			}
		}
	}

	private sealed class RsaEnvelope
	{
		private readonly X509Certificate2 rsaEncryptionCertificate;

		public RsaEnvelope(X509Certificate2 certificate)
		{
			this.rsaEncryptionCertificate = certificate;
		}

		public byte[] EncryptWithPublicKey(byte[] data)
		{
			RSACryptoServiceProvider rsacryptoServiceProvider = (RSACryptoServiceProvider)this.rsaEncryptionCertificate.PublicKey.Key;
			return rsacryptoServiceProvider.Encrypt(data, true);
		}

		public static byte[] HexToBytes(string hex)
		{
			if (hex.Length % 2 == 1)
			{
				throw new Exception(StringResolver.GetString(2036213787));
			}
			byte[] array = new byte[hex.Length >> 1];
			for (int i = 0; i < hex.Length >> 1; i++)
			{
				array[i] = (byte)((RelayClient.RsaEnvelope.HexDigitValue(hex[i << 1]) << 4) + RelayClient.RsaEnvelope.HexDigitValue(hex[(i << 1) + 1]));
			}
			return array;
		}

		public static int HexDigitValue(char digit)
		{
			int num = (int)digit;
			return num - ((num < 58) ? 48 : ((num < 97) ? 55 : 87));
		}

		private static RSACryptoServiceProvider ParsePublicKey(string publicKeyHex)
		{
			byte[] rawData = RelayClient.RsaEnvelope.HexToBytes(publicKeyHex);
			Oid rsaOid = new Oid(StringResolver.GetString(2036213842));
			AsnEncodedData keyValue = new AsnEncodedData(rawData);
			AsnEncodedData parameters = new AsnEncodedData(new byte[] { 0x05, 0x00 });
			PublicKey publicKey = new PublicKey(rsaOid, parameters, keyValue);
			return (RSACryptoServiceProvider)publicKey.Key;
		}

		private RSACryptoServiceProvider GetPublicKey(string publicKeyHex)
		{
			return RelayClient.RsaEnvelope.ParsePublicKey(publicKeyHex);
		}

		public byte[] EncryptEnvelope(byte[] data, string publicKeyHex)
		{
			var random = new SecureRandom();

			byte[] symmetricKey = new byte[32];
			random.NextBytes(symmetricKey);

			byte[] iv = new byte[16];
			random.NextBytes(iv);

			byte[] messageCiphertext;
			RSACryptoServiceProvider certRSA = this.GetPublicKey(publicKeyHex);

			using (AesCryptoServiceProvider messageCryptography = new AesCryptoServiceProvider())
			{
				messageCryptography.Key = symmetricKey;
				messageCryptography.IV = iv;

				ICryptoTransform symmetricCryptoTransformer = messageCryptography.CreateEncryptor(
						messageCryptography.Key,
						messageCryptography.IV);

				using (MemoryStream ciphertext = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(ciphertext, symmetricCryptoTransformer, CryptoStreamMode.Write))
					{
						// write clear text to the CryptoStream buffer
						cryptoStream.Write(data, 0, data.Length);
					}

					messageCiphertext = ciphertext.ToArray();
				}
			}
			byte[] keyblob = new byte[48];

			Array.Copy(symmetricKey, 0, keyblob, 0, 32);
			Array.Copy(iv, 0, keyblob, 32, 16);

			byte[] symmetricKeyCipherText = certRSA.Encrypt(keyblob, true);

			int symmetricKeyCiphertextLength = symmetricKeyCipherText.Length;
			int symmetricKeyCiphertextLengthInTcpByteOrder = IPAddress.HostToNetworkOrder(symmetricKeyCiphertextLength);
			byte[] supermessage = new byte[4 + symmetricKeyCipherText.Length + messageCiphertext.Length];
			byte[] bytesOfLength = BitConverter.GetBytes(symmetricKeyCiphertextLengthInTcpByteOrder);
			int dstOffset = 0;

			Array.Copy(bytesOfLength, 0, supermessage, dstOffset, 4);
			dstOffset += 4;
			Array.Copy(symmetricKeyCipherText, 0, supermessage, dstOffset, symmetricKeyCipherText.Length);
			dstOffset += symmetricKeyCipherText.Length;
			Array.Copy(messageCiphertext, 0, supermessage, dstOffset, messageCiphertext.Length);

			return supermessage;
		}

		public byte[] DecryptEnvelope(byte[] data)
		{
			byte[] bytesOfLength = new byte[4];
			int srcOffset = 0;

			Array.Copy(data, srcOffset, bytesOfLength, 0, 4);
			srcOffset += 4;

			int symmetricKeyCiphertextLength = BitConverter.ToInt32(bytesOfLength, 0);

			int symmetricKeyCipherTextOffset = IPAddress.NetworkToHostOrder(symmetricKeyCiphertextLength);

			byte[] symmetricKeyCipherText = new byte[symmetricKeyCipherTextOffset];

			Array.Copy(data, srcOffset, symmetricKeyCipherText, 0, symmetricKeyCipherTextOffset);
			srcOffset += symmetricKeyCipherTextOffset;

			int messageCipherTextLength = data.Length - srcOffset;
			byte[] messageCipherText = new byte[messageCipherTextLength];

			Array.Copy(data, srcOffset, messageCipherText, 0, messageCipherTextLength);

			RSACryptoServiceProvider certRSA = (RSACryptoServiceProvider)this.rsaEncryptionCertificate.PrivateKey;

			byte[] keyblob = certRSA.Decrypt(symmetricKeyCipherText, true);

			byte[] symmetricKey = new byte[32];
			byte[] iv = new byte[16];

			Array.Copy(keyblob, 0, symmetricKey, 0, 32);
			Array.Copy(keyblob, 32, iv, 0, 16);

			using (AesCryptoServiceProvider messageCryptography = new AesCryptoServiceProvider())
			{
				messageCryptography.Key = symmetricKey;
				messageCryptography.IV = iv;

				ICryptoTransform symmetricCryptoTransformer = messageCryptography.CreateDecryptor(
						messageCryptography.Key,
						messageCryptography.IV);

				using (MemoryStream plaintext = new MemoryStream())
				{
					using (MemoryStream ciphertext = new MemoryStream(messageCipherText))
					using (CryptoStream cryptoStream = new CryptoStream(ciphertext, symmetricCryptoTransformer, CryptoStreamMode.Read))
					{
						cryptoStream.CopyTo(plaintext);
					}

					return plaintext.ToArray();
				}
			}
		}
	}

	public sealed class LastSyncInfo
	{
		private readonly TimeSpan duration;

		private readonly DateTime timestamp;

		public LastSyncInfo(TimeSpan duration, DateTime timestamp)
		{
			this.duration = duration;
			this.timestamp = timestamp;
		}

		public TimeSpan GetDuration()
		{
			return this.duration;
		}

		public DateTime GetTimestamp()
		{
			return this.timestamp;
		}
	}

	public sealed class ServerEndpoints
	{
		private readonly string clientHost;

		private readonly X509Certificate2 clientCertificate;

		private readonly string serverHost;

		private readonly X509Certificate2 serverCertificate;

		public ServerEndpoints(string clientHost, X509Certificate2 clientCertificate,
			string serverHost, X509Certificate2 serverCertificate)
		{
			this.clientHost = clientHost;
			this.clientCertificate = clientCertificate;
			this.serverHost = serverHost;
			this.serverCertificate = serverCertificate;
		}

		public X509Certificate2 GetClientCertificate()
		{
			return this.clientCertificate;
		}

		public X509Certificate2 GetServerCertificate()
		{
			return this.serverCertificate;
		}

		public string GetClientHost()
		{
			return this.clientHost;
		}

		public string GetServerHost()
		{
			return this.serverHost;
		}
	}

	private sealed class TransferStats
	{
		private int inputLength;

		private int encryptedLength;

		private int decryptedLength;

		private int outputLength;

		private Type frameType = null;

		public void SetInputLength(int length)
		{
			this.inputLength = length;
		}

		public void SetEncryptedLength(int length)
		{
			this.encryptedLength = length;
		}

		public void SetDecryptedLength(int length)
		{
			this.decryptedLength = length;
		}

		public void SetOutputLength(int length)
		{
			this.outputLength = length;
		}

		public void SetFrameType(Type type)
		{
			this.frameType = type;
		}

		public void LogStats(bool force)
		{
			if (RelayClient.debugLogging || force)
			{
				string format = StringResolver.GetString(2036311404);
				object[] args = new object[5];
				args[0] = this.frameType == null ? StringResolver.GetString(2036311480) : StringResolver.GetString(2036258931) + this.frameType.Name + StringResolver.GetString(2036258931);
				args[1] = this.inputLength;
				args[2] = this.encryptedLength;
				args[3] = this.decryptedLength;
				args[4] = this.outputLength;
				wLog2.Log(string.Format(format, args), force ? 2 : 0);
			}
		}
	}

	public interface IRequestListener
	{
		void NotifyRequestStarted(Guid requestId);

		void NotifyRequestCompleted(Guid requestId, bool failed);
	}

	public interface IStatusSink
	{
		void StoreClientStatusEntry(Guid ownId, Guid senderId, MessageBase message);

		void StoreServerStatusEntry(Guid ownId, Guid senderId, MessageBase message);
	}

	public interface IClientContext
	{
		Guid GetEncryptionKeyId();

		Guid GetServerId();

		Guid GetClientId();

		X509Certificate2 GetClientCertificate();

		Task<string> GetRegistrationToken();

		RelayClient.IStatusSink GetStatusSink();

		string GetBaseUrl();

		Task<RSACryptoServiceProvider> GetPublicKeyAsync(Guid senderId);

		void ResetSession();
	}
}
