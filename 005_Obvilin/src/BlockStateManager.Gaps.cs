using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reactive;
using Microsoft.Extensions.Logging;
using Obvilin.Common;

/// <summary>
/// The ranges a block may cover: a range comes back cut around the ranges that must not be
/// blocked, or empty.
/// </summary>
internal interface RuleSet2
{
    RangeList<IPRange> Match(IPRange range);

    IObservable<Unit> GetChanges();
}

/// <summary>
/// A filter that takes the addresses of the continuous blocks it matches.
/// </summary>
internal interface BlocklistFilter
{
    bool Matches(string ip);

    void Add(IPAddress address);
}

// The per-range state of the block pipeline. A recommended block is a source's advice to block a
// range until a time; the effective block of a range spans its recommended blocks still in force;
// culling cuts the effective block by the rule set into the culled blocks; the culled blocks on one
// range are combined, and the continuous block is what stays in force on the range while any
// combined block follows another. Ids of rows a batch ends go into its id lists, the rows it writes
// into its block lists, and the continuous blocks it ends into its range entries.
internal sealed partial class BlockStateManager
{
    private interface IBlockCollector
    {
        RuleSet2 GetConfiguration();
        long GetTimestamp();
        long NextRecommendedId();
        void AddRecommendedId(long id);
        void AddRecommendedBlock(BlockDatabase.RecommendedBlockValues value);
        long NextEffectiveId();
        void AddEffectiveId(long id);
        void AddEffectiveBlock(BlockDatabase.EffectiveBlockValues value);
        long NextCulledId();
        void AddCulledId(long id);
        void AddCulledBlock(BlockDatabase.CulledBlockValues value);
        void AddCulledBlocks(IReadOnlyList<BlockDatabase.CulledBlockValues> values);
        void AddCulledIds(IReadOnlyList<long> ids);
        long NextCombinedId();
        void AddCombinedId(long id);
        void AddCombinedBlock(BlockDatabase.CombinedCulledBlockValues value);
        long NextContinuousId();
        void AddRangeEntry(long id, IPRange range, string reason);
        void AddContinuousBlock(BlockDatabase.ContinuousBlockValues value);
    }

    /// <summary>
    /// Culled blocks cut onto another range are handed over here: each goes to the state of the
    /// range it now covers, which combines it with its own.
    /// </summary>
    private void CullBatch(BlockValueBatch batch)
    {
        (IReadOnlyList<BlockDatabase.CulledBlockValues> blocks, IReadOnlyList<long> ids) = batch.DrainCulledBuffers();
        HashSet<string> touched = new HashSet<string>();
        foreach (long id in ids)
        {
            IPRange range;
            if (rangeByCulledId.TryGetValue(id, out range))
            {
                RangeState state;
                if (statesByRange.TryGetValue(range, out state))
                {
                    state.DropReceived(id);
                    touched.Add(range.ToString());
                }
                rangeByCulledId.Remove(id);
            }
            batch.AddCulledId(id);
        }
        foreach (BlockDatabase.CulledBlockValues block in blocks)
        {
            batch.AddCulledBlock(block);
            IPRange range = IPRange.ParseOrNull(block.ip);
            if (range is not null)
            {
                rangeByCulledId[block.id] = range;
                touched.Add(block.ip);
            }
        }
        ILookup<string, BlockDatabase.CulledBlockValues> received = blocks.ToLookup(v => v.ip);
        ForEachState(touched, state =>
        {
            state.Receive(received[state.GetRange().ToString()]);
            state.Combine(batch);
        });
    }

    private void PublishChangeSet(BlockDatabase.BlockSnapshot snapshot)
    {
        changeSetSubject.OnNext(new LongListQuad(snapshot.GetRecommended().Select(v => v.id).ToList(), snapshot.GetEffective().Select(v => v.id).ToList(), snapshot.GetCulled().Select(v => v.id).ToList(), snapshot.GetCombinedCulled().Select(v => v.id).ToList()));
    }

    private void PublishDelta(BlockDatabase.BlockSnapshot snapshot)
    {
        deltaSubject.OnNext(new DeltaLists(snapshot.GetAllowedIds(), snapshot.GetDeniedIds(), snapshot.GetTrustedIds(), snapshot.GetBlockedIds()));
    }

    private static string FormatIds(IEnumerable<long> ids)
    {
        return string.Join(",", ids.Select(id => id.ToString(CultureInfo.InvariantCulture)));
    }

