using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using Murmur;
using Newtonsoft.Json;

#nullable enable

internal sealed partial class PeerAddressCache : ClientRule
{
    /// <summary>
    /// Per-output state passed by ref into CreateDetails; Sequence is seeded from the second item
    /// of each tracking-output tuple.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ChangeMarker
    {
        public long Sequence;
    }

    /// <summary>
    /// Per-output context passed by ref into CreateDetails. Key is a string-table prefix followed
    /// by the raw id. Previous is the rule the RuleSyncManager snapshot holds for that id, or
    /// default when there is none.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct BucketEntry
    {
        public string Key;

        public BlockRule Previous;
    }

    private readonly ILogger<PeerAddressCache> logger;

    private readonly ConditionConverter conditionConverter;

    private readonly RuleSyncManager ruleSyncManager;

    /// <summary>
    /// Latest expiry time already processed. ExpireEntries ignores calls whose time is not later
    /// than this, so repeated clock callbacks for the same or an earlier time do nothing.
    /// </summary>
    private DateTime lastExpiryTime = DateTime.MinValue;

    /// <summary>
    /// Working state keyed first by raw id, then by IP address, holding the ChangeDetails last
    /// published for each pair. The methods that change it run as actions on the single-threaded
    /// event loop, one at a time.
    /// </summary>
    private Dictionary<long, Dictionary<IPAddress, ChangeDetails>> entries = new Dictionary<long, Dictionary<IPAddress, ChangeDetails>>();

    /// <summary>
    /// Published view keyed by ChangeDetails id. Each batch is applied to a builder copy and stored
    /// as a new immutable dictionary, so readers never see a half-applied batch.
    /// </summary>
    private readonly ObservableValue<ImmutableDictionary<Guid, ChangeDetails>> snapshot = new ObservableValue<ImmutableDictionary<Guid, ChangeDetails>>(ImmutableDictionary<Guid, ChangeDetails>.Empty, null);

    private readonly Subject<IReadOnlyList<PendingChange>> changes = new Subject<IReadOnlyList<PendingChange>>();

    /// <summary>
    /// Rx event loop that serializes every expiry, removal and tracking update; it is disposed when
    /// the bound token is cancelled.
    /// </summary>
    private System.Reactive.Concurrency.EventLoopScheduler scheduler;

    /// <summary>
    /// Earliest expiry time scheduled so far, used by ScheduleExpiry to skip requests that are not
    /// earlier.
    /// </summary>
    private System.Nullable<DateTime> nextExpiryTime;

    /// <summary>
    /// Generates the Guid for each entry from a name made of the bucket key and the address key; it
    /// is seeded in the constructor.
    /// </summary>
    private GuidFactory.GuidGenerator guidGenerator;

    private readonly IReadOnlyList<string> names = (IReadOnlyList<string>)new RangeList<string>(StringTable.GetPropertyName(-1584591383));

    /// <summary>
    /// Stays default, and so never cancelled, until BindCancellation runs; the queue methods and
    /// the expiry callback check it before scheduling work.
    /// </summary>
    private System.Threading.CancellationToken cancellationToken;

    public string? Origin => StringTable.GetPropertyName(-1584591383);

    /// <summary>
    /// With noTrack false, three callbacks are registered with the RuleSyncManager. With noTrack
    /// true it never delivers tracking outputs, removals or expiry times to this cache. The
    /// generator seed is the first four bytes, read as a uint, of a seeded 32-bit MurmurHash of a
    /// string-table entry's UTF-8 bytes.
    /// </summary>
    public PeerAddressCache(ILogger<PeerAddressCache> logger, ConditionConverter storageService, RuleSyncManager networkManager, bool noTrack)
    {
        this.logger = logger;
        conditionConverter = storageService;
        ruleSyncManager = networkManager;
        scheduler = new EventLoopScheduler();
        if (!noTrack)
        {
            ruleSyncManager.SetCallbacks(QueueTrackingOutputs, QueueRemoval, ScheduleExpiry);
        }
        uint seed = BitConverter.ToUInt32(MurmurHash.Create32(3739112926u, true).ComputeHash(TextEncodings.GetUtf8().GetBytes(StringTable.GetPropertyName(-1584653508))));
        guidGenerator = GuidFactory.CreateGenerator(seed);
    }

    public IReadOnlyList<string> FilterNames(IReadOnlyList<string> candidates)
    {
        return Array.Empty<string>();
    }

