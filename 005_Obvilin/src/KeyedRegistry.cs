/*
 * Holds a Guid-keyed dictionary of background jobs and hands it out as a read-only view.
 */
using System;
using System.Collections.Generic;

internal sealed class KeyedRegistry
{
	private readonly Dictionary<Guid, BackgroundJobBase> _entries = new Dictionary<Guid, BackgroundJobBase>();

	public KeyedRegistry()
	{
	}

	public IReadOnlyDictionary<Guid, BackgroundJobBase> GetEntries()
	{
		// This returns the live dictionary, not a copy, so callers see later changes.
		return this._entries;
	}
}
