using MessagePack;
using System;

/// <summary>
/// Keys 0 and 1 fix the wire layout, so renumbering them breaks payloads already serialized by
/// either side.
/// </summary>
[MessagePackObject]
public sealed class KeyedValue
{
	[Key(0)]
	public Guid Id { get; }
	[Key(1)]
	public Credential Setting { get; }

	public KeyedValue(Guid id, Credential setting)
	{
		Id = id;
		Setting = setting;
	}
}

[MessagePackObject]
public sealed class PayloadWrapper : MessageBase2
{
	/// <summary>
	/// The single key 0 carries the whole payload body, and no other field sits beside it.
	/// </summary>
	[Key(0)]
	public PayloadBody Payload { get; }

	public PayloadWrapper(PayloadBody payload)
	{
		Payload = payload;
	}
}
