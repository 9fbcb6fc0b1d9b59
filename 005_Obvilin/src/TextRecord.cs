/*
 * A MessagePack message of four strings under keys 0 to 3. The second and fourth may be null, and
 * all are stored as given.
 */
using MessagePack;

[MessagePackObject]
public sealed class TextRecord : MessageBase2
{
	public TextRecord(string bindings, string? selector, string action, string? when)
	{
		this.First = bindings;
		this.Second = selector;
		this.Third = action;
		this.Fourth = when;
	}

	[Key(0)]
	public string First { get; }

	[Key(1)]
	public string? Second { get; }

	[Key(2)]
	public string Third { get; }

	[Key(3)]
	public string? Fourth { get; }
}
