/*
 * Keeps an in-memory state object per IP range for block records read from a BlockDatabase, and
 * turns recommendations, full culls and undo passes into snapshots that are saved and then
 * published. SetActiveAddresses must run first, because it loads the latest stored values, builds
 * a RangeState for each stored address and seeds the five id sequences that every later batch
 * draws from. Each change path opens a transaction and lets each involved RangeState write into a
 * BlockValueBatch. It then builds a BlockSnapshot, saves and commits it, and only then pushes
 * results to the change-set, delta and range-set streams. States for addresses first seen in a
 * recommendation are loaded on demand from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.Common;
using Obvilin.Core.Common;
using LocalDatabase = Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockStateManager
{
    private readonly BlockDatabase database;
    private readonly Clock clock;
    private readonly ILogger logger;
    private readonly IObservable<LongListQuad> changeSetStream;
    /// <summary>
    /// Subject behind GetResultStream; it receives one RangeSets value after every committed
    /// snapshot.
    /// </summary>
    private readonly ISubject<BlockDatabase.RangeSets> resultSubject;
    private readonly IObservable<DeltaLists> deltaStream;
    private readonly IObservable<BlockDatabase.RangeSets> resultStream;
    /// <summary>
    /// Id sequences, one per block table; they are null until SetActiveAddresses seeds them from
    /// the stored versions, so BuildRecommendedBlock and every batch need that call to have run.
    /// </summary>
    private IdSequence recommendedIds;
    private IdSequence effectiveIds;
    private IdSequence culledIds;
    private IdSequence combinedIds;
    private IdSequence continuousIds;
    /// <summary>
    /// Rule set handed to every new batch; SetConfiguration replaces it, and only batches created
    /// afterwards see the new value.
    /// </summary>
    private RuleSet2 configuration;
    private readonly bool diagnosticsEnabled;
    private readonly bool verboseRanges;
    private readonly ISubject<LongListQuad> changeSetSubject;
    private readonly ISubject<DeltaLists> deltaSubject;
    /// <summary>
    /// Two views of the same RangeState objects: one keyed by parsed range, used when every state
    /// is visited, and one keyed by the address text as it came from the database or a
    /// recommendation, used for lookups. Both are immutable dictionaries replaced whole by SetItem.
    /// </summary>
    private ImmutableDictionary<IPRange, RangeState> statesByRange = ImmutableDictionary<IPRange, RangeState>.Empty;
    private ImmutableDictionary<string, RangeState> statesByText = ImmutableDictionary<string, RangeState>.Empty;
    /// <summary>
    /// Last set given to SetActiveAddresses; it is only stored and returned here.
    /// </summary>
    private ImmutableHashSet<string> activeAddresses = ImmutableHashSet<string>.Empty;
    /// <summary>
    /// Maps the id of a culled record whose ip differs from its originalIP to the parsed range of
    /// that rewritten ip; filled by LoadStates and SetActiveAddresses, with later loads overwriting
    /// an entry for the same id.
    /// </summary>
    private readonly Dictionary<long, IPRange> rangeByCulledId = new Dictionary<long, IPRange>();
    public BlockStateManager(BlockDatabase database, Clock clock, ILogger logger, DiagnosticsSink diagnostics)
    {
        this.database = database;
        this.clock = clock;
        this.logger = logger;

        // Subject.Synchronize serializes OnNext calls so publications from several threads do not
        // interleave; AsObservable below hands out views through which callers cannot push values.
        resultSubject = Subject.Synchronize(new Subject<BlockDatabase.RangeSets>());
        changeSetSubject = Subject.Synchronize(new Subject<LongListQuad>());
        deltaSubject = Subject.Synchronize(new Subject<DeltaLists>());
        resultStream = resultSubject.AsObservable();
        changeSetStream = changeSetSubject.AsObservable();
        deltaStream = deltaSubject.AsObservable();

        // When diagnostics logging is off the field is swapped for NullLogger, so every later log
        // call in this class's methods writes nothing.
        if (!diagnostics.IsLoggingEnabled())
        {
            this.logger = NullLogger.Instance;
        }

        diagnosticsEnabled = diagnostics.IsLoggingEnabled();
        verboseRanges = diagnostics.IsVerbose();
        logger.LogInformation("IncursionRecommender constructor called.");
    }
    /// <summary>
    /// Reference point for the tick values stored in block records; all timestamps here are ticks
    /// counted from this UTC instant.
    /// </summary>
    private static readonly DateTime Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public IObservable<LongListQuad> GetChangeSetStream()
    {
        return changeSetStream;
    }

    public IObservable<DeltaLists> GetDeltaStream()
    {
        return deltaStream;
    }

    public IObservable<BlockDatabase.RangeSets> GetResultStream()
    {
        return resultStream;
    }

    /// <summary>
    /// Converts a UTC instant to ticks since Epoch; for example, one day after Epoch gives
    /// 864,000,000,000 (TimeSpan.TicksPerDay). Local and Unspecified kinds throw, and instants
    /// before Epoch give negative values.
    /// </summary>
    public static long ToEpochTicks(DateTime value)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("Only UTC dates convert to ticks.");
        }

        return (value - Epoch).Ticks;
    }

    /// <summary>
    /// Inverse of ToEpochTicks; AddTicks keeps Epoch's UTC kind, so converting a UTC value to ticks
    /// and back returns the same instant.
    /// </summary>
    public static DateTime FromEpochTicks(long value)
    {
        return Epoch.AddTicks(value);
    }

    /// <summary>
    /// Builds one recommended-block record with a fresh id from the shared recommendedIds sequence
    /// and returns it without storing it. blockEnd, generated and earliestImpulse must be UTC,
    /// since ToEpochTicks throws otherwise.
    /// </summary>
    public BlockDatabase.RecommendedBlockValues BuildRecommendedBlock(string source, string sourceId, DateTime blockEnd, CacheItem conditions, IPRange range, DateTime generated, long? sourcePriority, DateTime? earliestImpulse)
    {
        logger.LogInformation("Recommending block enabled for incursion source {0}, entry {1} block to {2}.", source, sourceId, range);
        BlockDatabase.RecommendedBlockValues block = new BlockDatabase.RecommendedBlockValues();
        block.id = recommendedIds.Next();
        block.source = source;
        block.sourceID = sourceId;
        block.blockEndTimestamp = ToEpochTicks(blockEnd);
        block.blockConditions = ConditionMapper.ToConditions(conditions);
        block.generatedTimestamp = ToEpochTicks(generated);
        // The range's text form becomes the ip key that ApplyRecommendations and LoadStates group
        // records by.
        block.ip = range.ToString();
        block.sourcePriority = sourcePriority;
        // A missing earliest impulse stays null rather than becoming zero ticks.
        block.earliestImpulseTimestamp = earliestImpulse.HasValue ? ToEpochTicks(earliestImpulse.Value) : null;

        return block;
    }

    /// <summary>
    /// Loads states for addresses not yet cached. One database query fetches every table's records
    /// for all of them, and the records are grouped by address. A new RangeState is then built,
    /// registered in both dictionaries, loaded and passed to action. An empty set skips the query,
    /// and addresses that do not parse as a range get no state and no callback.
    /// </summary>
    private void LoadStates(HashSet<string> addresses, Action<RangeState> action)
    {
        if (addresses.Count > 0)
        {
            BlockDatabase.BlockSnapshot2 snapshot = database.LoadAddressSnapshot(addresses.ToArray(), clock);
            // Each lookup yields an empty sequence for an address with no records, so Load always
            // receives arrays, possibly empty ones.
            ILookup<string, BlockDatabase.RecommendedBlockValues> recommended = snapshot.GetRecommendedValues().ToLookup(v => v.ip);
            ILookup<string, BlockDatabase.EffectiveBlockValues> effective = snapshot.GetEffectiveValues().ToLookup(v => v.ip);
            // Culled records whose ip was rewritten are indexed twice, by new ip and by
            // originalIP, so a range sees both records moved onto it and records moved away from
            // it; records whose ip equals originalIP form the unchanged group.
            ILookup<string, BlockDatabase.CulledBlockValues> rewrittenByAddress = snapshot.GetCulledValues().Where(v => v.ip != v.originalIP).ToLookup(v => v.ip);
            ILookup<string, BlockDatabase.CulledBlockValues> rewrittenByOriginal = snapshot.GetCulledValues().Where(v => v.ip != v.originalIP).ToLookup(v => v.originalIP);
            ILookup<string, BlockDatabase.CulledBlockValues> unchanged = snapshot.GetCulledValues().Where(v => v.ip == v.originalIP).ToLookup(v => v.originalIP);
            ILookup<string, BlockDatabase.CombinedCulledBlockValues> combined = snapshot.GetCombinedCulledValues().ToLookup(v => v.ip);
            ILookup<string, BlockDatabase.ContinuousBlockValues> continuous = snapshot.GetContinuousValues().ToLookup(v => v.ip);
            // Records the rewritten target range for each culled id before any state is built.
            foreach (IGrouping<string, BlockDatabase.CulledBlockValues> group in rewrittenByAddress)
            {
                IPRange range = IPRange.ParseOrNull(group.Key);
                if (range is not null)
                {
                    foreach (BlockDatabase.CulledBlockValues value in group)
                    {
                        rangeByCulledId[value.id] = range;
                    }
                }
            }
            foreach (string address in addresses)
            {
                IPRange range = IPRange.ParseOrNull(address);
                if (range is not null)
                {
                    RangeState state = new RangeState(this, range);
                    // Both dictionaries are updated before Load and action run, and an existing
                    // entry under the same key is replaced.
                    statesByRange = statesByRange.SetItem(range, state);
                    statesByText = statesByText.SetItem(address, state);
                    state.Load(recommended[address].ToArray(), effective[address].ToArray(), unchanged[address].ToArray(), rewrittenByAddress[address].ToArray(), rewrittenByOriginal[address].ToArray(), combined[address].ToArray(), continuous[address].ToArray());
                    action(state);
                }
            }
        }
    }

    /// <summary>
    /// Runs action on the cached state for each address, in input order, and afterwards on states
    /// loaded for the addresses that were not cached.
    /// </summary>
    private void ForEachState(IEnumerable<string> addresses, Action<RangeState> action)
    {
        HashSet<string> missingAddresses = new HashSet<string>();
        foreach (string address in addresses)
        {
            RangeState state;
            if (statesByText.TryGetValue(address, out state))
            {
                action(state);
            }
            else
            {
                missingAddresses.Add(address);
            }
        }
        LoadStates(missingAddresses, action);
    }

    /// <summary>
    /// Parallel form of ForEachState used by ApplyRecommendations. Each worker thread gets its own
    /// ImmutableBlockValueBatch from batch.CreateAccumulator, so states write into it without
    /// locking, and a finished worker's accumulator is merged into batch under lockObject.
    /// Addresses without a cached state are collected and loaded after the loop on the calling
    /// thread, with batch itself as the collector.
    /// </summary>
    private void ForEachStateParallel(IEnumerable<string> addresses, Action<RangeState, IBlockCollector> action, BlockValueBatch batch)
    {
        // One lock guards both the shared missingAddresses set and the merges into batch, whose
        // plain lists have no locking of their own.
        object lockObject = new object();
        HashSet<string> missingAddresses = new HashSet<string>();
        Parallel.ForEach(addresses, () => batch.CreateAccumulator(), (address, loopState, accumulator) =>
        {
            RangeState state;
            if (statesByText.TryGetValue(address, out state))
            {
                action(state, accumulator);
            }
            else
            {
                lock (lockObject)
                {
                    missingAddresses.Add(address);
                }
            }
            // Returning the accumulator carries it on to the next address handled by the same
            // worker.
            return accumulator;
        }, accumulator =>
        {
            // Merges run as workers finish, so the order of records in batch follows thread
            // completion rather than input order.
            lock (lockObject)
            {
                accumulator.MergeInto(batch);
            }
        });
        // Parallel.ForEach has returned by now, so the set is complete and no worker still touches
        // batch.
        LoadStates(missingAddresses, state => action(state, batch));
    }

    /// <summary>
    /// Applies one round of recommendations in a single transaction. Every address named by a
    /// recommendation's ip or an entry's entryIP is visited in parallel, and each state receives
    /// its own recommendations and (sourceID, entryID) pairs. An address with entries but no
    /// recommendations gets an empty block array, and vice versa. The batch is then culled, built
    /// into a snapshot, filtered, saved and committed before anything is published.
    /// </summary>
    public void ApplyRecommendations(IReadOnlyList<BlockDatabase.RecommendedBlockValues> recommendations, IReadOnlyList<(string sourceID, string entryID, string entryIP)> entries)
    {
        database.RunInTransaction("IncursionRecommender Recommend BlockValues", () =>
        {
            using (LocalDatabase.TransactionStackTransaction transaction = database.BeginTransaction())
            {
                // One timestamp is taken for the whole round, so every record written here carries
                // the same time.
                long timestamp = ToEpochTicks(clock.GetUtcNow());
                logger.LogInformation(StringTable.GetPropertyName(-1584629655), timestamp, ObjectDumper.DumpToString(recommendations), ObjectDumper.DumpToString(entries));
                BlockValueBatch batch = new BlockValueBatch(recommendedIds, effectiveIds, culledIds, combinedIds, continuousIds, configuration, timestamp);
                ILookup<string, BlockDatabase.RecommendedBlockValues> recommendedByAddress = recommendations.ToLookup(v => v.ip);
                ILookup<string, (string sourceID, string entryID, string entryIP)> entriesByAddress = entries.ToLookup(v => v.entryIP);
                HashSet<string> addresses = new HashSet<string>();
                // The HashSet removes addresses named by both inputs, so each state is visited
                // once.
                addresses.UnionWith(recommendedByAddress.Select(v => v.Key));
                addresses.UnionWith(entriesByAddress.Select(v => v.Key));
                ForEachStateParallel(addresses, (state, collector) =>
                {
                    // Records are fetched by the range's text form, the same form
                    // BuildRecommendedBlock writes into ip.
                    string address = state.GetRange().ToString();
                    BlockDatabase.RecommendedBlockValues[] blocks = recommendedByAddress[address].ToArray();
                    (string, string)[] sources = entriesByAddress[address].Select(v => (v.sourceID, v.entryID)).ToArray();
                    state.ApplyRecommendations(collector, blocks, sources);
                }, batch);
                // In verbose mode every cached state logs itself, not only those touched in this
                // round.
                if (verboseRanges)
                {
                    foreach (RangeState state in statesByRange.Values)
                    {
                        state.LogState(logger);
                    }
                }
                logger.LogInformation(StringTable.GetPropertyName(-1584629708), timestamp);
                // CullBatch receives the batch before BuildBatch, so the snapshot is built from
                // the batch as it stands after that call.
                CullBatch(batch);
                BlockDatabase.BlockSnapshot snapshot = batch.BuildBatch();
                snapshot.LogDetails(logger);
                // ApplyFilter only reads the snapshot to feed the filter; the snapshot is saved as
                // built.
                ApplyFilter(snapshot);
                database.SaveSnapshot(snapshot, clock);
                // Publishing follows Commit, so subscribers only hear about a committed snapshot;
                // an exception before Commit leaves the using block and publishes nothing.
                transaction.Commit();
                PublishChangeSet(snapshot);
                PublishDelta(snapshot);
                BlockDatabase.RangeSets rangeSets = snapshot.ToRangeSets();
                // The range sets go out last, after the change-set and delta streams.
                resultSubject.OnNext(rangeSets);
            }
        });
    }

    /// <summary>
    /// Takes effect for batches created after the call; a batch already in progress keeps the rule
    /// set it was built with.
    /// </summary>
    public void SetConfiguration(RuleSet2 value)
    {
        configuration = value;
    }

    public ImmutableHashSet<string> GetActiveAddresses()
    {
        return activeAddresses;
    }

    /// <summary>
    /// Loads state from the database. The latest stored values of every table are read in one
    /// transaction, the five id sequences restart from the stored versions, and a RangeState is
    /// built and loaded for every address found in any table. Existing states for those addresses
    /// are replaced, while cached states for addresses absent from the snapshot stay in both
    /// dictionaries.
    /// </summary>
    public void SetActiveAddresses(ImmutableHashSet<string> addresses)
    {
        // Stored before the load, so GetActiveAddresses returns the new set even if the load below
        // throws.
        activeAddresses = addresses;
        using (LocalDatabase.TransactionStackTransaction transaction = database.BeginTransaction())
        {
            logger.LogInformation("LoadFromDatabase: Clearing cache");
            BlockDatabase.BlockSnapshot2 snapshot = database.GetLatestBlockValues(clock);
            logger.LogInformation(StringTable.GetPropertyName(-1584628367), ObjectDumper.DumpToString(snapshot));
            ILookup<string, BlockDatabase.RecommendedBlockValues> recommended = snapshot.GetRecommendedValues().ToLookup(
                v => v.ip);
            ILookup<string, BlockDatabase.EffectiveBlockValues> effective = snapshot.GetEffectiveValues().ToLookup(
                v => v.ip);
            ILookup<string, BlockDatabase.CulledBlockValues> rewrittenByAddress = snapshot.GetCulledValues().Where(v => v.ip != v.originalIP).
                ToLookup(v => v.ip);
            ILookup<string, BlockDatabase.CulledBlockValues> rewrittenByOriginal = snapshot.GetCulledValues().Where(v => v.ip != v.originalIP).
                ToLookup(v => v.originalIP);
            ILookup<string, BlockDatabase.CulledBlockValues> unchanged = snapshot.GetCulledValues().Where(v => v.ip == v.originalIP).
                ToLookup(v => v.originalIP);
            ILookup<string, BlockDatabase.CombinedCulledBlockValues> combined = snapshot.GetCombinedCulledValues().ToLookup(
                v => v.ip);
            ILookup<string, BlockDatabase.ContinuousBlockValues> continuous = snapshot.GetContinuousValues().ToLookup(
                v => v.ip);
            // Each sequence continues from the stored version, so the first id it hands out is
            // that version plus one.
            recommendedIds = new IdSequence(snapshot.GetRecommendedVersion());
            effectiveIds = new IdSequence(snapshot.GetEffectiveVersion());
            culledIds = new IdSequence(snapshot.GetCulledVersion());
            combinedIds = new IdSequence(snapshot.GetCombinedCulledVersion());
            continuousIds = new IdSequence(snapshot.GetContinuousVersion());
            // Same culled-id mapping as in LoadStates, built here for the whole snapshot.
            foreach (IGrouping<string, BlockDatabase.CulledBlockValues> group in rewrittenByAddress)
            {
                IPRange range = IPRange.ParseOrNull(group.Key);
                if (range is not null)
                {
                    foreach (BlockDatabase.CulledBlockValues value in group)
                    {
                        rangeByCulledId[value.id] = range;
                    }
                }
            }
            // The union covers both sides of rewritten culls, so an address that appears only as
            // an originalIP still gets a state.
            HashSet<string> allAddresses = new HashSet<string>();
            allAddresses.UnionWith(recommended.Select(v => v.Key));
            allAddresses.UnionWith(effective.Select(v => v.Key));
            allAddresses.UnionWith(rewrittenByAddress.Select(v => v.Key));
            allAddresses.UnionWith(rewrittenByOriginal.Select(v => v.Key));
            allAddresses.UnionWith(unchanged.Select(v => v.Key));
            allAddresses.UnionWith(combined.Select(v => v.Key));
            allAddresses.UnionWith(continuous.Select(v => v.Key));
            foreach (string address in allAddresses)
            {
                IPRange range = IPRange.ParseOrNull(address);
                if (range is not null)
                {
                    RangeState state = new RangeState(this, range);
                    statesByRange = statesByRange.SetItem(range, state);
                    statesByText = statesByText.SetItem(address, state);
                    // Unlike LoadStates, no callback runs here; states are only loaded.
                    state.Load(recommended[address].ToArray(), effective[address].ToArray(), unchanged[address].ToArray(),
                        rewrittenByAddress[address].ToArray(), rewrittenByOriginal[address].ToArray(), combined[address].ToArray(),
                        continuous[address].ToArray());
                }
            }
            transaction.Commit();
            logger.LogInformation("LoadFromDatabase: Transaction Commited");
        }
    }

    /// <summary>
    /// Runs a full Cull inside a named RunInTransaction call.
    /// </summary>
    public void ScheduleFullRecalculation()
    {
        database.RunInTransaction("IncursionRecommender Cull", () =>
        {
            Cull();
        });
    }

    /// <summary>
    /// For each continuous block in the snapshot whose ip the filter matches, parses the ip and
    /// adds the address to the filter. Entries that do not parse are skipped, and nothing happens
    /// when no filter has been set.
    /// </summary>
    private void ApplyFilter(BlockDatabase.BlockSnapshot snapshot)
    {
        BlocklistFilter filter = Filter;
        if (filter != null)
        {
            foreach (BlockDatabase.ContinuousBlockValues value in snapshot.GetContinuous())
            {
                if (filter.Matches(value.ip))
                {
                    IPAddress address = IpAddressConverter2.ParseAddress(value.ip);
                    if (address != null)
                    {
                        filter.Add(address);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs UndoCulls inside a named RunInTransaction call.
    /// </summary>
    public void ScheduleIncrementalRecalculation()
    {
        database.RunInTransaction("IncursionRecommender UndoCulls", () =>
        {
            UndoCulls();
        });
    }

    /// <summary>
    /// Filter used by ApplyFilter; it is set only through SetBlockFilter and is null until then.
    /// </summary>
    internal BlocklistFilter Filter
    {
        get;
        private set;
    }

    public void SetBlockFilter(BlocklistFilter filter)
    {
        Filter = filter;
    }

    /// <summary>
    /// Full pass in which every cached state writes its cull results into one batch, sequentially
    /// and with the batch as collector. The batch then follows the same cull, build, filter, save,
    /// commit and publish order as ApplyRecommendations.
    /// </summary>
    private void Cull()
    {
        using (LocalDatabase.TransactionStackTransaction transaction = database.BeginTransaction())
        {
            long timestamp = ToEpochTicks(clock.GetUtcNow());
            logger.LogInformation(StringTable.GetPropertyName(-1584628537), timestamp);
            BlockValueBatch batch = new BlockValueBatch(recommendedIds, effectiveIds, culledIds, combinedIds, continuousIds, configuration, timestamp);
            foreach (KeyValuePair<IPRange, RangeState> entry in statesByRange)
            {
                entry.Value.Cull(batch);
            }
            CullBatch(batch);
            BlockDatabase.BlockSnapshot snapshot = batch.BuildBatch();
            snapshot.LogDetails(logger);
            ApplyFilter(snapshot);
            database.SaveSnapshot(snapshot, clock);
            transaction.Commit();
            PublishChangeSet(snapshot);
            PublishDelta(snapshot);
            BlockDatabase.RangeSets rangeSets = snapshot.ToRangeSets();
            resultSubject.OnNext(rangeSets);
            logger.LogInformation(StringTable.GetPropertyName(-1584628547), timestamp);
        }
    }

    /// <summary>
    /// Same flow as Cull, except that each cached state runs UndoCull; only the log messages and
    /// the transaction name differ.
    /// </summary>
    private void UndoCulls()
    {
        using (LocalDatabase.TransactionStackTransaction transaction = database.BeginTransaction())
        {
            long timestamp = ToEpochTicks(clock.GetUtcNow());
            logger.LogInformation(StringTable.GetPropertyName(-1584628585), timestamp);
            BlockValueBatch batch = new BlockValueBatch(recommendedIds, effectiveIds, culledIds, combinedIds, continuousIds, configuration, timestamp);
            foreach (KeyValuePair<IPRange, RangeState> entry in statesByRange)
            {
                entry.Value.UndoCull(batch);
            }
            CullBatch(batch);
            BlockDatabase.BlockSnapshot snapshot = batch.BuildBatch();
            snapshot.LogDetails(logger);
            ApplyFilter(snapshot);
            database.SaveSnapshot(snapshot, clock);
            transaction.Commit();
            PublishChangeSet(snapshot);
            PublishDelta(snapshot);
            BlockDatabase.RangeSets rangeSets = snapshot.ToRangeSets();
            resultSubject.OnNext(rangeSets);
            logger.LogInformation(StringTable.GetPropertyName(-1584628622), timestamp);
        }
    }

    /// <summary>
    /// Collects one change round's records in plain lists. Ids come from the manager's shared
    /// IdSequence objects, so ids taken by parallel accumulators and by this batch do not repeat.
    /// Records passed to AddCulledBlocks and AddCulledIds go into separate pending buffers that
    /// BuildBatch leaves out; DrainCulledBuffers is their only way out. The lists have no locking,
    /// so concurrent writers go through accumulators merged under a lock, as ForEachStateParallel
    /// does.
    /// </summary>
    private sealed class BlockValueBatch : IBlockCollector
    {
        private readonly IdSequence recommendedIds;
        private readonly IdSequence effectiveIds;
        private readonly IdSequence culledIds;
        private readonly IdSequence combinedIds;
        private readonly IdSequence continuousIds;
        private readonly RuleSet2 configuration;
        private readonly long timestamp;
        /// <summary>
        /// Added ids are tracked for four of the five tables; continuous records have a sequence
        /// but no id list.
        /// </summary>
        private readonly List<long> addedRecommendedIds = new List<long>();
        private readonly List<long> addedEffectiveIds = new List<long>();
        private readonly List<long> addedCulledIds = new List<long>();
        private readonly List<long> addedCombinedIds = new List<long>();
        private readonly List<BlockDatabase.AddressEntry> rangeEntries = new List<BlockDatabase.AddressEntry>();
        private readonly List<BlockDatabase.RecommendedBlockValues> recommendedBlocks = new List<BlockDatabase.RecommendedBlockValues>();
        private readonly List<BlockDatabase.EffectiveBlockValues> effectiveBlocks = new List<BlockDatabase.EffectiveBlockValues>();
        private readonly List<BlockDatabase.CulledBlockValues> culledBlocks = new List<BlockDatabase.CulledBlockValues>();
        /// <summary>
        /// Pending culled buffers, filled by AddCulledBlocks and AddCulledIds and emptied by
        /// DrainCulledBuffers.
        /// </summary>
        private readonly List<BlockDatabase.CulledBlockValues> pendingCulledBlocks = new List<BlockDatabase.CulledBlockValues>();
        private readonly List<long> pendingCulledIds = new List<long>();
        private readonly List<BlockDatabase.CombinedCulledBlockValues> combinedBlocks = new List<BlockDatabase.CombinedCulledBlockValues>();
        private readonly List<BlockDatabase.ContinuousBlockValues> continuousBlocks = new List<BlockDatabase.ContinuousBlockValues>();
        public BlockValueBatch(IdSequence recommendedIds, IdSequence effectiveIds, IdSequence culledIds, IdSequence combinedIds, IdSequence continuousIds, RuleSet2 configuration, long timestamp)
        {
            this.recommendedIds = recommendedIds;
            this.effectiveIds = effectiveIds;
            this.culledIds = culledIds;
            this.combinedIds = combinedIds;
            this.continuousIds = continuousIds;
            this.configuration = configuration;
            this.timestamp = timestamp;
        }

        public RuleSet2 GetConfiguration()
        {
            return configuration;
        }

        public long GetTimestamp()
        {
            return timestamp;
        }

        public long NextRecommendedId()
        {
            return recommendedIds.Next();
        }

        public void AddRecommendedId(long id)
        {
            addedRecommendedIds.Add(id);
        }

        public void AddRecommendedBlock(BlockDatabase.RecommendedBlockValues value)
        {
            recommendedBlocks.Add(value);
        }

        public long NextEffectiveId()
        {
            return effectiveIds.Next();
        }

        public void AddEffectiveId(long id)
        {
            addedEffectiveIds.Add(id);
        }

        public void AddEffectiveBlock(BlockDatabase.EffectiveBlockValues value)
        {
            effectiveBlocks.Add(value);
        }

        public long NextCulledId()
        {
            return culledIds.Next();
        }

        public void AddCulledId(long id)
        {
            addedCulledIds.Add(id);
        }

        public void AddCulledBlock(BlockDatabase.CulledBlockValues value)
        {
            culledBlocks.Add(value);
        }

        public void AddCulledBlocks(IReadOnlyList<BlockDatabase.CulledBlockValues> values)
        {
            pendingCulledBlocks.AddRange(values);
        }

        public void AddCulledIds(IReadOnlyList<long> ids)
        {
            pendingCulledIds.AddRange(ids);
        }

        public long NextCombinedId()
        {
            return combinedIds.Next();
        }

        public void AddCombinedId(long id)
        {
            addedCombinedIds.Add(id);
        }

        public void AddCombinedBlock(BlockDatabase.CombinedCulledBlockValues value)
        {
            combinedBlocks.Add(value);
        }

        public long NextContinuousId()
        {
            return continuousIds.Next();
        }

        public void AddRangeEntry(long id, IPRange range, string reason)
        {
            rangeEntries.Add(new BlockDatabase.AddressEntry(id, range, reason));
        }

        public void AddContinuousBlock(BlockDatabase.ContinuousBlockValues value)
        {
            continuousBlocks.Add(value);
        }

        /// <summary>
        /// Returns copies of both pending buffers and then clears them, so a second call right
        /// after returns two empty lists.
        /// </summary>
        public (IReadOnlyList<BlockDatabase.CulledBlockValues>, IReadOnlyList<long>) DrainCulledBuffers()
        {
            BlockDatabase.CulledBlockValues[] blocks = pendingCulledBlocks.ToArray();
            long[] ids = pendingCulledIds.ToArray();
            pendingCulledBlocks.Clear();
            pendingCulledIds.Clear();
            return (blocks, ids);
        }

        /// <summary>
        /// Builds the snapshot from the timestamp and every list except the pending culled buffers.
        /// </summary>
        public BlockDatabase.BlockSnapshot BuildBatch()
        {
            return new BlockDatabase.BlockSnapshot(GetTimestamp(), addedRecommendedIds, addedEffectiveIds,
                addedCulledIds, addedCombinedIds, rangeEntries, recommendedBlocks, effectiveBlocks,
                culledBlocks, combinedBlocks, continuousBlocks);
        }

        /// <summary>
        /// Creates a per-thread collector that shares this batch's id sequences, rule set and
        /// timestamp, so records made in parallel match those made here.
        /// </summary>
        public ImmutableBlockValueBatch CreateAccumulator()
        {
            return new ImmutableBlockValueBatch(recommendedIds, effectiveIds, culledIds, combinedIds,
                continuousIds, GetConfiguration(), GetTimestamp());
        }

        /// <summary>
        /// Appends an accumulator's lists to the matching plain lists, skipping empty inputs;
        /// pending culled records stay pending here as well.
        /// </summary>
        private void AddAll(ImmutableList<long> recommended, ImmutableList<long> effective, ImmutableList<long> culled, ImmutableList<long> combined, ImmutableList<BlockDatabase.AddressEntry> entries,
            ImmutableList<BlockDatabase.RecommendedBlockValues> recommendedValues, ImmutableList<BlockDatabase.EffectiveBlockValues> effectiveValues,
            ImmutableList<BlockDatabase.CulledBlockValues> culledValues, ImmutableList<BlockDatabase.CulledBlockValues> pendingCulled, ImmutableList<long> pendingIds,
            ImmutableList<BlockDatabase.CombinedCulledBlockValues> combinedValues, ImmutableList<BlockDatabase.ContinuousBlockValues> continuousValues)
        {
            if (!recommended.IsEmpty)
            {
                addedRecommendedIds.AddRange(recommended);
            }
            if (!effective.IsEmpty)
            {
                addedEffectiveIds.AddRange(effective);
            }
            if (!culled.IsEmpty)
            {
                addedCulledIds.AddRange(culled);
            }
            if (!combined.IsEmpty)
            {
                addedCombinedIds.AddRange(combined);
            }
            if (!entries.IsEmpty)
            {
                rangeEntries.AddRange(entries);
            }
            if (!recommendedValues.IsEmpty)
            {
                recommendedBlocks.AddRange(recommendedValues);
            }
            if (!effectiveValues.IsEmpty)
            {
                effectiveBlocks.AddRange(effectiveValues);
            }
            if (!culledValues.IsEmpty)
            {
                culledBlocks.AddRange(culledValues);
            }
            if (!pendingCulled.IsEmpty)
            {
                pendingCulledBlocks.AddRange(pendingCulled);
            }
            if (!pendingIds.IsEmpty)
            {
                pendingCulledIds.AddRange(pendingIds);
            }
            if (!combinedValues.IsEmpty)
            {
                combinedBlocks.AddRange(combinedValues);
            }
            if (!continuousValues.IsEmpty)
            {
                continuousBlocks.AddRange(continuousValues);
            }
        }

        /// <summary>
        /// Per-thread collector for ForEachStateParallel. Every Add replaces its field with a new
        /// immutable list and sets hasChanges, so MergeInto skips workers that recorded nothing.
        /// Next calls still advance the shared sequences, so an id taken here without a matching
        /// Add is simply not listed.
        /// </summary>
        public sealed class ImmutableBlockValueBatch : IBlockCollector
        {
            private readonly IdSequence recommendedIds;
            private readonly IdSequence effectiveIds;
            private readonly IdSequence culledIds;
            private readonly IdSequence combinedIds;
            private readonly IdSequence continuousIds;
            private bool hasChanges;
            private readonly RuleSet2 configuration;
            private readonly long timestamp;
            private ImmutableList<long> addedRecommendedIds = ImmutableList<long>.Empty;
            private ImmutableList<long> addedEffectiveIds = ImmutableList<long>.Empty;
            private ImmutableList<long> addedCulledIds = ImmutableList<long>.Empty;
            private ImmutableList<long> addedCombinedIds = ImmutableList<long>.Empty;
            private ImmutableList<BlockDatabase.AddressEntry> rangeEntries = ImmutableList<BlockDatabase.AddressEntry>.Empty;
            private ImmutableList<BlockDatabase.RecommendedBlockValues> recommendedBlocks = ImmutableList<BlockDatabase.RecommendedBlockValues>.Empty;
            private ImmutableList<BlockDatabase.EffectiveBlockValues> effectiveBlocks = ImmutableList<BlockDatabase.EffectiveBlockValues>.Empty;
            private ImmutableList<BlockDatabase.CulledBlockValues> culledBlocks = ImmutableList<BlockDatabase.CulledBlockValues>.Empty;
            private ImmutableList<BlockDatabase.CulledBlockValues> pendingCulledBlocks = ImmutableList<BlockDatabase.CulledBlockValues>.Empty;
            private ImmutableList<long> pendingCulledIds = ImmutableList<long>.Empty;
            private ImmutableList<BlockDatabase.CombinedCulledBlockValues> combinedBlocks = ImmutableList<BlockDatabase.CombinedCulledBlockValues>.Empty;
            private ImmutableList<BlockDatabase.ContinuousBlockValues> continuousBlocks = ImmutableList<BlockDatabase.ContinuousBlockValues>.Empty;
            public ImmutableBlockValueBatch(IdSequence recommendedIds, IdSequence effectiveIds, IdSequence culledIds,
                IdSequence combinedIds, IdSequence continuousIds, RuleSet2 configuration, long timestamp)
            {
                this.recommendedIds = recommendedIds;
                this.effectiveIds = effectiveIds;
                this.culledIds = culledIds;
                this.combinedIds = combinedIds;
                this.continuousIds = continuousIds;
                this.configuration = configuration;
                this.timestamp = timestamp;
            }
            /// <summary>
            /// Passes all twelve lists to batch in one AddAll call; in ForEachStateParallel the
            /// merge lock is held around this call.
            /// </summary>
            public void MergeInto(BlockValueBatch batch)
            {
                if (!hasChanges)
                {
                    return;
                }
                batch.AddAll(addedRecommendedIds, addedEffectiveIds, addedCulledIds, addedCombinedIds, rangeEntries, recommendedBlocks, effectiveBlocks, culledBlocks,
                    pendingCulledBlocks, pendingCulledIds, combinedBlocks, continuousBlocks);
            }

            public RuleSet2 GetConfiguration()
            {
                return configuration;
            }

            public long GetTimestamp()
            {
                return timestamp;
            }

            public long NextRecommendedId()
            {
                return recommendedIds.Next();
            }

            public void AddRecommendedId(long id)
            {
                hasChanges = true;
                addedRecommendedIds = addedRecommendedIds.Add(id);
            }

            public void AddRecommendedBlock(BlockDatabase.RecommendedBlockValues value)
            {
                hasChanges = true;
                recommendedBlocks = recommendedBlocks.Add(value);
            }

            public long NextEffectiveId()
            {
                return effectiveIds.Next();
            }

            public void AddEffectiveId(long id)
            {
                hasChanges = true;
                addedEffectiveIds = addedEffectiveIds.Add(id);
            }

            public void AddEffectiveBlock(BlockDatabase.EffectiveBlockValues value)
            {
                hasChanges = true;
                effectiveBlocks = effectiveBlocks.Add(value);
            }

            public long NextCulledId()
            {
                return culledIds.Next();
            }

            public void AddCulledId(long id)
            {
                hasChanges = true;
                addedCulledIds = addedCulledIds.Add(id);
            }

            public void AddCulledBlock(BlockDatabase.CulledBlockValues value)
            {
                hasChanges = true;
                culledBlocks = culledBlocks.Add(value);
            }

            public void AddCulledBlocks(IReadOnlyList<BlockDatabase.CulledBlockValues> values)
            {
                hasChanges = true;
                pendingCulledBlocks = pendingCulledBlocks.AddRange(values);
            }

            public void AddCulledIds(IReadOnlyList<long> ids)
            {
                hasChanges = true;
                pendingCulledIds = pendingCulledIds.AddRange(ids);
            }

            public long NextCombinedId()
            {
                return combinedIds.Next();
            }

            public void AddCombinedId(long id)
            {
                hasChanges = true;
                addedCombinedIds = addedCombinedIds.Add(id);
            }

            public void AddCombinedBlock(BlockDatabase.CombinedCulledBlockValues value)
            {
                hasChanges = true;
                combinedBlocks = combinedBlocks.Add(value);
            }

            public long NextContinuousId()
            {
                return continuousIds.Next();
            }

            public void AddRangeEntry(long id, IPRange range, string reason)
            {
                hasChanges = true;
                rangeEntries = rangeEntries.Add(new BlockDatabase.AddressEntry(id, range, reason));
            }

            public void AddContinuousBlock(BlockDatabase.ContinuousBlockValues value)
            {
                hasChanges = true;
                continuousBlocks = continuousBlocks.Add(value);
            }
        }
    }

    /// <summary>
    /// Id counter shared across threads. Next uses Interlocked.Increment, so parallel callers each
    /// get a distinct value, and it returns the value after the increment; for example, start 41
    /// gives 42, then 43.
    /// </summary>
    private sealed class IdSequence
    {
        private long current;
        public IdSequence(long start)
        {
            current = start;
        }

        public long Next()
        {
            return Interlocked.Increment(ref current);
        }
    }

    /// <summary>
    /// Four id lists, one each for recommended, effective, culled and combined records, as carried
    /// on the change-set stream.
    /// </summary>
    internal record struct LongListQuad(IReadOnlyList<long> RecommendedIds, IReadOnlyList<long> EffectiveIds, IReadOnlyList<long> CulledIds, IReadOnlyList<long> CombinedIds);

    /// <summary>
    /// Same shape as LongListQuad, carried on the delta stream.
    /// </summary>
    internal record struct DeltaLists(IReadOnlyList<long> RecommendedIds, IReadOnlyList<long> EffectiveIds, IReadOnlyList<long> CulledIds, IReadOnlyList<long> CombinedIds);
}
