using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Common;

internal sealed partial class PeerAddressCache
{
    string ClientRule.GetName() => SeedName();

    string ClientRule.PardonKey => Origin;

    IReadOnlyList<string> ClientRule.GetUnsyncedPardons(IReadOnlyList<string> known) => FilterNames(known);

    IEnumerable<string> ClientRule.GetActiveAddresses() => Snapshot().Value().Values.Select(details => details.GetRange().ToString());

    IObservable<IReadOnlyList<PendingChange>> ClientRule.ObserveRecommendations() => Changes();

    /// <summary>
    /// A rule match as a block recommendation: until the match's block end, with the matched
    /// observations as its condition, the rule group's order as its priority and the earliest
    /// matched observation as its first impulse.
    /// </summary>
    private ChangeDetails CreateDetails(IPRange range, Guid id, ProbeResult2 probe, ref ChangeMarker marker, ref BucketEntry entry)
    {
        CacheItem reason = new CacheItem(entry.Key, new Dictionary<string, string>(), probe.GetHops(), probe.GetStartTime(), probe.GetCapturedAt(), probe.GetEndTime());
        return new ChangeDetails(id, range, Origin, entry.Key, entry.Previous?.GetName(), probe.ToString(), probe.GetEndTime(), reason, marker.Sequence, probe.GetCapturedAt());
    }
}
