/*
 * Message asking the service to create an IP list with the given ID, name and type, serialized by
 * MessagePack under integer keys 0 to 2.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAddIPListMessageToService : BlipMessageToService
{
	public BlipAddIPListMessageToService(Guid listID, String listName, BlipIPListType listType)
	{
		ListID = listID;
		ListName = listName;
		ListType = listType;
	}

	[Key(0)] public Guid ListID { get; }
	[Key(1)] public String ListName { get; }
	[Key(2)] public BlipIPListType ListType { get; }
}