    /// <summary>
    /// A request at or after the stored time is dropped, because the earlier callback will rescan
    /// and reschedule. An earlier request adds a new clock callback without cancelling the existing
    /// one. For example, with 10:05 pending, a request for 10:00 schedules 10:00 too, and the 10:05
    /// run still scans if 10:00 was processed first.
    /// </summary>
    private void ScheduleExpiry(DateTime time)
    {
        if (nextExpiryTime.HasValue && nextExpiryTime.Value <= time)
        {
            return;
        }
        nextExpiryTime = time;
        ruleSyncManager.GetClock().ScheduleAt(time, () =>
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            // The clock callback only hops onto the event loop, so the expiry scan runs serialized
            // with removals and tracking updates.
            Scheduler.Schedule(scheduler, () => ExpireEntries(time));
        }, string.Format(StringTable.GetPropertyName(-1584653549), time));
    }

    /// <summary>
    /// Compares each stored expiry with the clock's current time, not the scheduled time. It
    /// removes entries due at or before now and keeps the smallest remaining expiry for the next
    /// run. For example, at 10:00 a bucket holding A (due 09:59) and B (due 10:30) loses A, keeps
    /// B, and the next run is set for 10:30.
    /// </summary>
    private void ExpireEntries(DateTime time)
    {
        if (lastExpiryTime >= time)
        {
            return;
        }
        lastExpiryTime = time;
        ElapsedTimer timer = ElapsedTimer.StartNew();
        List<PendingChange> list = new List<PendingChange>();
        DateTime dateTime = ruleSyncManager.GetClock().GetUtcNow();
        DateTime? nextTime = default(DateTime?);
        ImmutableHashSet<long> emptiedKeys = ImmutableHashSet<long>.Empty;
        int expiredCount = 0;
        StringBuilder stringBuilder = new StringBuilder();
        foreach (KeyValuePair<long, Dictionary<IPAddress, ChangeDetails>> item in entries)
        {
            item.Deconstruct(out long key, out Dictionary<IPAddress, ChangeDetails> dictionary);
            ImmutableHashSet<IPAddress> expiredAddresses = ImmutableHashSet<IPAddress>.Empty;
            foreach (KeyValuePair<IPAddress, ChangeDetails> item2 in dictionary)
            {
                item2.Deconstruct(out IPAddress address, out ChangeDetails details);
                if (details.GetExpiresAt() <= dateTime)
                {
                    string id = StringTable.GetPropertyName(-1584653614) + key;
                    list.Add(PendingChange.ForRemoval(details.GetId(), details.GetRevision(), StringTable.GetPropertyName(-1584591383), id));
                    expiredAddresses = expiredAddresses.Add(address);
                    stringBuilder.AppendLine(string.Format(StringTable.GetPropertyName(-1584653659), key, address, details));
                    expiredCount++;
                }
                else if (!nextTime.HasValue || details.GetExpiresAt() < nextTime.Value)
                {
                    nextTime = details.GetExpiresAt();
                }
            }
            if (expiredAddresses.IsEmpty)
            {
                continue;
            }
            // When every address in a bucket expired, the whole key is queued for removal after
            // the scan. Otherwise only the expired addresses leave the inner dictionary.
            if (expiredAddresses.Count == dictionary.Count)
            {
                emptiedKeys = emptiedKeys.Add(key);
            }
            else
            {
                foreach (IPAddress address in expiredAddresses)
                {
                    dictionary.Remove(address);
                }
            }
        }
        if (!emptiedKeys.IsEmpty)
        {
            foreach (long key in emptiedKeys)
            {
                entries.Remove(key);
            }
        }
        // Clears the stored time so the earlier-time guard in ScheduleExpiry drops neither the
        // rescheduling nor, once no entries remain, the schedule of entries added later.
        nextExpiryTime = null;
        // Reschedules for the earliest surviving expiry. When nothing remains, no callback is
        // pending until ScheduleExpiry is called again.
        if (nextTime.HasValue)
        {
            DateTime time2 = nextTime.GetValueOrDefault();
            ScheduleExpiry(time2);
        }
        // When nothing expired, only timings are logged; the snapshot and the subscribers are left
        // untouched.
        if (list.Count == 0)
        {
            TimeSpan elapsed = timer.Elapsed();
            logger.LogTrace(StringTable.GetPropertyName(-1584653687), expiredCount, dateTime.ToString(StringTable.GetPropertyName(-1584546882)), elapsed);
            logger.LogTrace(StringTable.GetPropertyName(-1584653779), stringBuilder.ToString());
            return;
        }
        // Applies the batch to a copy of the snapshot: Add kinds write details under their id,
        // Remove kinds delete the id, and any other kind throws ArgumentException before anything
        // is published.
        ImmutableDictionary<Guid, ChangeDetails>.Builder builder = snapshot.Value().ToBuilder();
        foreach (PendingChange change in list)
        {
            if (change.GetKind() == ChangeKind.Add)
            {
                ChangeDetails details = change.Details;
                builder[details.GetId()] = details;
            }
            else
            {
                if (change.GetKind() != ChangeKind.Remove)
                {
                    throw new ArgumentException(StringTable.GetPropertyName(-1584653792) + change.GetKind());
                }
                builder.Remove(change.GetId());
            }
        }
        TimeSpan elapsed2 = timer.Elapsed();
        logger.LogTrace(StringTable.GetPropertyName(-1584653687), expiredCount, dateTime.ToString(StringTable.GetPropertyName(-1584546882)), elapsed2);
        logger.LogTrace(StringTable.GetPropertyName(-1584653779), stringBuilder.ToString());
        // The snapshot is updated before the batch is emitted, so a subscriber reacting to the
        // batch already reads state that includes it.
        snapshot.Update(builder.ToImmutable());
        changes.OnNext(list);
    }

    /// <summary>
    /// Called by RuleSyncManager; it only queues the work onto the event loop. Once cancellation is
    /// requested, new removals are dropped.
    /// </summary>
    private void QueueRemoval(IReadOnlyList<long> rawAccessPointIds)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }
        Scheduler.Schedule(scheduler, () => RemoveAccessPoints(rawAccessPointIds));
    }

    /// <summary>
    /// Deletes the whole bucket of each listed id and records one removal per stored address; ids
    /// with no bucket are skipped. An empty or all-unknown input still publishes an unchanged
    /// snapshot and emits an empty batch.
    /// </summary>
    private void RemoveAccessPoints(IReadOnlyList<long> rawAccessPointIds)
    {
        ElapsedTimer timer = ElapsedTimer.StartNew();
        List<PendingChange> list = new List<PendingChange>();
        foreach (long rawAccessPointId in rawAccessPointIds)
        {
            string text = StringTable.GetPropertyName(-1584653614) + rawAccessPointId;
            if (entries.TryGetValue(rawAccessPointId, out var value))
            {
                foreach (KeyValuePair<IPAddress, ChangeDetails> item in value)
                {
                    item.Deconstruct(out var _, out var details);
                    list.Add(PendingChange.ForRemoval(details.GetId(), details.GetRevision(), StringTable.GetPropertyName(-1584591383), text));
                }
                entries.Remove(rawAccessPointId);
            }
        }
        // Same copy-and-apply step as the expiry scan; here the list holds only removals.
        ImmutableDictionary<Guid, ChangeDetails>.Builder builder = snapshot.Value().ToBuilder();
        foreach (PendingChange change in list)
        {
            if (change.GetKind() == ChangeKind.Add)
            {
                ChangeDetails details = change.Details;
                builder[details.GetId()] = details;
            }
            else
            {
                if (change.GetKind() != ChangeKind.Remove)
                {
                    throw new ArgumentException(StringTable.GetPropertyName(-1584653792) + change.GetKind());
                }
                builder.Remove(change.GetId());
            }
        }
        logger.LogTrace(StringTable.GetPropertyName(-1584653800), timer.Elapsed());
        snapshot.Update(builder.ToImmutable());
        changes.OnNext(list);
    }

    /// <summary>
    /// Entry point for RuleSyncManager tracking results. Like QueueRemoval, it defers the work to
    /// the event loop and drops it after cancellation.
    /// </summary>
    private void QueueTrackingOutputs(IReadOnlyList<ValueTuple<long, long, ImmutableHashSet<IPAddress>, Dictionary<IPAddress, ProbeResult2>>> trackingOutputs)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }
        Scheduler.Schedule(scheduler, () => ApplyTrackingOutputs(trackingOutputs));
    }

    /// <summary>
    /// Each tuple carries a raw id, a sequence number, the set of addresses, and probe results by
    /// address. For an existing bucket, an address in the set with a probe is upserted, and one in
    /// the set without a probe loses its stored entry. Addresses stored in the bucket but absent
    /// from the set are left alone. For example, bucket {A,B}, set {A,C}, probes {C} gives C
    /// upserted, A removed and B kept.
    /// </summary>
    private void ApplyTrackingOutputs(IReadOnlyList<ValueTuple<long, long, ImmutableHashSet<IPAddress>, Dictionary<IPAddress, ProbeResult2>>> trackingOutputs)
    {
        ElapsedTimer timer = ElapsedTimer.StartNew();
        List<PendingChange> list = new List<PendingChange>();
        ruleSyncManager.GetClock().GetUtcNow();
        // The rules snapshot is taken once, so every output in this call sees the same rules.
        ImmutableDictionary<long, BlockRule> rules = ruleSyncManager.SnapshotRules();
        foreach (ValueTuple<long, long, ImmutableHashSet<IPAddress>, Dictionary<IPAddress, ProbeResult2>> item in trackingOutputs)
        {
            long key = item.Item1;
            ChangeMarker marker = default(ChangeMarker);
            marker.Sequence = item.Item2;
            ImmutableHashSet<IPAddress> addresses = item.Item3;
            Dictionary<IPAddress, ProbeResult2> probes = item.Item4;
            BucketEntry entry = default(BucketEntry);
            entry.Key = StringTable.GetPropertyName(-1584653614) + key;
            entry.Previous = rules.GetValueOrDefault(key);
            if (!entries.TryGetValue(key, out var bucket))
            {
                // For a new id, the bucket is stored before it is filled and receives only
                // addresses that have a probe result; it stays in entries even if none match.
                bucket = (entries[key] = new Dictionary<IPAddress, ChangeDetails>());
                foreach (IPAddress address in addresses)
                {
                    // The name joins the bucket key and the address key, so one address under one
                    // raw id always produces the same name.
                    string name = entry.Key + StringTable.GetPropertyName(-1584652842) + GuidFactory.GetKey(address);
                    Guid id = guidGenerator.Generate(name).Value;
                    if (probes.TryGetValue(address, out var probe))
                    {
                        ChangeDetails details = CreateDetails(IPAddressExtensions.ToIPRange(probe.GetAddress()), id, probe, ref marker, ref entry);
                        bucket[address] = details;
                        list.Add(PendingChange.ForUpsert(details));
                    }
                }
                continue;
            }
            foreach (IPAddress address in addresses)
            {
                string name2 = entry.Key + StringTable.GetPropertyName(-1584652842) + GuidFactory.GetKey(address);
                Guid id2 = guidGenerator.Generate(name2).Value;
                if (probes.TryGetValue(address, out var probe2))
                {
                    ChangeDetails details2 = CreateDetails(IPAddressExtensions.ToIPRange(probe2.GetAddress()), id2, probe2, ref marker, ref entry);
                    bucket[address] = details2;
                    list.Add(PendingChange.ForUpsert(details2));
                    continue;
                }
                if (bucket.TryGetValue(address, out var existing))
                {
                    list.Add(PendingChange.ForRemoval(existing.GetId(), existing.GetRevision(), StringTable.GetPropertyName(-1584591383), entry.Key));
                    bucket.Remove(address);
                }
            }
        }
        // Upserts and removals from all outputs are applied together, so one snapshot update and
        // one emission cover the whole call.
        ImmutableDictionary<Guid, ChangeDetails>.Builder builder = snapshot.Value().ToBuilder();
        foreach (PendingChange change in list)
        {
            if (change.GetKind() == ChangeKind.Add)
            {
                ChangeDetails details = change.Details;
                builder[details.GetId()] = details;
            }
            else
            {
                if (change.GetKind() != ChangeKind.Remove)
                {
                    throw new ArgumentException(StringTable.GetPropertyName(-1584653792) + change.GetKind());
                }
                builder.Remove(change.GetId());
            }
        }
        logger.LogInformation(StringTable.GetPropertyName(-1584652885), timer.Elapsed(), list.Count, ObjectDumper.DumpToString(list));
        snapshot.Update(builder.ToImmutable());
        changes.OnNext(list);
    }

    /// <summary>
    /// After cancellation the queue methods stop scheduling and the event loop is disposed. If the
    /// token is already cancelled, Register runs the delegate at once.
    /// </summary>
    public void BindCancellation(CancellationToken ct)
    {
        cancellationToken = ct;
        cancellationToken.Register(delegate
        {
            logger.LogInformation(StringTable.GetPropertyName(-1584653005));
            scheduler.Dispose();
        });
    }

    [System.Runtime.CompilerServices.SpecialName]
    public IReadOnlyList<string> Names()
    {
        return names;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string SeedName()
    {
        return StringTable.GetPropertyName(-1584653508);
    }

    /// <summary>
    /// AsObservable hides the subject, so callers can subscribe to batches but cannot push them.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public IObservable<IReadOnlyList<PendingChange>> Changes()
    {
        return Observable.AsObservable(changes);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public StateObservable<ImmutableDictionary<Guid, ChangeDetails>> Snapshot()
    {
        return snapshot.AsObservable();
    }
}