    private sealed class RangeState
    {
        private const string ExpiredReason = "expired";
        private readonly BlockStateManager owner;
        private readonly IPRange range;
        private readonly string text;
        private List<BlockDatabase.RecommendedBlockValues> recommended = new List<BlockDatabase.RecommendedBlockValues>();
        private BlockDatabase.EffectiveBlockValues effective;
        private List<BlockDatabase.CulledBlockValues> culled = new List<BlockDatabase.CulledBlockValues>();
        private List<BlockDatabase.CulledBlockValues> received = new List<BlockDatabase.CulledBlockValues>();
        private BlockDatabase.CombinedCulledBlockValues combined;
        private BlockDatabase.ContinuousBlockValues continuous;

        public RangeState(BlockStateManager owner, IPRange range)
        {
            this.owner = owner;
            this.range = range;
            text = range.ToString();
        }

        public IPRange GetRange() => range;

        public void Load(BlockDatabase.RecommendedBlockValues[] recommendedValues, BlockDatabase.EffectiveBlockValues[] effectiveValues, BlockDatabase.CulledBlockValues[] unchangedValues,
            BlockDatabase.CulledBlockValues[] receivedValues, BlockDatabase.CulledBlockValues[] rewrittenValues, BlockDatabase.CombinedCulledBlockValues[] combinedValues, BlockDatabase.ContinuousBlockValues[] continuousValues)
        {
            recommended = recommendedValues.ToList();
            effective = effectiveValues.LastOrDefault();
            culled = unchangedValues.Concat(rewrittenValues).ToList();
            received = receivedValues.ToList();
            combined = combinedValues.LastOrDefault();
            continuous = continuousValues.LastOrDefault();
        }

        /// <summary>
        /// A new block replaces the one its source and entry gave before; the listed sources
        /// withdraw theirs.
        /// </summary>
        public void ApplyRecommendations(IBlockCollector collector, BlockDatabase.RecommendedBlockValues[] blocks, (string, string)[] sources)
        {
            foreach (BlockDatabase.RecommendedBlockValues old in recommended.ToArray())
            {
                if (sources.Contains((old.source, old.sourceID)) || blocks.Any(block => block.source == old.source && block.sourceID == old.sourceID))
                {
                    collector.AddRecommendedId(old.id);
                    recommended.Remove(old);
                }
            }
            foreach (BlockDatabase.RecommendedBlockValues block in blocks)
            {
                recommended.Add(block);
                collector.AddRecommendedBlock(block);
            }
            Refresh(collector, false);
        }

        public void Cull(IBlockCollector collector) => Refresh(collector, true);

        public void UndoCull(IBlockCollector collector) => Refresh(collector, false);

        public void LogState(ILogger logger)
        {
            logger.LogInformation("{0}: recommended [{1}], effective {2}, culled [{3}], received [{4}], combined {5}, continuous {6}", text, FormatIds(recommended.Select(v => v.id)), effective?.id, FormatIds(culled.Select(v => v.id)), FormatIds(received.Select(v => v.id)), combined?.id, continuous?.id);
        }

        public void DropReceived(long id) => received.RemoveAll(v => v.id == id);

        public void Receive(IEnumerable<BlockDatabase.CulledBlockValues> values) => received.AddRange(values);

        /// <summary>
        /// Recommended blocks past their end are dropped; the effective block follows the ones left,
        /// and is culled again when it changed, when asked, or when the rule set now cuts it
        /// differently.
        /// </summary>
        private void Refresh(IBlockCollector collector, bool recull)
        {
            long now = collector.GetTimestamp();
            foreach (BlockDatabase.RecommendedBlockValues old in recommended.Where(v => v.blockEndTimestamp <= now).ToArray())
            {
                collector.AddRecommendedId(old.id);
                recommended.Remove(old);
            }
            if (recommended.Count == 0)
            {
                if (effective != null)
                {
                    collector.AddEffectiveId(effective.id);
                    effective = null;
                }
                ReplaceCulled(collector, Array.Empty<IPRange>());
                Combine(collector);
                return;
            }
            BlockDatabase.RecommendedBlockValues latest = recommended.OrderBy(v => v.blockEndTimestamp).Last();
            string ids = FormatIds(recommended.Select(v => v.id).OrderBy(id => id));
            bool changed = effective == null || effective.blockEndTimestamp != latest.blockEndTimestamp || effective.recommendedBlockIDs != ids;
            if (changed)
            {
                if (effective != null)
                {
                    collector.AddEffectiveId(effective.id);
                }
                effective = new BlockDatabase.EffectiveBlockValues { id = collector.NextEffectiveId(), ip = text, blockEndTimestamp = latest.blockEndTimestamp, generatedTimestamp = now, recommendedBlockIDs = ids, blockConditions = latest.blockConditions };
                collector.AddEffectiveBlock(effective);
            }
            RuleSet2 configuration = collector.GetConfiguration();
            IReadOnlyList<IPRange> ranges = configuration != null ? configuration.Match(range) : new[] { range };
            if (changed || recull || !culled.Select(v => v.ip).OrderBy(v => v).SequenceEqual(ranges.Select(r => r.ToString()).OrderBy(v => v)))
            {
                ReplaceCulled(collector, ranges);
            }
            Combine(collector);
        }

