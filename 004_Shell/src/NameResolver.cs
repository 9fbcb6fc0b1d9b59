using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Text;
using Obvilin.Service.Shared;

/// <summary>
/// Chooses one display name per node id from several entries and keeps that choice stable across
/// recomputations.
/// </summary>
internal sealed class NameResolver
{
    private readonly ICurrentValue<ImmutableDictionary<long, NodeEntry>> entries;
    private ImmutableDictionary<Guid, string>? names;
    private ICurrentValue<ResolvedSnapshot> snapshot;
    private readonly MutableCurrentValue<Unit> changed;
    private readonly object syncRoot;

    public ICurrentValue<ResolvedSnapshot> GetSnapshot()
        => snapshot;

    /// <summary>
    /// Ignored until the first snapshot has built the names. An override value wins over the
    /// primary name.
    /// </summary>
    public void UpdateName(Guid nodeId, NodeEntry entry)
    {
        lock (syncRoot)
        {
            var current = names;
            if (current != null)
                names = current.SetItem(nodeId, entry.Details.Override == null ? entry.Details.Primary.Name : entry.Details.Override.Value);
        }
        changed.Update(Unit.Default);
    }

    private ResolvedSnapshot ComputeSnapshot(ImmutableDictionary<long, NodeEntry> source)
    {
        lock (syncRoot)
        {
            if (names == null)
            {
                // On the first build, an entry without an override supplies the name. Otherwise,
                // the ordinally smallest override is used. For example, overrides "b" and "a" give
                // "a".
                var initial = source.Values
                    .GroupBy(e => e.Details.Primary.NodeId)
                    .Select(group =>
                    {
                        var primary = group.FirstOrDefault(e => e.Details.Override == null);
                        var name = primary?.Details.Primary.Name
                            ?? group.OrderBy(e => e.Details.Override.Value).First().Details.Override.Value;
                        return new KeyValuePair<Guid, string>(group.Key, name);
                    });
                names = ImmutableDictionary<Guid, string>.Empty.AddRange(initial);
            }
            else
            {
                // A previously chosen name is kept while any entry of the node still offers it,
                // either as a primary name or as an override. Otherwise it is dropped and chosen
                // again below.
                foreach (var group in source.Values.GroupBy(e => e.Details.Primary.NodeId))
                {
                    var primary = group.FirstOrDefault(e => e.Details.Override == null);
                    if (names.TryGetValue(group.Key, out var expectedName))
                    {
                        if (primary?.Details.Primary.Name == expectedName)
                            names = names.SetItem(group.Key, expectedName);
                        else if (group.FirstOrDefault(e => e.Details.Override?.Value == expectedName) != null)
                            names = names.SetItem(group.Key, expectedName);
                        else
                            names = names.Remove(group.Key);
                    }
                    // This covers nodes that are new or whose previous name vanished, using the
                    // same rule as the first build.
                    if (!names.ContainsKey(group.Key))
                    {
                        var name = primary?.Details.Primary.Name
                            ?? group.OrderBy(e => e.Details.Override.Value).First().Details.Override.Value;
                        names = names.SetItem(group.Key, name);
                    }
                }
            }

            // Keeps only entries whose name equals the chosen name for their node.
            var selected = source.Where(IsResolvedEntry).ToImmutableDictionary();
            var byNodeId = selected
                .GroupBy(kv => kv.Value.Details.Primary.NodeId)
                .ToImmutableDictionary(g => g.Key, g => g.OrderBy(kv => kv.Key).First().Value);
            var byGroup = source
                .GroupBy(kv => kv.Value.Details.Primary.NodeId)
                .ToImmutableDictionary(g => g.Key, g => (IReadOnlyList<NodeEntry>)g.Select(kv => kv.Value).ToList());
            return new ResolvedSnapshot(selected, byNodeId, byGroup);
        }
    }

    /// <summary>
    /// An entry with an override matches only through its override value. The primary name counts
    /// only when no override is present.
    /// </summary>
    private bool IsResolvedEntry(KeyValuePair<long, NodeEntry> pair)
    {
        var details = pair.Value.Details;
        if (names!.TryGetValue(details.Primary.NodeId, out var name))
        {
            if (details.Override != null)
                return name == details.Override.Value;
            if (name == details.Primary.Name)
                return true;
        }
        return false;
    }

    public record ResolvedSnapshot
    {
        private static readonly ResolvedSnapshot empty = new(
            ImmutableDictionary<long, NodeEntry>.Empty,
            ImmutableDictionary<Guid, NodeEntry>.Empty,
            ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>>.Empty);

        private ImmutableDictionary<long, NodeEntry> entries;
        private ImmutableDictionary<Guid, NodeEntry> byNodeId;
        private ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>> byGroup;

        public ResolvedSnapshot(
            ImmutableDictionary<long, NodeEntry> entries,
            ImmutableDictionary<Guid, NodeEntry> byNodeId,
            ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>> byGroup)
        {
            this.entries = entries;
            this.byNodeId = byNodeId;
            this.byGroup = byGroup;
        }

        public ImmutableDictionary<long, NodeEntry> GetEntries()
            => entries;

        public void SetEntries(ImmutableDictionary<long, NodeEntry> value)
            => entries = value;

        public ImmutableDictionary<Guid, NodeEntry> GetByNodeId()
            => byNodeId;

        public void SetByNodeId(ImmutableDictionary<Guid, NodeEntry> value)
            => byNodeId = value;

        public ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>> GetByGroup()
            => byGroup;

        public void SetByGroup(ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>> value)
            => byGroup = value;

        public static ResolvedSnapshot GetEmpty()
            => empty;

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append(StringTable.Lookup(-274380641));
            builder.Append((object)GetEntries());
            builder.Append(StringTable.Lookup(-274380624));
            builder.Append((object)GetByNodeId());
            builder.Append(StringTable.Lookup(-274380590));
            builder.Append((object)GetByGroup());
            return true;
        }

        public void Deconstruct(
            out ImmutableDictionary<long, NodeEntry> entries,
            out ImmutableDictionary<Guid, NodeEntry> byNodeId,
            out ImmutableDictionary<Guid, IReadOnlyList<NodeEntry>> byGroup)
        {
            entries = GetEntries();
            byNodeId = GetByNodeId();
            byGroup = GetByGroup();
        }
    }
}
