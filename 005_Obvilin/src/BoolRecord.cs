/*
 * Carries one boolean as a MessagePack message under key 0.
 */
using MessagePack;

[MessagePackObject]
public sealed class BoolRecord : MessageBase2
{
	public BoolRecord(bool result)
	{
		this.Flag = result;
	}

	[Key(0)]
	public bool Flag { get; }
}
