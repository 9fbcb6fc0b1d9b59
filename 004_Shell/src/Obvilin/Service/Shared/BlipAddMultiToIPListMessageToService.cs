/*
 * Message adding many entries to the IP list identified by ListID in one call; each entry is
 * serialized with its own MessagePack keys.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAddMultiToIPListMessageToService : BlipMessageToService
{
	public BlipAddMultiToIPListMessageToService(Guid listID, IReadOnlyList<BlipAddMultiToIPListEntry> entries)
	{
		ListID = listID;
		Entries = entries;
	}

	[Key(0)] public Guid ListID { get; }
	[Key(1)] public IReadOnlyList<BlipAddMultiToIPListEntry> Entries { get; }
}
