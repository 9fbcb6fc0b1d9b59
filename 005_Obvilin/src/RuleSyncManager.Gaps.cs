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

    /// <summary>
    /// Takes the stored rules: new ones get a slot, missing ones are marked deleted, the others are
    /// staged or committed by revision; then the staged changes are applied and the rules published to
    /// the hosted settings. On the pass made when the configuration is received, rules are only saved
    /// and blocks evaluated once.
    /// </summary>
    internal void ApplyRules(ImmutableDictionary<long, BlockRule> rules, bool calledWhenConfigurationReceived)
    {
        lock (this._syncObj)
        {
            RuleStateStore store = new RuleStateStore();
            store.RuleStates = this._ruleApplicatorByRuleIdMap;
            store.RuleDefinitions = rules;
            long[] added = rules.Keys.Where(id => !store.RuleStates.ContainsKey(id)).ToArray();
            long[] kept = rules.Keys.Where(id => store.RuleStates.ContainsKey(id)).ToArray();
            long[] deleted = store.RuleStates.Keys.Where(id => !rules.ContainsKey(id)).ToArray();
            store.MarkRulesDeleted(deleted);
            store.PromoteRules(kept);
            store.AddRules(added);
            this._ruleApplicatorByRuleIdMap = store.RuleStates;
            this.RuleApplicatorLoopCore(calledWhenConfigurationReceived);
            this._settingsConfigurationRoot.Rules.ReplaceEntireContents(this.SnapshotRules().ToDictionary(entry => entry.Value.GetGuid(), ToRuleInfo));
        }
    }
}
