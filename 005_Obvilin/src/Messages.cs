using MessagePack;
using System.Collections.Generic;

/// <summary>
/// Each of these flag messages carries one bool at key 0, and they differ only by type.
/// </summary>
[MessagePackObject]
public sealed class EnabledFlag : MessageBase2
{
	[Key(0)]
	public bool Enabled { get; }

	public EnabledFlag(bool enabled)
	{
		Enabled = enabled;
	}
}

[MessagePackObject]
public sealed class VisibleFlag : MessageBase2
{
	[Key(0)]
	public bool Visible { get; }

	public VisibleFlag(bool visible)
	{
		Visible = visible;
	}
}

[MessagePackObject]
public sealed class ItemListMessage2 : MessageBase
{
	[Key(0)]
	public IReadOnlyList<ProfileEntry> Items { get; }
	[Key(1)]
	public IReadOnlyList<string> Labels { get; }

	public ItemListMessage2(IReadOnlyList<ProfileEntry> items, IReadOnlyList<string> labels)
	{
		Items = items;
		Labels = labels;
	}
}

[MessagePackObject]
public sealed class BlobMap
{
	/// <summary>
	/// The dictionary is kept as passed, so later changes by the caller show through.
	/// </summary>
	[Key(0)]
	public Dictionary<string, byte[]> Blobs { get; }

	public BlobMap(Dictionary<string, byte[]> blobs)
	{
		Blobs = blobs;
	}
}

/// <summary>
/// The constructor stores both lists without copying them or checking them.
/// </summary>
internal sealed class ZoneLongSet : ObjectBase
{
	private readonly IReadOnlyList<AddressRecord> zones;
	private readonly IReadOnlyList<long> ids;

	public ZoneLongSet(IReadOnlyList<AddressRecord> zones, IReadOnlyList<long> ids)
	{
		this.zones = zones;
		this.ids = ids;
	}

	public IReadOnlyList<AddressRecord> Zones() => zones;

	public IReadOnlyList<long> Ids() => ids;
}
