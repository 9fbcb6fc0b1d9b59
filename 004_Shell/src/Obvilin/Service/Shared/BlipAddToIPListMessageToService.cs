/*
 * Message adding one IP entry to a list, together with an optional country code that may be null;
 * the code is held in a readonly field and exposed as key 4 through a get-only property.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAddToIPListMessageToService : BlipMessageToService
{
	public BlipAddToIPListMessageToService(Guid listID, Guid entryID, String ip, String description, String? countryCode)
	{
		ListID = listID;
		EntryID = entryID;
		IP = ip;
		Description = description;
		_countryCode = countryCode;
	}

	[Key(0)] public Guid ListID { get; }
	[Key(1)] public Guid EntryID { get; }
	[Key(2)] public String IP { get; }
	[Key(3)] public String Description { get; }

	readonly String? _countryCode;

	[Key(4)] public String? CountryCode => _countryCode;
}
