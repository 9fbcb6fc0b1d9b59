/*
 * Keeps the service's safelists, blocklists and Geo-IP override lists in memory, in step with the
 * client-state database, and pushes them into the settings configuration. Each kind has its own
 * ListStore, which indexes list definitions by numeric id, list ref and managed (handler, key)
 * tag, and holds one cache built from its entries: a range cache for safelists, a change feed for
 * blocklists, a country-code index for override lists. Start subscribes to list change and removal
 * events, then LoadAllLists fills every store and pushes a full configuration. Public edits write
 * to the database first and change the store only when that write succeeds. Stores and definitions
 * share one lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Common;
using Obvilin.Service.Shared.BlipData;

/// <summary>
/// This class is the engine behind the service's IP lists. It keeps track of:
///  - The lists in the database
///  - List entries in the database
///  - List entries used for caches / evaluation
///  - Sends events to consumers
///
/// It also pushes the lists and their entries to the configuration.
/// </summary>
internal sealed partial class IpListManager
{
	/// <summary>
	/// One lock object shared by this manager, all three stores and every list definition, so a
	/// handler holding it can call into store and definition code that takes it again.
	/// </summary>
	private readonly object _sync = new object();
	private readonly ClientStateDatabase _database;
	private readonly SettingsConfigurationRoot _config;
	private readonly ICanHoldChanges _canHoldChanges;
	private readonly BlipHinge _blipHinge;
	private readonly SessionHolder _sessionHolder;
	private readonly INameResolver _nameResolver;
	private readonly ArvWrapper _arvWrapper;
	private readonly ILogger _logger;
	private readonly ListStore _safelist;
	private readonly ListStore _blocklist;
	private readonly ListStore _geoIPOverrideList;

	/// <summary>
	/// Set by Start; until then it is the default token, which is never cancelled, so the
	/// cancellation checks below do not block anything before Start.
	/// </summary>
	private CancellationToken _cancellationToken;
	/// <summary>
	/// Created in Start over the override list's country-code index; null before Start.
	/// </summary>
	private GeoLookupAdapter? _geoLookupAdapter;


	public IpListManager(ClientStateDatabase database, SettingsConfigurationRoot config, ICanHoldChanges canHoldChanges, BlipHinge blipHinge, SessionHolder sessionHolder, INameResolver nameResolver, ArvWrapper arvWrapper, ILogger logger)
	{
		_database = database;
		_config = config;
		_canHoldChanges = canHoldChanges;
		_blipHinge = blipHinge;
		_sessionHolder = sessionHolder;
		_nameResolver = nameResolver;
		_arvWrapper = arvWrapper;
		_logger = logger;

		// Each store is built for one kind, and its constructor decides which derived cache it
		// creates.
		_geoIPOverrideList = new ListStore(GeoIPMode.GeoIPOverrideList, nameResolver, arvWrapper, _sync, logger);
		_safelist = new ListStore(GeoIPMode.Safelist, nameResolver, arvWrapper, _sync, logger);
		_blocklist = new ListStore(GeoIPMode.Blocklist, nameResolver, arvWrapper, _sync, logger);
	}


	/// <summary>
	/// Hands out the shared lock so code outside this class can lock on the same object.
	/// </summary>
	public object GetSyncLock() => _sync;


	/// <summary>
	/// Each getter hands out one store's derived cache; each store creates only one of these
	/// caches, so the safelist and blocklist getters can return null for the wrong kind.
	/// </summary>
	public INameResolver? GetGeoLookupSource() => _geoLookupAdapter;
	public RuleSet2? GetSafelistProvider() => _safelist.RangeCache;
	public ClientRule? GetBlocklistProvider() => _blocklist.ChangeFeed;


	#region EventHandlers
	/// <summary>
	/// Handles removal of a managed list, which is found by its (handler, key) tag rather than by
	/// its ref. The definition leaves the store before its row is deleted from the database, and
	/// the configuration is pushed only when a definition was found.
	/// </summary>
	private void HandleManagedListRemoved(ClientStateDatabase database, Guid listRef, GeoIPMode kind, string handler, string key)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			_logger.LogInformation(StringTable.GetPropertyName(-1584656966), kind, listRef, handler, key);

			bool updateConfiguration = false;
			// GetStore throws for a kind it does not know, so the null-conditional on the next
			// line only covers the tag lookup.
			ListStore store = GetStore(kind);

			ListStore.ListDefinition? definition = store?.FindDefinitionByTag(handler, key);
			if (definition != null)
			{
				store!.RemoveDefinition(definition);
				updateConfiguration = true;
				database.RemoveIpList(definition.GetNumericId());
			}

			if (updateConfiguration)
			{
				_logger.LogInformation(StringTable.GetPropertyName(-1584657055), kind, listRef, handler, key);
				UpdateConfiguration();
				_logger.LogInformation(StringTable.GetPropertyName(-1584657100), kind, listRef, handler, key);
			}
		}
	}

	/// <summary>
	/// Reads the list's current name from the database and passes it with true to RenameList.
	/// </summary>
	private void HandleListRenamed(ClientStateDatabase database, long listId, Guid listRef, GeoIPMode kind)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			_logger.LogInformation(StringTable.GetPropertyName(-1584657208), listId, listRef);

			string name = database.GetIpListByRef(listRef).ListName;
			RenameList(listRef, name, true);
		}
	}

	/// <summary>
	/// Refreshes one list after its entries changed: updates the name, replaces the definition's
	/// entries with the database copy, then rebuilds the store's entry index and caches before
	/// pushing the configuration.
	/// </summary>
	private void HandleListEntriesChanged(ClientStateDatabase database, long listId, Guid listRef, GeoIPMode kind)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			_logger.LogInformation(StringTable.GetPropertyName(-1584657246), listId, listRef);

			string name = database.GetIpListByRef(listRef).ListName;
			ListStore store = GetStore(kind);
			store.SetName(listRef, name);

			IReadOnlyList<ClientStateDatabase.IpListEntry> entries = database.GetIpListEntriesByRef(listRef);
			_logger.LogInformation(StringTable.GetPropertyName(-1584657260), listId, listRef, ObjectDumper.DumpToString(entries));

			if (store.GetDefinitionsById().TryGetValue(listId, out ListStore.ListDefinition definition))
			{
				// RebuildEntryIndex must run before RefreshDerived, since the range cache, change
				// feed and geo index all read the store's entry index.
				definition.SetEntries(entries.ToArray());
				store.RebuildEntryIndex();
				store.RefreshDerived();
			}
			else
			{
				// A list the store does not know yet triggers a full reload of its kind. That
				// reload pushes the configuration itself, so the method returns here instead of
				// pushing again.
				ReloadListsOfKind(database, listId, listRef, kind);
				return;
			}

			_logger.LogInformation(StringTable.GetPropertyName(-1584657320), listId, listRef);
			UpdateConfiguration();
			_logger.LogInformation(StringTable.GetPropertyName(-1584657382), listId, listRef);
		}
	}

	/// <summary>
	/// Rebuilds one store from the database: keeps only lists of the given kind and only entries
	/// that belong to them. The lock is reentrant, so the call from HandleListEntriesChanged, which
	/// already holds it, does not block.
	/// </summary>
	private void ReloadListsOfKind(ClientStateDatabase database, long listId, Guid listRef, GeoIPMode kind)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			IReadOnlyList<ClientStateDatabase.IpList> lists = database.GetIpLists(null);
			List<ClientStateDatabase.IpList> relevantLists = new List<ClientStateDatabase.IpList>();
			List<ClientStateDatabase.IpListEntry> relevantEntries = new List<ClientStateDatabase.IpListEntry>();
			IReadOnlyList<ClientStateDatabase.IpListEntry> entries = database.GetAllIpListEntries();

			_logger.LogInformation(StringTable.GetPropertyName(-1584656427), ObjectDumper.DumpToString(lists));
			_logger.LogInformation(StringTable.GetPropertyName(-1584656498), ObjectDumper.DumpToString(entries));

			HashSet<long> relevantListIds = new HashSet<long>();

			foreach (ClientStateDatabase.IpList list in lists)
			{
				if (list.GetListType() == kind)
				{
					relevantLists.Add(list);
					relevantListIds.Add(list.GetListId());
				}
			}

			// Filtering by the id set drops entries whose list is of another kind or is missing
			// from the list table.
			foreach (ClientStateDatabase.IpListEntry entry in entries)
			{
				if (relevantListIds.Contains(entry.GetListId()))
				{
					relevantEntries.Add(entry);
				}
			}

			GetStore(kind).Reload(relevantLists, relevantEntries);
			UpdateConfiguration();
		}
	}
	#endregion


	/// <summary>
	/// Loads every list and entry from the database, splits them by kind, reloads all three stores,
	/// and pushes one configuration update. Start calls it after the event subscriptions are in
	/// place.
	/// </summary>
	public void LoadAllLists(ClientStateDatabase database)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		lock (_sync)
		{
			IReadOnlyList<ClientStateDatabase.IpList> lists = database.GetIpLists(null);
			List<ClientStateDatabase.IpList> blocklists = new List<ClientStateDatabase.IpList>();
			List<ClientStateDatabase.IpList> safelists = new List<ClientStateDatabase.IpList>();
			List<ClientStateDatabase.IpList> geoIPOverrideLists = new List<ClientStateDatabase.IpList>();
			List<ClientStateDatabase.IpListEntry> blocklistEntries = new List<ClientStateDatabase.IpListEntry>();
			List<ClientStateDatabase.IpListEntry> safelistEntries = new List<ClientStateDatabase.IpListEntry>();
			List<ClientStateDatabase.IpListEntry> geoIPOverrideListEntries = new List<ClientStateDatabase.IpListEntry>();
			IReadOnlyList<ClientStateDatabase.IpListEntry> entries = database.GetAllIpListEntries();

			_logger.LogInformation(StringTable.GetPropertyName(-1584656427), ObjectDumper.DumpToString(lists));
			_logger.LogInformation(StringTable.GetPropertyName(-1584656498), ObjectDumper.DumpToString(entries));

			HashSet<long> safelistIds = new HashSet<long>();
			HashSet<long> blocklistIds = new HashSet<long>();
			HashSet<long> geoIPOverrideListIds = new HashSet<long>();

			// A list whose type is none of the three kinds is ignored, and so are its entries.
			foreach (ClientStateDatabase.IpList list in lists)
			{
				if (list.GetListType() == GeoIPMode.Blocklist)
				{
					blocklists.Add(list);
					blocklistIds.Add(list.GetListId());
				}
				else if (list.GetListType() == GeoIPMode.Safelist)
				{
					safelists.Add(list);
					safelistIds.Add(list.GetListId());
				}
				else if (list.GetListType() == GeoIPMode.GeoIPOverrideList)
				{
					geoIPOverrideLists.Add(list);
					geoIPOverrideListIds.Add(list.GetListId());
				}
			}

			// An entry goes to the first kind whose id set holds its list id; entries of unknown
			// lists are dropped.
			foreach (ClientStateDatabase.IpListEntry entry in entries)
			{
				if (blocklistIds.Contains(entry.GetListId()))
				{
					blocklistEntries.Add(entry);
				}
				else if (safelistIds.Contains(entry.GetListId()))
				{
					safelistEntries.Add(entry);
				}
				else if (geoIPOverrideListIds.Contains(entry.GetListId()))
				{
					geoIPOverrideListEntries.Add(entry);
				}
			}

			_safelist.Reload(safelists, safelistEntries);
			_blocklist.Reload(blocklists, blocklistEntries);
			_geoIPOverrideList.Reload(geoIPOverrideLists, geoIPOverrideListEntries);
			UpdateConfiguration();
		}
	}

	/// <summary>
	/// The three converters build configuration records from a definition. The managed list id is
	/// set only when the tag matches the managed marker and its value parses as a Guid.
	/// </summary>
	private Safelist ToSafelist(ListStore.ListDefinition definition)
	{
		return new Safelist(definition.GetListId(), definition.GetName(), definition.HasTag(), definition.Tag, ParseManagedListId(definition.Tag, definition.TagValue));
	}

	private Blocklist ToBlocklist(ListStore.ListDefinition definition)
	{
		return new Blocklist(definition.GetListId(), definition.GetName(), definition.HasTag(), definition.Tag, ParseManagedListId(definition.Tag, definition.TagValue));
	}

	private GeoIPOverrideList ToGeoIPOverrideList(ListStore.ListDefinition definition)
	{
		return new GeoIPOverrideList(definition.GetListId(), definition.GetName(), definition.HasTag(), definition.Tag, ParseManagedListId(definition.Tag, definition.TagValue));
	}

	/// <summary>
	/// Pushes all lists and their entries to the configuration.
	/// </summary>
	private void UpdateConfiguration()
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		Guid updateId = Guid.NewGuid();
		_logger.LogInformation(StringTable.GetPropertyName(-1584656513), updateId);

		HoldChangesToken holdChangesToken = _canHoldChanges.HoldChanges();

		// Lists are keyed by their Guid ref, not by the numeric database id the stores use.
		_config.Safelists.Update(_safelist.GetDefinitionsById().ToImmutableDictionary(pair => pair.Value.GetListId(), pair => ToSafelist(pair.Value)));
		_config.Blocklists.Update(_blocklist.GetDefinitionsById().ToImmutableDictionary(pair => pair.Value.GetListId(), pair => ToBlocklist(pair.Value)));
		_config.GeoIPOverrideLists.Update(_geoIPOverrideList.GetDefinitionsById().ToImmutableDictionary(pair => pair.Value.GetListId(), pair => ToGeoIPOverrideList(pair.Value)));

		_config.SafelistEntries.Clear();
		foreach (KeyValuePair<long, ListStore.ListDefinition> pair in _safelist.GetDefinitionsById())
		{
			ListStore.ListDefinition definition = pair.Value;
			// ToDictionary throws if two entries of one list share an entry ref, so entry refs
			// must be unique within a list.
			Dictionary<Guid, SafelistEntry> entries = definition.GetEntries().ToDictionary(
				entry => entry.Value.GetEntryRef(),
				entry => new SafelistEntry(entry.Value.GetEntryRef(), definition.GetListId(), entry.Value.GetRange().ToString(), entry.Value.GetDescription()));
			_logger.LogInformation(StringTable.GetPropertyName(-1584656573), definition.GetName(), ObjectDumper.DumpToString(entries.Values));
			_config.SafelistEntries.AddOrSetItems(entries);
		}

		_config.BlocklistEntries.Clear();
		foreach (KeyValuePair<long, ListStore.ListDefinition> pair in _blocklist.GetDefinitionsById())
		{
			ListStore.ListDefinition definition = pair.Value;
			_config.BlocklistEntries.AddOrSetItems(definition.GetEntries().ToDictionary(
				entry => entry.Value.GetEntryRef(),
				entry => new BlocklistEntry(entry.Value.GetEntryRef(), definition.GetListId(), entry.Value.GetRange().ToString(), entry.Value.GetDescription())));
		}

		_config.GeoIPOverrideListEntries.Clear();
		foreach (KeyValuePair<long, ListStore.ListDefinition> pair in _geoIPOverrideList.GetDefinitionsById())
		{
			ListStore.ListDefinition definition = pair.Value;
			_config.GeoIPOverrideListEntries.AddOrSetItems(definition.GetEntries().ToDictionary(
				entry => entry.Value.GetEntryRef(),
				entry => new GeoIPOverrideListEntry(entry.Value.GetEntryRef(), definition.GetListId(), entry.Value.GetRange().ToString(), entry.Value.GetCountryCode(), entry.Value.GetDescription())));
		}

		holdChangesToken.Done();
		_logger.LogInformation(StringTable.GetPropertyName(-1584656635), updateId);
	}


	/// <summary>
	/// Wires the manager to its event sources. The geo adapter is created first, so the session
	/// gets a resolver before any list is loaded. Subscriptions come next, then the token, then the
	/// initial load. Cancelling the token disposes both subscriptions, and every handler also
	/// checks it before doing work.
	/// </summary>
	public void Start(CancellationToken cancellationToken)
	{
		// The override store always creates its geo index in its constructor, so the
		// null-forgiving operator holds here.
		_geoLookupAdapter = new GeoLookupAdapter(_geoIPOverrideList.GeoIpIndex!);
		_sessionHolder.SetSession(_geoLookupAdapter);

		IDisposable listChangedSubscription = _blipHinge.ListChanged.Subscribe(change =>
		{
			_logger.LogInformation(StringTable.GetPropertyName(-1584658248), ObjectDumper.DumpToString(change));

			// Item4 marks a rename; Item1 is the numeric list id, Item2 the list ref and Item3 the
			// kind. Any change without the flag is treated as an entry change.
			if (change.Item4)
			{
				HandleListRenamed(_database, change.Item1, change.Item2, change.Item3);
				return;
			}

			HandleListEntriesChanged(_database, change.Item1, change.Item2, change.Item3);
		});

		IDisposable managedListRemovedSubscription = _blipHinge.ManagedListRemoved.Subscribe(removal =>
		{
			_logger.LogInformation(StringTable.GetPropertyName(-1584658277), ObjectDumper.DumpToString(removal));
			// The removal tuple is ordered differently: Item1 is the handler, Item2 the key, Item3
			// the list ref and Item4 the kind.
			HandleManagedListRemoved(_database, removal.Item3, removal.Item4, removal.Item1, removal.Item2);
		});

		_cancellationToken = cancellationToken;
		cancellationToken.Register(() =>
		{
			listChangedSubscription.Dispose();
			managedListRemovedSubscription.Dispose();
		});

		LoadAllLists(_database);
	}


	/// <summary>
	/// Maps a kind to its store; any other value throws ArgumentOutOfRangeException instead of
	/// returning null.
	/// </summary>
	private ListStore GetStore(GeoIPMode kind)
	{
		switch (kind)
		{
			case GeoIPMode.Safelist:
				return _safelist;
			case GeoIPMode.Blocklist:
				return _blocklist;
			case GeoIPMode.GeoIPOverrideList:
				return _geoIPOverrideList;
			default:
				throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584656668));
		}
	}

	/// <summary>
	/// Searches the stores in the order safelist, blocklist, override list and returns the first
	/// definition with this ref, or null if none has it.
	/// </summary>
	private ListStore.ListDefinition? FindDefinition(Guid listRef)
	{
		ListStore.ListDefinition? safelist = _safelist.FindDefinition(listRef);
		if (safelist != null)
		{
			return safelist;
		}

		ListStore.ListDefinition? blocklist = _blocklist.FindDefinition(listRef);
		if (blocklist != null)
		{
			return blocklist;
		}

		ListStore.ListDefinition? geoIPOverrideList = _geoIPOverrideList.FindDefinition(listRef);
		if (geoIPOverrideList != null)
		{
			return geoIPOverrideList;
		}

		return null;
	}

	/// <summary>
	/// Adds an empty, untagged list. A ref already in the store for this kind is a no-op, and when
	/// the database returns no id, nothing changes in memory.
	/// </summary>
	public void AddList(Guid listRef, GeoIPMode kind, string name)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore store = GetStore(kind);

		if (store.FindDefinition(listRef) != null)
		{
			return;
		}

		long? numericId = _database.AddIpList(listRef, kind, name, null);
		if (numericId.HasValue)
		{
			store.AddDefinition(listRef, numericId.Value, name);
			UpdateConfiguration();
		}
	}

	/// <summary>
	/// Adds one entry to a known list and pushes only that entry to the configuration instead of
	/// doing a full UpdateConfiguration. An unknown list ref or a failed database insert returns
	/// without changes. A null description is stored as an empty string.
	/// </summary>
	public void AddEntry(Guid listRef, Guid entryRef, IPRange range, string? description, string? countryCode)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore.ListDefinition? definition = FindDefinition(listRef);
		if (definition == null)
		{
			return;
		}

		ClientStateDatabase.IpListEntry? entry = _database.AddIpListEntry(entryRef, definition.GetNumericId(), range, description ?? string.Empty, countryCode);
		if (entry == null)
		{
			return;
		}

		// The definition's own store receives the entry, so the entry lands in the right kind's
		// caches whatever the caller assumed about the kind.
		definition.GetStore().AddEntry(entry, definition);

		if (definition.GetKind() == GeoIPMode.Blocklist)
		{
			_config.BlocklistEntries.AddOrSetItems(new Dictionary<Guid, BlocklistEntry>
			{
				{ entryRef, new BlocklistEntry(entry.GetEntryRef(), definition.GetListId(), entry.GetRange().ToString(), entry.GetDescription()) }
			});
			return;
		}

		if (definition.GetKind() == GeoIPMode.Safelist)
		{
			_config.SafelistEntries.AddOrSetItems(new Dictionary<Guid, SafelistEntry>
			{
				{ entryRef, new SafelistEntry(entry.GetEntryRef(), definition.GetListId(), entry.GetRange().ToString(), entry.GetDescription()) }
			});
			return;
		}

		if (definition.GetKind() == GeoIPMode.GeoIPOverrideList)
		{
			_config.GeoIPOverrideListEntries.AddOrSetItems(new Dictionary<Guid, GeoIPOverrideListEntry>
			{
				{ entryRef, new GeoIPOverrideListEntry(entry.GetEntryRef(), definition.GetListId(), entry.GetRange().ToString(), entry.GetCountryCode(), entry.GetDescription()) }
			});
			return;
		}

		// Any kind other than the three handled above throws here, after the database and store
		// have already been changed.
		throw new InvalidOperationException(StringTable.GetPropertyName(-1584656647));
	}

	/// <summary>
	/// Removes one entry. When the database reports no removal, or reports a null range, the method
	/// returns before touching the store or the configuration. Otherwise the store drops the entry
	/// with notifications on, and the configuration drops its ref.
	/// </summary>
	public void RemoveEntry(Guid listRef, Guid entryRef)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore.ListDefinition? definition = FindDefinition(listRef);
		if (definition == null)
		{
			return;
		}

		(long, IPRange)? removed = _database.RemoveIpListEntry(entryRef, definition.GetNumericId());
		if (!removed.HasValue)
		{
			return;
		}

		(long entryId, IPRange range) = removed.Value;
		if (range == null)
		{
			return;
		}

		definition.GetStore().RemoveEntry(entryId, entryRef, range, definition, false);

		if (definition.GetKind() == GeoIPMode.Blocklist)
		{
			_config.BlocklistEntries.Remove(ImmutableHashSet.Create(entryRef));
			return;
		}

		if (definition.GetKind() == GeoIPMode.Safelist)
		{
			_config.SafelistEntries.Remove(ImmutableHashSet.Create(entryRef));
			return;
		}

		if (definition.GetKind() == GeoIPMode.GeoIPOverrideList)
		{
			_config.GeoIPOverrideListEntries.Remove(ImmutableHashSet.Create(entryRef));
			return;
		}

		throw new InvalidOperationException(StringTable.GetPropertyName(-1584656728));
	}

	/// <summary>
	/// Batch form of RemoveEntry. Refs the database does not remove are skipped. The store removes
	/// each entry with notifications suppressed, then NotifyChanged fires once, so subscribers see
	/// one change for the whole batch.
	/// </summary>
	public void RemoveEntries(Guid listRef, IReadOnlyList<Guid> entryRefs)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore.ListDefinition? definition = FindDefinition(listRef);
		if (definition == null)
		{
			return;
		}

		ImmutableHashSet<(Guid EntryRef, long EntryId, IPRange Range)> removedEntries = ImmutableHashSet<(Guid, long, IPRange)>.Empty;

		foreach (Guid entryRef in entryRefs)
		{
			(long, IPRange)? removed = _database.RemoveIpListEntry(entryRef, definition.GetNumericId());
			if (removed.HasValue)
			{
				removedEntries = removedEntries.Add((entryRef, removed.Value.Item1, removed.Value.Item2));
			}
		}

		// Nothing removed means no store changes, no notification and no configuration update.
		if (removedEntries.IsEmpty)
		{
			return;
		}

		foreach ((Guid entryRef, long entryId, IPRange range) in removedEntries)
		{
			definition.GetStore().RemoveEntry(entryId, entryRef, range, definition, true);
		}
		definition.GetStore().NotifyChanged();

		ImmutableHashSet<Guid> removedEntryRefs = removedEntries.Select(t => t.EntryRef).ToImmutableHashSet();

		if (definition.GetKind() == GeoIPMode.Blocklist)
		{
			_config.BlocklistEntries.Remove(removedEntryRefs);
			return;
		}

		if (definition.GetKind() == GeoIPMode.Safelist)
		{
			_config.SafelistEntries.Remove(removedEntryRefs);
			return;
		}

		if (definition.GetKind() == GeoIPMode.GeoIPOverrideList)
		{
			_config.GeoIPOverrideListEntries.Remove(removedEntryRefs);
			return;
		}

		throw new InvalidOperationException(StringTable.GetPropertyName(-1584656728));
	}

	/// <summary>
	/// Returns a Guid only when the tag equals the managed-list marker and the tag value parses;
	/// any other tag, a null tag, or an unparsable value gives null.
	/// </summary>
	private static Guid? ParseManagedListId(string? tag, string? tagValue)
	{
		if (tag == StringTable.GetPropertyName(-1584584726) && Guid.TryParse(tagValue, out Guid managedListId))
		{
			return managedListId;
		}

		return null;
	}

	/// <summary>
	/// Deletes a list unless it is unknown or protected. The database row goes first, and the store
	/// and configuration change only when that delete succeeds.
	/// </summary>
	public void DeleteList(Guid listRef)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore.ListDefinition? definition = FindDefinition(listRef);
		if (definition == null)
		{
			return;
		}

		if (_blipHinge.IsProtectedList(listRef))
		{
			return;
		}

		if (_database.RemoveIpList(definition.GetNumericId()))
		{
			definition.GetStore().RemoveDefinition(definition);
			UpdateConfiguration();
		}
	}

	/// <summary>
	/// Writes entries for the given refs with one description through AddIpListEntries. This is
	/// refused for unknown and protected lists. When the database returns any rows, they are merged
	/// into the definition and a full configuration push follows.
	/// </summary>
	public void ClearEntries(Guid listRef, IReadOnlyList<Guid> entryRefs, string description)
	{
		if (_cancellationToken.IsCancellationRequested)
			return;

		ListStore.ListDefinition? definition = FindDefinition(listRef);
		if (definition == null)
		{
			return;
		}

		if (_blipHinge.IsProtectedList(listRef))
		{
			return;
		}

		ClientStateDatabase.IpListEntry[] entries = _database.AddIpListEntries(definition.GetNumericId(), listRef, entryRefs, description);
		if (entries.Length != 0)
		{
			definition.GetStore().AddEntriesToDefinition(definition.GetNumericId(), entries);
			UpdateConfiguration();
		}
	}


	/// <summary>
	/// Resolves names (country codes) from the Geo-IP override list.
	/// </summary>
	private sealed class GeoLookupAdapter : INameResolver
	{
		private readonly ListStore.GeoIpIndex2 _index;

		public GeoLookupAdapter(ListStore.GeoIpIndex2 index)
		{
			_index = index;
		}

		public string? ResolveName(IPAddress address, ArvWrapper arvWrapper)
		{
			(string, BigInteger)? match = _index.Lookup(address);
			if (match.HasValue)
			{
				return match.Value.Item1;
			}

			return null;
		}

		public string GetSourceName()
		{
			return StringTable.GetPropertyName(-1584658315);
		}

		public string GetSourceKind()
		{
			return StringTable.GetPropertyName(-1584574620);
		}

		/// <summary>
		/// Changes come straight from the index, which emits after every rebuild.
		/// </summary>
		public IObservable<bool> GetChanges()
		{
			return _index.GetChanges();
		}
	}


	/// <summary>
	/// This class keeps track of the lists of one kind and their entries.<br/>
	/// Safelists, blocklists and Geo-IP override lists each get their own store, with the derived cache that fits the kind.
	/// </summary>
	private sealed partial class ListStore
	{
		private readonly object _sync;
		private readonly GeoIPMode _kind;
		private readonly ILogger _logger;
		private GeoIpIndex2? _geoIpIndex;
		private IpRangeCache? _rangeCache;
		private ListChangeFeed? _changeFeed;
		private readonly RandomTagGenerator _idGenerator = new RandomTagGenerator();
		private ImmutableDictionary<long, ListDefinition> _definitionsById = ImmutableDictionary<long, ListDefinition>.Empty;
		private ImmutableDictionary<Guid, ListDefinition> _definitionsByRef = ImmutableDictionary<Guid, ListDefinition>.Empty;
		private ImmutableDictionary<(string, string), ListDefinition> _definitionsByTag = ImmutableDictionary<(string, string), ListDefinition>.Empty;
		private ImmutableDictionary<long, ClientStateDatabase.IpListEntry> _entries = ImmutableDictionary<long, ClientStateDatabase.IpListEntry>.Empty;

		public ListStore(GeoIPMode kind, INameResolver nameResolver, ArvWrapper arvWrapper, object sync, ILogger logger)
		{
			_sync = sync;
			_kind = kind;
			_logger = logger;

			// The three checks are exclusive, so a store gets one derived cache or none, and the
			// getters below return null for the others.
			if (kind == GeoIPMode.Safelist)
			{
				_rangeCache = new IpRangeCache(this, _logger);
			}

			if (kind == GeoIPMode.Blocklist)
			{
				_changeFeed = new ListChangeFeed(this, nameResolver, arvWrapper);
			}

			if (kind == GeoIPMode.GeoIPOverrideList)
			{
				_geoIpIndex = new GeoIpIndex2(this);
			}
		}

		public object GetSyncLock() => _sync;

		public GeoIpIndex2? GeoIpIndex => _geoIpIndex;

		public RuleSet2? RangeCache => _rangeCache;

		public ClientRule? ChangeFeed => _changeFeed;

		private ListDefinition? FindDefinitionById(long numericId)
		{
			return ImmutableDictionary.GetValueOrDefault(_definitionsById, numericId);
		}

		/// <summary>
		/// Draws ids from the generator until one is not already an entry id in this store.
		/// IpRangeCache.GetStoreId hands these out.
		/// </summary>
		private long NextFreeId()
		{
			long id;
			do
			{
				id = _idGenerator.NextAlignedId();
			}
			while (_entries.ContainsKey(id));

			return id;
		}

		/// <summary>
		/// Adds a single entry and updates the caches incrementally. It ignores an entry whose list
		/// id differs from the definition's numeric id. ImmutableDictionary.Add throws if the entry
		/// id is already indexed with a different entry. The geo index has no incremental path and
		/// rebuilds fully.
		/// </summary>
		public void AddEntry(ClientStateDatabase.IpListEntry entry, ListDefinition definition)
		{
			if (definition.GetNumericId() != entry.GetListId())
			{
				return;
			}

			definition.AddEntry(entry);
			_entries = _entries.Add(entry.GetEntryId(), entry);
			_changeFeed?.OnEntryAdded(entry, definition);
			_rangeCache?.AddRange(entry);
			_rangeCache?.NotifyChanged();
			_geoIpIndex?.Refresh();
		}

		/// <summary>
		/// Batch form: entries of other lists are skipped, and the range cache change signal and
		/// geo rebuild run once after the loop instead of per entry.
		/// </summary>
		public void AddEntry(IReadOnlyList<ClientStateDatabase.IpListEntry> entries, ListDefinition definition)
		{
			foreach (ClientStateDatabase.IpListEntry entry in entries)
			{
				if (entry.GetListId() == definition.GetNumericId())
				{
					definition.AddEntry(entry);
					_entries = _entries.Add(entry.GetEntryId(), entry);
					_changeFeed?.OnEntryAdded(entry, definition);
					_rangeCache?.AddRange(entry);
				}
			}

			_rangeCache?.NotifyChanged();
			_geoIpIndex?.Refresh();
		}

		/// <summary>
		/// skipNotification lets batch callers defer the range cache signal and geo rebuild to one
		/// NotifyChanged call. The change feed still emits one removal per entry either way.
		/// </summary>
		public void RemoveEntry(long entryId, Guid entryRef, IPRange range, ListDefinition definition, bool skipNotification)
		{
			definition.RemoveEntry(entryId, entryRef);
			_entries = _entries.Remove(entryId);
			_changeFeed?.OnEntryRemoved(entryId, entryRef, range, definition);
			_rangeCache?.RemoveRange(entryId, entryRef, range);

			if (skipNotification)
			{
				return;
			}

			_rangeCache?.NotifyChanged();
			_geoIpIndex?.Refresh();
		}

		public void NotifyChanged()
		{
			_rangeCache?.NotifyChanged();
			_geoIpIndex?.Refresh();
		}

		public ListDefinition? FindDefinition(Guid listRef)
		{
			if (_definitionsByRef.TryGetValue(listRef, out ListDefinition definition))
			{
				return definition;
			}

			return null;
		}

		public ListDefinition? FindDefinitionByTag(string handler, string key)
		{
			if (_definitionsByTag.TryGetValue((handler, key), out ListDefinition definition))
			{
				return definition;
			}

			return null;
		}

		public ImmutableDictionary<long, ListDefinition> GetDefinitionsById() => _definitionsById;

		/// <summary>
		/// Replaces every index with the given lists and entries. Each list gets the entries
		/// grouped under its numeric id, or an empty array. Entries of lists not passed in are
		/// dropped. Repeated ids overwrite, since the builders use the indexer. Only lists with
		/// both a managed handler and key are indexed by tag. RefreshDerived runs after all fields
		/// are swapped, so the caches see the new entries.
		/// </summary>
		public void Reload(IReadOnlyList<ClientStateDatabase.IpList> lists, IReadOnlyList<ClientStateDatabase.IpListEntry> entries)
		{
			ImmutableDictionary<long, ListDefinition>.Builder definitionsById = _definitionsById.Clear().ToBuilder();
			ImmutableDictionary<Guid, ListDefinition>.Builder definitionsByRef = _definitionsByRef.Clear().ToBuilder();
			ImmutableDictionary<(string, string), ListDefinition>.Builder definitionsByTag = _definitionsByTag.Clear().ToBuilder();
			ImmutableDictionary<long, ClientStateDatabase.IpListEntry>.Builder entriesById = _entries.Clear().ToBuilder();

			_logger.LogInformation(StringTable.GetPropertyName(-1584657865), _kind);
			_logger.LogInformation(StringTable.GetPropertyName(-1584656916), ObjectDumper.DumpToString(lists));
			_logger.LogInformation(StringTable.GetPropertyName(-1584656953), ObjectDumper.DumpToString(entries));

			Dictionary<long, ClientStateDatabase.IpListEntry[]> entriesByListId = entries
				.GroupBy(entry => entry.GetListId())
				.ToDictionary(group => group.Key, group => group.ToArray());

			foreach (ClientStateDatabase.IpList list in lists)
			{
				ListDefinition definition = new ListDefinition(list.GetListRef(), list.GetListId(), list.ListName, list.GetListType(), list.GetManagedHandler(), list.GetManagedKey(), this);
				ClientStateDatabase.IpListEntry[] listEntries = entriesByListId.GetValueOrDefault(list.GetListId()) ?? Array.Empty<ClientStateDatabase.IpListEntry>();
				definition.SetEntries(listEntries);

				foreach (ClientStateDatabase.IpListEntry entry in listEntries)
				{
					entriesById[entry.GetEntryId()] = entry;
				}

				definitionsById[list.GetListId()] = definition;
				definitionsByRef[list.GetListRef()] = definition;

				string? handler = list.GetManagedHandler();
				if (handler != null)
				{
					string? key = list.GetManagedKey();
					if (key != null)
					{
						definitionsByTag[(handler, key)] = definition;
					}
				}
			}

			_definitionsById = definitionsById.ToImmutable();
			_definitionsByRef = definitionsByRef.ToImmutable();
			_definitionsByTag = definitionsByTag.ToImmutable();
			_entries = entriesById.ToImmutable();
			RefreshDerived();
		}

		public void RefreshDerived()
		{
			_rangeCache?.Rebuild();
			_changeFeed?.Refresh();
			_geoIpIndex?.Refresh();
		}

		public ImmutableDictionary<long, ClientStateDatabase.IpListEntry> GetEntries() => _entries;

		/// <summary>
		/// New definitions carry no tag, so they are never reachable through FindDefinitionByTag.
		/// Add throws if the ref or numeric id is already present.
		/// </summary>
		public ListDefinition AddDefinition(Guid listRef, long numericId, string name)
		{
			ListDefinition definition = new ListDefinition(listRef, numericId, name, _kind, null, null, this);
			_definitionsByRef = _definitionsByRef.Add(listRef, definition);
			_definitionsById = _definitionsById.Add(numericId, definition);
			RefreshDerived();
			return definition;
		}

		/// <summary>
		/// Drops the definition from all three lookups and removes every indexed entry whose list
		/// id matches its numeric id, then rebuilds the caches.
		/// </summary>
		public void RemoveDefinition(ListDefinition definition)
		{
			_definitionsByRef = _definitionsByRef.Remove(definition.GetListId());
			_definitionsById = _definitionsById.Remove(definition.GetNumericId());

			if (definition.HasTag())
			{
				string? tag = definition.Tag;
				if (tag != null)
				{
					string? tagValue = definition.TagValue;
					if (tagValue != null)
					{
						_definitionsByTag = _definitionsByTag.Remove((tag, tagValue));
					}
				}
			}

			ImmutableDictionary<long, ClientStateDatabase.IpListEntry>.Builder entries = _entries.ToBuilder();
			long[] entryIds = entries.Values
				.Where(entry => entry.GetListId() == definition.GetNumericId())
				.Select(entry => entry.GetEntryId())
				.ToArray();
			entries.RemoveRange(entryIds);
			_entries = entries.ToImmutable();
			RefreshDerived();
		}

		public void SetName(Guid listRef, string name)
		{
			if (_definitionsByRef.TryGetValue(listRef, out ListDefinition definition))
			{
				definition.Rename(name);
			}
		}

		/// <summary>
		/// Unknown numeric ids are ignored. SetItems overwrites existing entry ids rather than
		/// throwing, unlike Add.
		/// </summary>
		public void AddEntriesToDefinition(long numericId, ClientStateDatabase.IpListEntry[] entries)
		{
			if (_definitionsById.TryGetValue(numericId, out ListDefinition definition))
			{
				definition.AddEntries(entries);
				_entries = _entries.SetItems(entries.Select(entry => new KeyValuePair<long, ClientStateDatabase.IpListEntry>(entry.GetEntryId(), entry)));
				RefreshDerived();
			}
		}

		/// <summary>
		/// Rebuilds the entry index from the definitions' own entry dictionaries.
		/// ToImmutableDictionary throws if two definitions hold the same entry id.
		/// </summary>
		public void RebuildEntryIndex()
		{
			_entries = _definitionsById.Values
				.SelectMany(definition => definition.GetEntries())
				.ToImmutableDictionary(pair => pair.Key, pair => pair.Value);
		}


		/// <summary>
		/// One list: its Guid ref (returned by GetListId), its numeric database id, name, kind,
		/// optional managed tag, and a mutable entry dictionary keyed by entry id. Mutating methods
		/// lock on the owning store's shared lock.
		/// </summary>
		public sealed class ListDefinition
		{
			private readonly Guid _listRef;
			private readonly long _numericId;
			private string _name;
			private readonly GeoIPMode _kind;
			private readonly ListStore _store;
			private readonly string? _tag;
			private readonly string? _tagValue;
			private Dictionary<long, ClientStateDatabase.IpListEntry> _entries;

			public ListDefinition(Guid listRef, long numericId, string name, GeoIPMode kind, string? tag, string? tagValue, ListStore store)
			{
				_listRef = listRef;
				_numericId = numericId;
				// SetName is private and takes no lock; Rename is the locked path used after
				// construction.
				SetName(name);
				_kind = kind;
				_tag = tag;
				_tagValue = tagValue;
				_store = store;
				ReplaceEntries(new Dictionary<long, ClientStateDatabase.IpListEntry>());
			}

			public Guid GetListId() => _listRef;

			public long GetNumericId() => _numericId;

			public string GetName() => _name;

			private void SetName(string name)
			{
				_name = name;
			}

			public GeoIPMode GetKind() => _kind;

			public ListStore GetStore() => _store;

			public string? Tag => _tag;

			public string? TagValue => _tagValue;

			public bool HasTag() => Tag != null;

			/// <summary>
			/// ToDictionary throws if the array holds the same entry id twice.
			/// </summary>
			public void SetEntries(ClientStateDatabase.IpListEntry[] entries)
			{
				lock (GetStore().GetSyncLock())
				{
					ReplaceEntries(entries.ToDictionary(entry => entry.GetEntryId()));
				}
			}

			public void AddEntry(ClientStateDatabase.IpListEntry entry)
			{
				lock (GetStore().GetSyncLock())
				{
					GetEntries()[entry.GetEntryId()] = entry;
				}
			}

			/// <summary>
			/// Returns the live dictionary rather than a copy, so callers iterating it see later
			/// edits.
			/// </summary>
			public Dictionary<long, ClientStateDatabase.IpListEntry> GetEntries() => _entries;

			public void ReplaceEntries(Dictionary<long, ClientStateDatabase.IpListEntry> entries)
			{
				_entries = entries;
			}

			public void RemoveEntry(long entryId, Guid entryRef)
			{
				lock (GetStore().GetSyncLock())
				{
					GetEntries().Remove(entryId);
				}
			}

			public void Rename(string name)
			{
				lock (GetStore().GetSyncLock())
				{
					SetName(name);
				}
			}

			public void AddEntries(ClientStateDatabase.IpListEntry[] entries)
			{
				lock (GetStore().GetSyncLock())
				{
					foreach (ClientStateDatabase.IpListEntry entry in entries)
					{
						GetEntries()[entry.GetEntryId()] = entry;
					}
				}
			}
		}


		/// <summary>
		/// Country code lookups for the Geo-IP override list, both for single addresses and for ranges.
		/// </summary>
		public sealed class GeoIpIndex2
		{
			private readonly ListStore _store;
			private readonly ISubject<bool> _changed = Subject.Synchronize(new Subject<bool>());
			private readonly object _lock = new object();
			private readonly Dictionary<IPAddress, string> _singleAddresses = new Dictionary<IPAddress, string>();
			private readonly IntervalTree.IntervalTree<BigInteger, (string, BigInteger)> _ranges = new IntervalTree.IntervalTree<BigInteger, (string, BigInteger)>();

			public GeoIpIndex2(ListStore store)
			{
				_store = store;
				Rebuild();
			}

			public IObservable<bool> GetChanges() => _changed;

			/// <summary>
			/// Always rebuilds from the store's full entry index; Refresh has no incremental path.
			/// The change signal fires after the lock is released.
			/// </summary>
			private void Rebuild()
			{
				lock (_lock)
				{
					IEnumerable<ClientStateDatabase.IpListEntry> entries = _store.GetEntries().Values;
					_singleAddresses.Clear();
					_ranges.Clear();

					foreach (ClientStateDatabase.IpListEntry entry in entries)
					{
						if (string.IsNullOrWhiteSpace(entry.GetCountryCode()))
						{
							continue;
						}

						if (entry.GetRange().IsSingle())
						{
							// A later single-address entry with the same address overwrites the
							// earlier code.
							_singleAddresses[entry.GetRange().StartAddress()] = entry.GetCountryCode();
						}
						else
						{
							BigInteger from = entry.GetRange().FirstValue();
							BigInteger to = entry.GetRange().LastValue();
							BigInteger size = entry.GetRange().AddressCount();
							_ranges.Add(from, to, (entry.GetCountryCode(), size));
						}
					}
				}

				_changed.OnNext(true);
			}

			/// <summary>
			/// An exact single-address hit wins, with size one. Otherwise the smallest covering
			/// range wins: with a /8 (16,777,216 addresses) and a /16 (65,536) both covering an
			/// address, sorting by size returns the /16's code.
			/// </summary>
			public (string, BigInteger)? Lookup(IPAddress address)
			{
				lock (_lock)
				{
					if (_singleAddresses.TryGetValue(address, out string countryCode))
					{
						return (countryCode, BigInteger.One);
					}

					BigInteger value = IPAddressExtensions.GetBigIntegerValue(address);

					foreach ((string rangeCountryCode, BigInteger size) in _ranges.Query(value).OrderBy(match => match.Item2))
					{
						return (rangeCountryCode, size);
					}

					return null;
				}
			}

			public void Refresh()
			{
				Rebuild();
			}
		}


		/// <summary>
		/// Publishes the blocklist entries as pending changes for consumers.
		/// </summary>
		internal sealed partial class ListChangeFeed : ClientRule
		{
			private CancellationToken _cancellationToken;
			private readonly ListStore _store;
			private readonly ILogger? _logger;
			private readonly INameResolver _nameResolver;
			private readonly ArvWrapper _arvWrapper;
			private readonly IReadOnlyList<string> _reservedNames = Array.Empty<string>();
			private readonly Subject<IReadOnlyList<PendingChange>> _changes = new Subject<IReadOnlyList<PendingChange>>();
			private readonly ObservableValue<ImmutableDictionary<Guid, ChangeDetails>> _state = new ObservableValue<ImmutableDictionary<Guid, ChangeDetails>>(ImmutableDictionary<Guid, ChangeDetails>.Empty, null);
			private readonly Subject<Unit> _refreshed = new Subject<Unit>();

			public ListChangeFeed(ListStore store, INameResolver nameResolver, ArvWrapper arvWrapper)
			{
				_store = store;
				_nameResolver = nameResolver;
				_arvWrapper = arvWrapper;
			}

			/// <summary>
			/// Drops any name containing the marker that HashDescription puts in front of its
			/// hashes.
			/// </summary>
			public IReadOnlyList<string> FilterNames(IReadOnlyList<string> names)
			{
				ImmutableList<string> result = ImmutableList<string>.Empty;

				foreach (string name in names)
				{
					if (!name.Contains(StringTable.GetPropertyName(-1584658348)))
					{
						result = result.Add(name);
					}
				}

				return result;
			}

			public IReadOnlyList<string> GetReservedNames() => _reservedNames;

			public void Start(CancellationToken cancellationToken)
			{
				_cancellationToken = cancellationToken;
				PublishAll();
			}

			public string GetFeedName()
			{
				return StringTable.GetPropertyName(-1584658386);
			}

			/// <summary>
			/// Each subscriber first receives the whole current state as upserts, then live changes
			/// from the shared subject.
			/// </summary>
			public IObservable<IReadOnlyList<PendingChange>> GetChanges()
			{
				return Observable.Create<IReadOnlyList<PendingChange>>(observer =>
				{
					PendingChange[] current = _state.Value().Values.Select(details => PendingChange.ForUpsert(details)).ToArray();
					observer.OnNext(current);
					return _changes.Subscribe(observer);
				});
			}

			public StateObservable<ImmutableDictionary<Guid, ChangeDetails>> GetState()
			{
				return _state.AsObservable();
			}

			/// <summary>
			/// An empty or null description gives an empty string. Otherwise the result is the
			/// marker followed by the lowercase hex of a 32-bit Murmur hash of the description's
			/// bytes, with BitConverter's separators removed.
			/// </summary>
			private string HashDescription(ClientStateDatabase.IpListEntry entry)
			{
				string description = entry.GetDescription() ?? string.Empty;
				if (description == string.Empty)
				{
					return string.Empty;
				}

				string hash = BitConverter.ToString(Murmur.MurmurHash.Create32(0u, true).ComputeHash(TextEncodings.GetDefault().GetBytes(description)))
					.Replace(StringTable.GetPropertyName(-1584573042), string.Empty)
					.ToLowerInvariant();

				return StringTable.GetPropertyName(-1584658348) + hash;
			}

			/// <summary>
			/// Diffs the previous state against one rebuilt from the store's entry index. A ref
			/// that disappeared gives a removal. A renamed list gives a removal under the old name
			/// plus an upsert. A changed range or description gives an upsert. A new ref gives an
			/// upsert. For example, renaming a list with two entries publishes two removals and two
			/// upserts.
			/// </summary>
			private void PublishAll()
			{
				if (_cancellationToken.IsCancellationRequested)
					return;

				ImmutableDictionary<Guid, ChangeDetails> previousState = _state.Value();
				ImmutableDictionary<Guid, ChangeDetails> currentState = _store.GetEntries().ToImmutableDictionary(
					pair => pair.Value.GetEntryRef(),
					pair => CreateDetails(pair.Value, _store.FindDefinitionById(pair.Value.GetListId())));
				// The state is updated before changes are emitted, so a GetChanges subscriber in
				// between gets the new snapshot.
				_state.Update(currentState);

				List<PendingChange> changes = new List<PendingChange>();

				Guid[] removedIds = previousState.Keys.Except(currentState.Keys).ToArray();
				foreach (Guid removedId in removedIds)
				{
					changes.Add(PendingChange.ForRemoval(removedId, previousState[removedId].GetRange(), StringTable.GetPropertyName(-1584647198), previousState[removedId].GetName()));
				}

				// Removed refs are not in the current keys anyway; the Except only repeats that.
				foreach (Guid id in currentState.Keys.Except(removedIds).ToArray())
				{
					ChangeDetails current = currentState[id];

					if (previousState.TryGetValue(id, out ChangeDetails previous))
					{
						bool nameChanged = false;

						if (previous.GetName() != current.GetName())
						{
							changes.Add(PendingChange.ForRemoval(previous.GetId(), previous.GetRange(), StringTable.GetPropertyName(-1584647198), previous.GetName()));
							nameChanged = true;
						}

						if (nameChanged || previous.GetRange() != current.GetRange() || previous.GetDescription() != current.GetDescription())
						{
							changes.Add(PendingChange.ForUpsert(current));
						}
					}
					else
					{
						changes.Add(PendingChange.ForUpsert(current));
					}
				}

				_changes.OnNext(changes);
			}

			public void Refresh()
			{
				if (_cancellationToken.IsCancellationRequested)
					return;

				_refreshed.OnNext(Unit.Default);
				PublishAll();
			}

			public string FeedKind => StringTable.GetPropertyName(-1584647198);

			/// <summary>
			/// Overwrites the entry's details by ref and emits a one-item upsert without diffing.
			/// </summary>
			public void OnEntryAdded(ClientStateDatabase.IpListEntry entry, ListDefinition definition)
			{
				if (_cancellationToken.IsCancellationRequested)
					return;

				ImmutableDictionary<Guid, ChangeDetails> state = _state.Value();
				ChangeDetails details = CreateDetails(entry, definition);
				state = state.SetItem(details.GetId(), details);
				_state.Update(state);

				_changes.OnNext(new RangeList<PendingChange>(PendingChange.ForUpsert(details)));
			}

			/// <summary>
			/// Emits a removal only when the ref is in the state; unknown refs change nothing.
			/// </summary>
			public void OnEntryRemoved(long entryId, Guid entryRef, IPRange range, ListDefinition definition)
			{
				if (_cancellationToken.IsCancellationRequested)
					return;

				_logger?.LogInformation(StringTable.GetPropertyName(-1584657418), entryRef, ObjectDumper.DumpToString(_state.Value()));

				ImmutableDictionary<Guid, ChangeDetails> state = _state.Value();

				if (state.TryGetValue(entryRef, out ChangeDetails removed))
				{
					state = state.Remove(entryRef);
					_state.Update(state);

					_logger?.LogInformation(StringTable.GetPropertyName(-1584657479), entryRef, ObjectDumper.DumpToString(_state.Value()));

					_changes.OnNext(new RangeList<PendingChange>(PendingChange.ForRemoval(entryRef, range, StringTable.GetPropertyName(-1584647198), removed.GetName())));
				}
			}
		}


		/// <summary>
		/// Keeps the safelisted ranges and cuts them out of incoming ranges.
		/// </summary>
		internal sealed class IpRangeCache : RuleSet2
		{
			private readonly ListStore _store;
			private Dictionary<long, IPRange> _ranges;
			private readonly ILogger? _logger;
			/// <summary>
			/// The default value of the struct serves as the empty result.
			/// </summary>
			private static readonly RangeList<IPRange> EmptyRanges = default;
			private readonly Subject<Unit> _changed = new Subject<Unit>();
			private ImmutableList<IAddressFilter> _filters = ImmutableList<IAddressFilter>.Empty;

			public IpRangeCache(ListStore store, ILogger? logger)
			{
				_store = store;
				_logger = logger;
				LoadRanges();
			}

			public void Rebuild()
			{
				LoadRanges();
				_changed.OnNext(Unit.Default);
			}

			public void NotifyChanged()
			{
				_changed.OnNext(Unit.Default);
			}

			/// <summary>
			/// The first log call runs with _ranges still null when invoked from the constructor.
			/// </summary>
			private void LoadRanges()
			{
				_logger?.LogInformation(StringTable.GetPropertyName(-1584657567), ObjectDumper.DumpToString(_ranges));

				_ranges = _store.GetEntries().Values.ToDictionary(entry => entry.GetEntryId(), entry => entry.GetRange());

				_logger?.LogInformation(StringTable.GetPropertyName(-1584657581), ObjectDumper.DumpToString(_ranges));
			}

			/// <summary>
			/// Returns the parts of the input range that no safelisted range covers. Filters apply
			/// only to single-address inputs, and any matching filter gives an empty result. A safe
			/// range that covers the whole input also gives an empty result. Each overlapping safe
			/// range is excluded from every remaining piece in turn. If nothing overlaps, the input
			/// comes back unchanged as one range.
			/// </summary>
			public RangeList<IPRange> Match(IPRange range)
			{
				_logger?.LogDebug(StringTable.GetPropertyName(-1584657662), range);

				IPRange[]? remaining = null;
				bool untouched = true;

				if (!_filters.IsEmpty && range.IsSingle())
				{
					bool filtered = false;
					foreach (IAddressFilter filter in _filters)
					{
						filtered |= filter.Matches(range.StartAddress());
					}

					if (filtered)
					{
						_logger?.LogDebug(StringTable.GetPropertyName(-1584657676));
						return EmptyRanges;
					}
				}

				foreach (IPRange safeRange in _ranges.Values)
				{
					if (!safeRange.Overlaps(range))
					{
						continue;
					}

					if (safeRange.ContainsRange(range))
					{
						_logger?.LogDebug(StringTable.GetPropertyName(-1584657700));
						return EmptyRanges;
					}

					// The working array is created only at the first overlap, so inputs no safe
					// range touches skip allocation.
					if (untouched)
					{
						remaining = new[] { range };
						untouched = false;
					}

					IPRange[] next = remaining!.SelectMany(r => r.Exclude(safeRange)).ToArray();

					_logger?.LogDebug(StringTable.GetPropertyName(-1584657755), string.Join(StringTable.GetPropertyName(-1584589555), (object[])next), safeRange);

					// Once the exclusions leave nothing, the loop stops early with an empty
					// result.
					if (next.Length == 0)
					{
						_logger?.LogDebug(StringTable.GetPropertyName(-1584657700));
						return EmptyRanges;
					}

					remaining = next;
				}

				if (untouched)
				{
					_logger?.LogDebug(StringTable.GetPropertyName(-1584657817), range);
					return new RangeList<IPRange>(range);
				}

				_logger?.LogDebug(StringTable.GetPropertyName(-1584657830), string.Join(StringTable.GetPropertyName(-1584589555), (object[])remaining!));
				return new RangeList<IPRange>((IReadOnlyList<IPRange>)remaining!);
			}

			/// <summary>
			/// Returns an id not used by any entry of the owning store.
			/// </summary>
			public long GetStoreId()
			{
				return _store.NextFreeId();
			}

			public void AddFilter(IAddressFilter filter)
			{
				_filters = _filters.Add(filter);
			}

			public IObservable<Unit> GetChanges()
			{
				return _changed.AsObservable();
			}

			public void AddRange(ClientStateDatabase.IpListEntry entry)
			{
				_ranges[entry.GetEntryId()] = entry.GetRange();
			}

			public void RemoveRange(long entryId, Guid entryRef, IPRange range)
			{
				_ranges.Remove(entryId);
			}
		}
	}
}
