using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;

internal sealed partial class IpListManager
{
	/// <summary>
	/// Renames a list. A rename the database already holds (reported by the change hub) is only
	/// applied in memory; protected lists keep their name.
	/// </summary>
	public void RenameList(Guid listRef, string name, bool alreadyStored)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			ListStore.ListDefinition? definition = FindDefinition(listRef);
			if (definition == null || _blipHinge.IsProtectedList(listRef))
			{
				return;
			}

			if (!alreadyStored)
			{
				_database.UpdateIpListNames(listRef, name, null);
			}

			definition.GetStore().SetName(listRef, name);
			UpdateConfiguration();
		}
	}

	private sealed partial class ListStore
	{
		internal sealed partial class ListChangeFeed
		{
			string ClientRule.GetName() => GetFeedName();

			string ClientRule.PardonKey => StringTable.GetPropertyName(-1584647198);

			IReadOnlyList<string> ClientRule.GetUnsyncedPardons(IReadOnlyList<string> known) => FilterNames(known);

			IEnumerable<string> ClientRule.GetActiveAddresses() => GetState().Value().Values.Select(details => details.GetRange().ToString());

			IObservable<IReadOnlyList<PendingChange>> ClientRule.ObserveRecommendations() => GetChanges();

			/// <summary>
			/// A blocklist entry as a block recommendation of its list: until further notice, under
			/// the list's name, with its description compared by hash.
			/// </summary>
			private ChangeDetails CreateDetails(ClientStateDatabase.IpListEntry entry, ListDefinition? definition)
			{
				return new ChangeDetails(entry.GetEntryRef(), entry.GetRange(), StringTable.GetPropertyName(-1584647198), definition?.GetListId().ToString(), definition?.GetName(), HashDescription(entry), DateTime.MaxValue, null, null, null);
			}
		}
	}
}

/// <summary>
/// Drops single addresses from the safelist match (for example the service's own addresses).
/// </summary>
internal interface IAddressFilter
{
	bool Matches(IPAddress address);
}

/// <summary>
/// Where the IP lists hear of changes made elsewhere (a list renamed or its entries replaced, a
/// managed list removed) and which lists are protected from local edits.
/// </summary>
internal sealed class BlipHinge
{
	private readonly Subject<(long, Guid, GeoIPMode, bool)> listChanged = new Subject<(long, Guid, GeoIPMode, bool)>();
	private readonly Subject<(string, string, Guid, GeoIPMode)> managedListRemoved = new Subject<(string, string, Guid, GeoIPMode)>();
	private ImmutableHashSet<Guid> protectedLists = ImmutableHashSet<Guid>.Empty;

	/// <summary>
	/// List id, list ref, kind, and whether it was a rename (otherwise its entries changed).
	/// </summary>
	public IObservable<(long, Guid, GeoIPMode, bool)> ListChanged => listChanged;

	/// <summary>
	/// Handler, key, list ref and kind of a managed list that went away.
	/// </summary>
	public IObservable<(string, string, Guid, GeoIPMode)> ManagedListRemoved => managedListRemoved;

	public bool IsProtectedList(Guid listRef) => protectedLists.Contains(listRef);
}
