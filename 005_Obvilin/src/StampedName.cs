/*
 * MessagePack record pairing a name with a tick count at keys 0 and 1.
 */
#nullable enable

[MessagePack.MessagePackObject]
public sealed class StampedName
{
	public StampedName(string name, long ticks)
	{
		Name = name;
		Ticks = ticks;
	}

	[MessagePack.Key(0)]
	public string Name { get; }

	[MessagePack.Key(1)]
	public long Ticks { get; }
}
