using System;
using Obvilin.Backend.Client;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Service.Shared;
using Obvilin.Console.Common;

#nullable enable

internal sealed class BlipConnector
{
	private readonly BlipClient client;

	private readonly ICurrentValue<X509Certificate2?> certificate;

	public BlipConnector(BlipClient client, ICurrentValue<X509Certificate2?> certificate)
	{
		this.client = client;
		this.certificate = certificate;
	}

	public BlipClient GetClient()
	{
		return this.client;
	}

	public ICurrentValue<X509Certificate2?> CertificateStore
	{
		get
		{
			return this.certificate;
		}
	}

	public static ushort ClampPort(ushort? port)
	{
		if (port.HasValue)
		{
			ushort num = port.GetValueOrDefault();
			if (num >= 8700 && num <= 8900)
			{
				return num;
			}
		}
		return 8777;
	}

	public static (BlipConnector, BlipMessageHandlerBlipClientTransport, IBlipClientSerialAuthenticationHandler) CreateConnector(HostIdentity host, ushort? listenPort, BlipObvilinNetworkEnvironment identity, BlipMessageHandler? policy, Action<string>? logger, ThumbprintNotifier? notifier)
	{
		var certificateHolder = new MutableCurrentValue<X509Certificate2?>(null, null);
		var nodesByThumbprint = new ConcurrentDictionary<string, DirectoryVerifyCertificateResponseModel>();
		ushort port = BlipConnector.ClampPort(listenPort);
		string endpoint = StringTable.Lookup(-274360533) + host.GetDisplayName() + StringTable.Lookup(-274360490) + port.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(-274360482);
		logger?.Invoke($"{StringTable.Lookup(-274360497)}{endpoint}{StringTable.Lookup(-274360477)}{listenPort}{StringTable.Lookup(-274360423)}{port}");
		BlipClient? client = null;
		client = new BlipClient(endpoint, delegate(ClientWebSocket socket)
		{
			socket.Options.RemoteCertificateValidationCallback = delegate(object sender, X509Certificate? presented, X509Chain? chain, System.Net.Security.SslPolicyErrors errors)
			{
				X509Certificate2 certificate = new X509Certificate2(presented!);
				CertificateTracker.Track(certificate);
				string thumbprint = certificate.Thumbprint;
				logger?.Invoke(StringTable.Lookup(-274361221) + endpoint + StringTable.Lookup(-274361195) + thumbprint);
				bool flag = nodesByThumbprint.GetOrAdd(thumbprint, delegate(string _)
				{
					HttpClient httpClient = new HttpClient();
					(TimeSpan delay, int attempt)[] delays = BackoffSchedules.GetModerateDelays().GetDelays().Select((delay, attempt) => (delay, attempt)).ToArray();
					int lastAttempt = delays.Last().attempt;
					foreach (var (delay, attempt) in delays)
					{
						bool isLast = attempt == lastAttempt;
						try
						{
							byte[] results = httpClient.GetAsync(identity.DirectoryServer + StringTable.Lookup(-274361174) + certificate.Thumbprint).Result.Content.ReadAsByteArrayAsync().Result;
							return MessagePackSerializer.Deserialize<DirectoryVerifyCertificateResponseModel>(results, null, default(CancellationToken));
						}
						catch (Exception) when (!isLast)
						{
							logger?.Invoke($"{StringTable.Lookup(-274361142)}{delay}");
							Task.Delay(delay).Wait();
						}
					}
					throw new Exception(StringTable.Lookup(-274360570));
				}).NodeID != null;
				logger?.Invoke($"{StringTable.Lookup(-274361210)}{flag}");
				if (flag)
				{
					certificateHolder.Update(certificate);
				}
				else if (notifier != null)
				{
					notifier.Add(thumbprint);
					Task.Run(async delegate()
					{
						await Task.Delay(TimeSpan.FromSeconds(0.4));
						await client!.Close();
					});
				}
				return flag;
			};
		}, logger ?? (_ => { }));
		BlipMessageHandlerBlipClientTransport channel = new BlipMessageHandlerBlipClientTransport(client);
		IBlipClientSerialAuthenticationHandler item2 = BlipMessageHandling.HandleMessages(policy, channel);
		return (new BlipConnector(client, certificateHolder.CurrentValue), channel, item2);
	}
}

[MessagePackObject(false)]
public sealed class NodeRecord3 : EnvelopeBase
{
	private readonly Guid id;

	private readonly Guid nodeID;

	private readonly byte[] payload;

	private readonly Guid? parentId;

	public NodeRecord3(Guid Id, Guid NodeID, byte[] Payload, Guid? ParentId)
	{
		this.id = Id;
		this.nodeID = NodeID;
		this.payload = Payload;
		this.parentId = ParentId;
	}

	[Key(0)]
	public Guid Id
	{
		get
		{
			return this.id;
		}
	}

	[Key(1)]
	public Guid NodeID
	{
		get
		{
			return this.nodeID;
		}
	}

	[Key(2)]
	public byte[] Payload
	{
		get
		{
			return this.payload;
		}
	}

	[Key(3)]
	public Guid? ParentId
	{
		get
		{
			return this.parentId;
		}
	}
}

[MessagePackObject(false)]
public sealed class SourceInfo
{
	private readonly string source;

	private readonly IReadOnlyDictionary<string, string> metadata;

	private readonly DateTime timestamp;

	private readonly IReadOnlyList<long> offsets;

	public SourceInfo(string Source, IReadOnlyDictionary<string, string> Metadata, DateTime Timestamp, IReadOnlyList<long> Offsets)
	{
		this.source = Source;
		this.metadata = Metadata;
		this.timestamp = Timestamp;
		this.offsets = (Offsets ?? Array.Empty<long>());
	}

	[Key(0)]
	public string Source
	{
		get
		{
			return this.source;
		}
	}

	[Key(1)]
	public IReadOnlyDictionary<string, string> Metadata
	{
		get
		{
			return this.metadata;
		}
	}

	[Key(2)]
	public DateTime Timestamp
	{
		get
		{
			return this.timestamp;
		}
	}

	[Key(3)]
	public IReadOnlyList<long> Offsets
	{
		get
		{
			return this.offsets;
		}
	}
}
