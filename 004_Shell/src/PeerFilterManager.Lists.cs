using Obvilin.BlipData.Common;
using Obvilin.Common;
using DynamicData.Kernel;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;

public sealed partial class PeerFilterManager
{
    /// <summary>
    /// The blocklists holding an entry for exactly this range (entries match by the range's text),
    /// with the entry's ID and note. Entries without a list, or whose list is unknown, are left out.
    /// </summary>
    public IReadOnlyList<(Guid EntryId, Guid ListId, IpListView ListView, string UserLabel)> GetBlocklistsContaining( IPRange Range )
    {
        var RangeText = Range.ToString();
        return _SettingsConfigurationRoot.BlocklistEntries.ObservableCache.Items
            .Where( ( Entry ) => { return Entry.IP == RangeText && Entry.ListID != null; } )
            .Select( ( Entry ) => (Entry, List: _SettingsConfigurationRoot.Blocklists.ObservableCache.Lookup( Entry.ListID.Value ).ValueOrDefault()) )
            .Where( ( Item ) => { return Item.List != null; } )
            .Select( ( Item ) => (Item.Entry.ID, Item.List.ID, new IpListView( new ListInfo( Item.List.ID, Item.List.Name, IPListType.Blocklist, Item.List.Managed, Item.List.ManagedHandler, Item.List.ManagedListID ), _DetectorNameResolver ), Item.Entry.Description) )
            .ToImmutableList();
    }

    /// <summary>
    /// As GetBlocklistsContaining, for the safelists.
    /// </summary>
    public IReadOnlyList<(Guid EntryId, Guid ListId, IpListView ListView, string UserLabel)> GetSafelistsContaining( IPRange Range )
    {
        var RangeText = Range.ToString();
        return _SettingsConfigurationRoot.SafelistEntries.ObservableCache.Items
            .Where( ( Entry ) => { return Entry.IP == RangeText && Entry.ListID != null; } )
            .Select( ( Entry ) => (Entry, List: _SettingsConfigurationRoot.Safelists.ObservableCache.Lookup( Entry.ListID.Value ).ValueOrDefault()) )
            .Where( ( Item ) => { return Item.List != null; } )
            .Select( ( Item ) => (Item.Entry.ID, Item.List.ID, new IpListView( new ListInfo( Item.List.ID, Item.List.Name, IPListType.Safelist, Item.List.Managed, Item.List.ManagedHandler, Item.List.ManagedListID ), _DetectorNameResolver ), Item.Entry.Description) )
            .ToImmutableList();
    }

    /// <summary>
    /// A built Blocklist or Safelist seen as an IIPList (the lists of Obvilin.Shared do not
    /// implement 004's interface).
    /// </summary>
    sealed record ListInfo( Guid ID, string Name, IPListType Type, bool? Managed, string ManagedHandler, Guid? ManagedListID ) : IIPList
    {
        public bool Equals( IIPList? other ) => other != null && Type == other.Type && Name == other.Name && ID == other.ID;
    }
}
