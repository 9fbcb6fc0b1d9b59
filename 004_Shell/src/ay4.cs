using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

/// <summary>
/// Key indexes 0 to 4 set the field order on the wire; add new fields at new keys.
/// </summary>
[MessagePackObject(false)]
public sealed class ClusterMembership : EnvelopeBase
{
	private readonly Guid nodeId;
	private readonly IReadOnlyList<TagRecord> routes;
	private readonly Guid licenseGroupId;
	private readonly IReadOnlyList<Guid> peers;
	private readonly string address;

	public ClusterMembership(Guid node, IReadOnlyList<TagRecord> routeRecords, Guid groupId, IReadOnlyList<Guid> peerIds, string nodeAddress)
	{
		nodeId = node;
		routes = routeRecords;
		licenseGroupId = groupId;
		peers = peerIds;
		address = nodeAddress;
	}

	[MessagePack.KeyAttribute(0)]
	public Guid NodeID => nodeId;

	[MessagePack.KeyAttribute(1)]
	public IReadOnlyList<TagRecord> Routes => routes;

	[MessagePack.KeyAttribute(2)]
	public Guid LicenseGroupID => licenseGroupId;

	[MessagePack.KeyAttribute(3)]
	public IReadOnlyList<Guid> Peers => peers;

	[MessagePack.KeyAttribute(4)]
	public string Address => address;
}

[MessagePackObject(false)]
public sealed class ToggleMessage : MessageBase2
{
	private readonly bool isEnabled;

	public ToggleMessage(bool enabled)
	{
		isEnabled = enabled;
	}

	[MessagePack.KeyAttribute(0)]
	public bool IsEnabled => isEnabled;
}

/// <summary>
/// Pairs a node reference with the session it belongs to.
/// </summary>
[MessagePackObject(false)]
public sealed class DescriptorReference : MessageBase2
{
	private readonly AuthenticationTicket descriptor;
	private readonly Guid sessionId;

	public DescriptorReference(AuthenticationTicket node, Guid session)
	{
		descriptor = node;
		sessionId = session;
	}

	[MessagePack.KeyAttribute(0)]
	public AuthenticationTicket Descriptor => descriptor;

	[MessagePack.KeyAttribute(1)]
	public Guid SessionId => sessionId;
}

/// <summary>
/// Seven fields keyed 0 to 6; only Note is nullable.
/// </summary>
[MessagePackObject(false)]
public sealed class ProjectDefinition : MessageBase2
{
	private readonly string name;
	private readonly string path;
	private readonly string? note;
	private readonly ProjectOptions options;
	private readonly IReadOnlyList<LicenseGroupRecord2> entries;
	private readonly IReadOnlyList<DirectoryAccountUserTagPresence> children;
	private readonly IReadOnlyList<NodeRecord2> attachments;

	public ProjectDefinition(string projectName, string projectPath, string? projectNote, ProjectOptions projectOptions, IReadOnlyList<LicenseGroupRecord2> projectEntries, IReadOnlyList<DirectoryAccountUserTagPresence> projectChildren, IReadOnlyList<NodeRecord2> projectAttachments)
	{
		name = projectName;
		path = projectPath;
		note = projectNote;
		options = projectOptions;
		entries = projectEntries;
		children = projectChildren;
		attachments = projectAttachments;
	}

	[MessagePack.KeyAttribute(0)]
	public string Name => name;

	[MessagePack.KeyAttribute(1)]
	public string Path => path;

	[MessagePack.KeyAttribute(2)]
	public string? Note => note;

	[MessagePack.KeyAttribute(3)]
	public ProjectOptions Options => options;

	[MessagePack.KeyAttribute(4)]
	public IReadOnlyList<LicenseGroupRecord2> Entries => entries;

	[MessagePack.KeyAttribute(5)]
	public IReadOnlyList<DirectoryAccountUserTagPresence> Children => children;

	[MessagePack.KeyAttribute(6)]
	public IReadOnlyList<NodeRecord2> Attachments => attachments;
}

/// <summary>
/// Initialize must run before Sign, or Sign throws InvalidOperationException.
/// </summary>
internal static class RsaSigning
{
	private static bool initialized;
	private static IRSACryptoHooks provider;

	internal static void Initialize(IRSACryptoHooks rsaProvider)
	{
		provider = rsaProvider;
		initialized = true;
	}

	/// <summary>
	/// The result comes from the registered provider and may be null.
	/// </summary>
	internal static byte[]? Sign(this RSA rsa)
	{
		EnsureInitialized();
		return provider.GetPublicKey(rsa);
	}

	private static void EnsureInitialized()
	{
		if (!initialized) {
			throw new InvalidOperationException("Expecting Getting_Real_sdkExtensions to be registered");
		}
	}
}
