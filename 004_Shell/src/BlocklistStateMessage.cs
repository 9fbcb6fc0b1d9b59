/*
 * MessagePack record pairing a blocklist ID with its current and previous change arguments. Keys 0
 * to 2 fix the serialized layout, so renumbering them breaks reading data written under the old
 * keys.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class BlocklistStateMessage : RecordBase
{
	private readonly Guid _listId;

	private readonly ChangeEventArgs _current;

	private readonly ChangeEventArgs _previous;

	public BlocklistStateMessage(Guid listId, ChangeEventArgs current, ChangeEventArgs previous)
	{
		_listId = listId;
		_current = current;
		_previous = previous;
	}

	[Key(0)]
	public Guid ListId => _listId;

	[Key(1)]
	public ChangeEventArgs Current => _current;

	[Key(2)]
	public ChangeEventArgs Previous => _previous;
}
