using System.Collections.Generic;

using MessagePack;

[MessagePackObject(false)]
public sealed class SelectionMessage : MessageBase2
{
	private readonly IReadOnlyList<ServiceGroup> choices;
	private readonly bool allowMultiple;

	public SelectionMessage(IReadOnlyList<ServiceGroup> choices, bool allowMultiple)
	{
		this.choices = choices;
		this.allowMultiple = allowMultiple;
	}

	/// <summary>
	/// Keys 0 and 1 fix the wire order of Choices and AllowMultiple.
	/// </summary>
	[Key(0)]
	public IReadOnlyList<ServiceGroup> Choices
	{
		get => choices;
	}

	[Key(1)]
	public bool AllowMultiple
	{
		get => allowMultiple;
	}
}
