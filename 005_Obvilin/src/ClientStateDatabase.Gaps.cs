using System;
using System.Collections.Generic;
using System.Linq;

sealed partial class ClientStateDatabase
{
	/// <summary>
	/// Gives the named entries of a list a new description and returns them as stored now; refs
	/// the list does not hold are skipped.
	/// </summary>
	public IpListEntry[] AddIpListEntries(long listID, Guid listRef, IReadOnlyList<Guid> entryRefs, string description)
	{
		var refs = new HashSet<Guid>(entryRefs);
		var updated = new List<IpListEntry>();
		foreach (IpListEntry entry in GetIpListEntriesByRef(listRef).Where(entry => refs.Contains(entry.GetEntryRef())))
		{
			if (SaveIpListEntry(entry.GetEntryRef(), listID, entry.GetRange(), description, entry.GetCountryCode()))
			{
				updated.Add(new IpListEntry(entry.GetEntryId(), entry.GetEntryRef(), description, listID, entry.GetRange(), entry.GetCountryCode()));
			}
		}
		return updated.ToArray();
	}
}
