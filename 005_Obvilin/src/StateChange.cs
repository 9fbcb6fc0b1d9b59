using System;
using MessagePack;

/// <summary>
/// Keys 0 to 2 fix the serialized field order of Id, Before and After.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed class StateChange : PayloadBase
{
	private readonly Guid id;
	private readonly ScopedRecord before;
	private readonly ScopedRecord after;

	public StateChange(Guid id, ScopedRecord before, ScopedRecord after)
	{
		this.id = id;
		this.before = before;
		this.after = after;
	}

	[Key(0)]
	public Guid Id { get { return this.id; } }

	[Key(1)]
	public ScopedRecord Before { get { return this.before; } }

	[Key(2)]
	public ScopedRecord After { get { return this.after; } }
}
