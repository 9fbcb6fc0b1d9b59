using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// Key numbers are the wire positions; renumbering breaks peers that read older payloads.
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class EndpointInfo : MessageBase2 {
	[MessagePack.Key(0)]
	public AuthenticationTicket OwnerKey => ownerKey;

	[MessagePack.Key(1)]
	public string HostName => hostName;

	[MessagePack.Key(2)]
	public string DomainName => domainName;

	[MessagePack.Key(3)]
	public string DisplayName => displayName;

	readonly AuthenticationTicket ownerKey;
	readonly string hostName;
	readonly string domainName;
	readonly string displayName;

	/// <summary>
	/// Values are stored as given; null host, domain or display names are not rejected.
	/// </summary>
	public EndpointInfo(AuthenticationTicket ownerKey, string hostName, string domainName, string displayName) {
		this.ownerKey = ownerKey;
		this.hostName = hostName;
		this.domainName = domainName;
		this.displayName = displayName;
	}
}

/// <summary>
/// NodeID and Label travel as positional keys 0 and 1, so their order must stay fixed.
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class NodeInfo : EnvelopeBase {
	[MessagePack.Key(0)]
	public System.Guid NodeID => nodeId;

	[MessagePack.Key(1)]
	public string Label => label;

	readonly System.Guid nodeId;
	readonly string label;

	public NodeInfo(System.Guid nodeId, string label) {
		this.nodeId = nodeId;
		this.label = label;
	}
}

/// <summary>
/// Carries a single AuthenticationTicket at key 0 and nothing else.
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class KeyEnvelope : MessageBase2 {
	[MessagePack.Key(0)]
	public AuthenticationTicket Key => key;

	readonly AuthenticationTicket key;

	public KeyEnvelope(AuthenticationTicket key) {
		this.key = key;
	}
}
