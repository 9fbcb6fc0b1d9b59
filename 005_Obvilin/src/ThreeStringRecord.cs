/*
 * A MessagePack message of three strings under keys 0, 1 and 2, set once in the constructor.
 */
using MessagePack;

[MessagePackObject]
public sealed class ThreeStringRecord : MessageBase2
{
	public ThreeStringRecord(string first, string second, string third)
	{
		this.First = first;
		this.Second = second;
		this.Third = third;
	}

	[Key(0)]
	public string First { get; }

	[Key(1)]
	public string Second { get; }

	[Key(2)]
	public string Third { get; }
}