        private void ReplaceCulled(IBlockCollector collector, IReadOnlyList<IPRange> ranges)
        {
            foreach (BlockDatabase.CulledBlockValues old in culled)
            {
                if (old.ip == text)
                {
                    collector.AddCulledId(old.id);
                }
                else
                {
                    collector.AddCulledIds(new[] { old.id });
                }
            }
            culled = new List<BlockDatabase.CulledBlockValues>();
            foreach (IPRange part in ranges)
            {
                BlockDatabase.CulledBlockValues value = new BlockDatabase.CulledBlockValues { id = collector.NextCulledId(), ip = part.ToString(), originalIP = text, effectiveBlockID = effective.id, recommendedBlockIDs = effective.recommendedBlockIDs, generatedTimestamp = collector.GetTimestamp(), blockEndTimestamp = effective.blockEndTimestamp };
                culled.Add(value);
                if (value.ip == text)
                {
                    collector.AddCulledBlock(value);
                }
                else
                {
                    collector.AddCulledBlocks(new[] { value });
                }
            }
        }

        /// <summary>
        /// The culled blocks on this range, its own and those cut onto it, make one combined block;
        /// the continuous block runs on while combined blocks follow each other, and ends with the
        /// last of them.
        /// </summary>
        public void Combine(IBlockCollector collector)
        {
            long now = collector.GetTimestamp();
            List<BlockDatabase.CulledBlockValues> rows = culled.Where(v => v.ip == text).Concat(received).Where(v => v.blockEndTimestamp > now).ToList();
            string culledIds = FormatIds(rows.Select(v => v.id).OrderBy(id => id));
            if (combined != null && (rows.Count == 0 || combined.culledBlockIDs != culledIds))
            {
                collector.AddCombinedId(combined.id);
            }
            else if (rows.Count != 0 && combined != null)
            {
                return;
            }
            if (rows.Count == 0)
            {
                combined = null;
                if (continuous != null)
                {
                    collector.AddRangeEntry(continuous.id, range, ExpiredReason);
                    continuous = null;
                }
                return;
            }
            long previous = combined?.id ?? 0;
            combined = new BlockDatabase.CombinedCulledBlockValues { id = collector.NextCombinedId(), ip = text, culledBlockIDs = culledIds, effectiveBlockIDs = FormatIds(rows.Select(v => v.effectiveBlockID).Distinct()), recommendedBlockIDs = string.Join(",", rows.Select(v => v.recommendedBlockIDs).Distinct()), blockEndTimestamp = rows.Max(v => v.blockEndTimestamp), generatedTimestamp = now };
            collector.AddCombinedBlock(combined);
            BlockDatabase.ContinuousBlockValues next = new BlockDatabase.ContinuousBlockValues { id = continuous?.id ?? collector.NextContinuousId(), ip = text, blockEndTimestamp = combined.blockEndTimestamp, firstGeneratedTimestamp = continuous?.firstGeneratedTimestamp ?? now, combinedCulledBlockID = combined.id, previousCombinedCulledBlockIDs = continuous == null ? string.Empty : string.IsNullOrEmpty(continuous.previousCombinedCulledBlockIDs) ? previous.ToString(CultureInfo.InvariantCulture) : continuous.previousCombinedCulledBlockIDs + "," + previous.ToString(CultureInfo.InvariantCulture), recommendedBlockIDs = combined.recommendedBlockIDs };
            continuous = next;
            collector.AddContinuousBlock(next);
        }
    }
}
