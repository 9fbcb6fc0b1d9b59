/*
 * MessagePack record of two ids and an active flag; keys 0 to 2 fix each field's position in the
 * serialized array.
 */
using System;
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class PairingRecord
{
	public PairingRecord(Guid firstId, Guid secondId, bool isActive)
	{
		FirstId = firstId;
		SecondId = secondId;
		IsActive = isActive;
	}

	[Key(0)]
	public Guid FirstId { get; }

	[Key(1)]
	public Guid SecondId { get; }

	[Key(2)]
	public bool IsActive { get; }
}
