using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Array-keyed layout: Header is index 0 and Items index 1; changing them breaks compatibility.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed class ChunkBundle
{
	private readonly Envelope<SyncRequest> header;
	private readonly IReadOnlyList<Envelope<SessionRecord2>> items;

	public ChunkBundle(Envelope<SyncRequest> header, IReadOnlyList<Envelope<SessionRecord2>> items)
	{
		this.header = header;
		this.items = items;
	}

	[Key(0)]
	public Envelope<SyncRequest> Header { get { return this.header; } }

	[Key(1)]
	public IReadOnlyList<Envelope<SessionRecord2>> Items { get { return this.items; } }
}
