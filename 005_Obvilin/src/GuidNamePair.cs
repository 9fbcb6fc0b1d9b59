/*
 * Pairs a Guid with a name for MessagePack, under keys 0 and 1.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class GuidNamePair
{
	public GuidNamePair(Guid identity, string name)
	{
		this.Identifier = identity;
		this.Label = name;
	}

	[Key(0)]
	public Guid Identifier { get; }

	[Key(1)]
	public string Label { get; }
}
