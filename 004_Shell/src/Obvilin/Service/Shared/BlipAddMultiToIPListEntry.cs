/*
 * One IP entry for bulk insertion, with its own ID and a description; MessagePack stores its
 * fields under keys 0 to 2.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAddMultiToIPListEntry
{
	public BlipAddMultiToIPListEntry(Guid entryID, String ip, String description)
	{
		EntryID = entryID;
		IP = ip;
		Description = description;
	}

	[Key(0)] public Guid EntryID { get; }
	[Key(1)] public String IP { get; }
	[Key(2)] public String Description { get; }
}
