using System;
using Obvilin.Common;

/// <summary>
/// This is an immutable value type, and Note stays null unless the four-argument constructor is
/// used.
/// </summary>
internal readonly struct RouteEntry
{
	private readonly Guid id;
	private readonly IPRange range;
	private readonly string name;

	public RouteEntry(Guid id, IPRange range, string name)
	{
		this.id = id;
		this.range = range;
		this.name = name;
		Note = null;
	}

	public RouteEntry(Guid id, IPRange range, string name, string note)
	{
		this.id = id;
		this.range = range;
		this.name = name;
		Note = note;
	}

	public Guid Id() => id;

	public IPRange Range() => range;

	public string Name() => name;

	public string Note { get; }
}
