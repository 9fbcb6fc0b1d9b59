using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Key indexes are the wire order, so keep them fixed; renumbering breaks reading data written with
/// the old layout.
/// </summary>
[MessagePackObject(false)]
public sealed class ResourceGroup
{
	private readonly ChangeSnapshot<GroupItem> root;
	private readonly IReadOnlyList<ChangeSnapshot<LeaseMessage>> children;

	public ResourceGroup(ChangeSnapshot<GroupItem> rootSnapshot, IReadOnlyList<ChangeSnapshot<LeaseMessage>> childSnapshots)
	{
		root = rootSnapshot;
		children = childSnapshots;
	}

	[MessagePack.KeyAttribute(0)]
	public ChangeSnapshot<GroupItem> Root => root;

	[MessagePack.KeyAttribute(1)]
	public IReadOnlyList<ChangeSnapshot<LeaseMessage>> Children => children;
}

/// <summary>
/// Has no constructor, so every field keeps its default unless the serializer fills it; Tag may
/// stay null.
/// </summary>
[MessagePackObject(false)]
public sealed class ClientSessionInfo
{
	private readonly Guid sessionId;
	private readonly string ipAddress;
	private readonly DateTime created;
	private readonly DateTime expires;
	private readonly string countryCode;
	private readonly string? tag;

	[MessagePack.KeyAttribute(0)]
	public Guid SessionId => sessionId;

	[MessagePack.KeyAttribute(1)]
	public string IPAddress => ipAddress;

	[MessagePack.KeyAttribute(2)]
	public DateTime Created => created;

	[MessagePack.KeyAttribute(3)]
	public DateTime Expires => expires;

	[MessagePack.KeyAttribute(4)]
	public string CountryCode => countryCode;

	[MessagePack.KeyAttribute(5)]
	public string? Tag => tag;
}
