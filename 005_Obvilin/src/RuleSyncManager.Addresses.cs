using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Threading;

internal sealed partial class RuleSyncManager
{
    private const int AddressGroupSize = 512;

    /// <summary>
    /// Must be called with _syncObj held. Runs every enabled rule over the addresses, in groups,
    /// and passes the blocks found, and the earliest block end, to the registered callbacks.
    /// </summary>
    private void ProcessAddresses(ImmutableHashSet<IPAddress> addresses)
    {
        if (!Monitor.IsEntered(this._syncObj))
        {
            throw new InvalidOperationException();
        }

        if (addresses.IsEmpty)
        {
            return;
        }

        RuleGroupProcessor processor = new RuleGroupProcessor();
        processor.owner = this;
        processor.addressGroups = addresses.Chunk(AddressGroupSize).Select(group => group.ToImmutableHashSet(AddressComparer.GetInstance())).ToArray();
        processor.pendingRules = this._ruleApplicatorByRuleIdMap.Where(kvp => kvp.Value.GetCurrent() != null && kvp.Value.GetCurrent().IsEnabled()).Select(kvp => (kvp.Value.GetCurrent(), kvp.Key)).ToList();
        processor.currentTime = this._clock.GetUtcNow();
        processor.results = new List<(long ruleId, long ruleGroupId, ImmutableHashSet<IPAddress> blockedIpAddresses, Dictionary<IPAddress, ProbeResult2> newlyStartedPlaythroughs)>();
        processor.ProcessGroups();

        this._transmitNewPlaythroughs?.Invoke(processor.results);
        if (processor.nextExpiry.HasValue)
        {
            this._transmitPotentialFlooderDetectionSystemTime?.Invoke(processor.nextExpiry.Value);
        }
    }
}
