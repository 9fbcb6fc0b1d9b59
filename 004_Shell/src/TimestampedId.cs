/*
 * Pairs a Guid with a timestamp, stored by MessagePack under keys 0 and 1.
 */
using System;

[MessagePack.MessagePackObject]
public sealed class TimestampedId
{
	public TimestampedId(Guid id, DateTime stamp)
	{
		this.Id = id;
		this.Timestamp = stamp;
	}

	[MessagePack.Key(0)]
	public Guid Id { get; }

	[MessagePack.Key(1)]
	public DateTime Timestamp { get; }
}
