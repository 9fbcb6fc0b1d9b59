/*
 * MessagePack message carrying one boolean, serialized under integer key 0.
 */
using MessagePack;

[MessagePackObject(false)]
public sealed class FlagMessage4 : MessageBase2
{
	private readonly bool flag;

	public FlagMessage4(bool flag)
	{
		this.flag = flag;
	}

	[Key(0)]
	public bool Flag
	{
		get => flag;
	}
}
