/*
 * Bundles four immutable lists of blocklists, safelists and their entries into one mutable struct.
 * The lists themselves can't change, but each slot can be replaced through its setter. Getters,
 * ToString, equality and Deconstruct are readonly and only read the four fields. Equality and
 * hashing work field by field and go by list identity rather than contents.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;
using Obvilin.BlipData.Common;

/// <summary>
/// As a struct, assignment copies all four references; a setter called on such a copy, or on a
/// value returned from a property or indexer, changes only that copy.
/// </summary>
internal struct FilterLists : IEquatable<FilterLists> {
    /// <summary>
    /// default(FilterLists) leaves all four lists null, which GetHashCode hashes as 0 and ToString
    /// writes as nothing.
    /// </summary>
    private ImmutableList<Blocklist> _blocklists;
    private ImmutableList<BlocklistEntry> _blocklistEntries;
    private ImmutableList<Safelist> _safelists;
    private ImmutableList<SafelistEntry> _safelistEntries;

    public FilterLists(
            ImmutableList<Blocklist> blocklists,
            ImmutableList<BlocklistEntry> blocklistEntries,
            ImmutableList<Safelist> safelists,
            ImmutableList<SafelistEntry> safelistEntries
    ) {
        _blocklists = blocklists;
        _blocklistEntries = blocklistEntries;
        _safelists = safelists;
        _safelistEntries = safelistEntries;
    }

    public readonly ImmutableList<Blocklist> GetBlocklists() {
        return _blocklists;
    }

    public void SetBlocklists(ImmutableList<Blocklist> blocklists) {
        _blocklists = blocklists;
    }

    public readonly ImmutableList<BlocklistEntry> GetBlocklistEntries() {
        return _blocklistEntries;
    }

    public void SetBlocklistEntries(ImmutableList<BlocklistEntry> blocklistEntries) {
        _blocklistEntries = blocklistEntries;
    }

    public readonly ImmutableList<Safelist> GetSafelists() {
        return _safelists;
    }

    public void SetSafelists(ImmutableList<Safelist> safelists) {
        _safelists = safelists;
    }

    public readonly ImmutableList<SafelistEntry> GetSafelistEntries() {
        return _safelistEntries;
    }

    public void SetSafelistEntries(ImmutableList<SafelistEntry> safelistEntries) {
        _safelistEntries = safelistEntries;
    }

    /// <summary>
    /// Writes a looked-up prefix, the four labelled lists, a space and a closing brace;
    /// AppendFields here has no execution-stack check.
    /// </summary>
    public override readonly string ToString() {
        StringBuilder builder = new StringBuilder(StringTable.Lookup(-274386924));
        builder.Append(StringTable.Lookup(-274346812));
        if (AppendFields(builder)) {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private readonly bool AppendFields(StringBuilder builder) {
        builder.Append(StringTable.Lookup(-274386888));
        // Append(object) writes each list's ToString result rather than enumerating its items.
        builder.Append(GetBlocklists());
        builder.Append(StringTable.Lookup(-274386900));
        builder.Append(GetBlocklistEntries());
        builder.Append(StringTable.Lookup(-274386872));
        builder.Append(GetSafelists());
        builder.Append(StringTable.Lookup(-274386845));
        builder.Append(GetSafelistEntries());
        return true;
    }

    public static bool operator !=(FilterLists left, FilterLists right) {
        return !(left == right);
    }

    public static bool operator ==(FilterLists left, FilterLists right) {
        return left.Equals(right);
    }

    public override readonly int GetHashCode() {
        // Uses the same running multiply-and-add scheme as the other models but has no type term,
        // so the first list's hash is the starting value.
        int hash = EqualityComparer<ImmutableList<Blocklist>>.Default.GetHashCode(_blocklists);
        hash = hash * -1521134295 + EqualityComparer<ImmutableList<BlocklistEntry>>.Default.GetHashCode(_blocklistEntries);
        hash = hash * -1521134295 + EqualityComparer<ImmutableList<Safelist>>.Default.GetHashCode(_safelists);
        hash = hash * -1521134295 + EqualityComparer<ImmutableList<SafelistEntry>>.Default.GetHashCode(_safelistEntries);
        return hash;
    }

    public override readonly bool Equals(object? obj) {
        return obj is FilterLists other && Equals(other);
    }

    public readonly bool Equals(FilterLists other) {
        // ImmutableList does not override Equals, so each comparison is by reference: two
        // instances holding separately built lists with identical items are unequal.
        return EqualityComparer<ImmutableList<Blocklist>>.Default.Equals(_blocklists, other._blocklists)
            && EqualityComparer<ImmutableList<BlocklistEntry>>.Default.Equals(_blocklistEntries, other._blocklistEntries)
            && EqualityComparer<ImmutableList<Safelist>>.Default.Equals(_safelists, other._safelists)
            && EqualityComparer<ImmutableList<SafelistEntry>>.Default.Equals(_safelistEntries, other._safelistEntries);
    }

    public readonly void Deconstruct(
            out ImmutableList<Blocklist> blocklists,
            out ImmutableList<BlocklistEntry> blocklistEntries,
            out ImmutableList<Safelist> safelists,
            out ImmutableList<SafelistEntry> safelistEntries
    ) {
        blocklists = GetBlocklists();
        blocklistEntries = GetBlocklistEntries();
        safelists = GetSafelists();
        safelistEntries = GetSafelistEntries();
    }
}
