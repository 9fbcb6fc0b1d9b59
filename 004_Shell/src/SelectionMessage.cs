/*
 * MessagePack message carrying a list of service choices under key 0 and, under key 1, whether
 * more than one may be picked.
 */
using System.Collections.Generic;

using MessagePack;

[MessagePackObject(false)]
public sealed class SelectionMessage : MessageBase2
{
	private readonly IReadOnlyList<ServiceChoice> choices;
	private readonly bool allowMultiple;

	public SelectionMessage(IReadOnlyList<ServiceChoice> choices, bool allowMultiple)
	{
		this.choices = choices;
		this.allowMultiple = allowMultiple;
	}

	[Key(0)]
	public IReadOnlyList<ServiceChoice> Choices
	{
		get => choices;
	}

	[Key(1)]
	public bool AllowMultiple
	{
		get => allowMultiple;
	}
}
