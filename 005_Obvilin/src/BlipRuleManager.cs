using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

internal sealed partial class BlipRuleManager
{
    /// <summary>
    /// Not readonly, unlike the other dependencies, but nothing in this file reassigns it after the
    /// constructor.
    /// </summary>
    private BlockDatabase _repository;
    private readonly RuleSyncManager _ruleSync;
    private readonly PeerAddressCache _peerAddressCache;
    private readonly ConnectionEvents? _connectionEvents;
    private readonly CancellationToken _cancellationToken;
    private readonly ReportWriterFactory _reportWriterFactory;
    private readonly Clock _clock;
    private readonly ConditionConverter _conditionConverter;

    private Timer? _settledTimer;
    private readonly Timer _consistentTimer;

    private readonly ObservableValue<IReadOnlyList<DetectorInfo>?> _detectors = new ObservableValue<IReadOnlyList<DetectorInfo>?>(null, null);
    private readonly TimeSpan _checkSettleInterval = TimeSpan.FromSeconds(0.8);
    private readonly TimeSpan _consistentCheckInterval = TimeSpan.FromMinutes(12d);
    private readonly TimeSpan _pollingInterval = TimeSpan.FromSeconds(3d);
    private readonly Dictionary<Guid, TaskCompletionSource<bool>> _eventCompletionSources = new Dictionary<Guid, TaskCompletionSource<bool>>();
    private readonly object _gate = new object();
    private readonly Subject<IReadOnlyList<BlipObservationRecord>> _eventQueue = new Subject<IReadOnlyList<BlipObservationRecord>>();

    public BlipRuleManager(BlockDatabase repository, RuleSyncManager ruleSync, ConditionConverter conditionConverter, PeerAddressCache peerAddressCache,
        ConnectionEvents? connectionEvents, CancellationToken cancellationToken, ReportWriterFactory reportWriterFactory, Clock clock)
    {
        _repository = repository;
        _ruleSync = ruleSync;
        _peerAddressCache = peerAddressCache;
        _connectionEvents = connectionEvents;
        // These two handlers are passed only when a connection-events source exists; without one,
        // acks and new detectors never arrive this way and Refresh falls back to timers.
        _connectionEvents?.SetServiceCompletionSource(AwaitRuleAck);
        _connectionEvents?.SetDetectorHandler(OnDetectorAdded);
        _conditionConverter = conditionConverter;
        // Hands this manager to the converter and, when events are present, registers them as a
        // data sink so converted data reaches the same connection.
        conditionConverter.SetRuleManager(this);
        if (_connectionEvents != null)
        {
            conditionConverter.AddDataSink(_connectionEvents);
        }
        _cancellationToken = cancellationToken;
        _reportWriterFactory = reportWriterFactory;
        _clock = clock;
        // Created stopped (infinite due time and period); ScheduleNextConsistentCheck arms it
        // later as a one-shot.
        _consistentTimer = new Timer(OnConsistencyTimer, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // Stops both timers once the token is cancelled; if the token is already cancelled,
        // Register runs Dispose at once, before _settledTimer exists.
        _cancellationToken.Register(Dispose);
    }

    public ConditionConverter GetDetectorRegistry()
    {
        return _conditionConverter;
    }

    /// <summary>
    /// Order matters here: field identifiers are registered with the repository before the detector
    /// joins the registry, and its entries are loaded last.
    /// </summary>
    private void OnDetectorAdded(NamePair names, Detector detector)
    {
        _repository.RegisterDetectorFields(ImmutableList<(NamePair, IReadOnlyList<string>)>.Empty.Add((names, detector.GetFields().Select(f => f.GetIdentifier()).ToArray())));
        GetDetectorRegistry().AddDetector(detector);
        _repository.LoadEntries(new[] { detector });
    }

    public PeerAddressCache GetDataSource()
    {
        return _peerAddressCache;
    }

    public StateObservable<IReadOnlyList<DetectorInfo>?> DetectorInfos => _detectors.AsObservable();

    /// <summary>
    /// Reloads detectors, publishes their descriptions, writes a report, then sets up either
    /// ack-driven or timer-driven observation checks. Does nothing after cancellation.
    /// </summary>
    public void Refresh()
    {
        if (_cancellationToken.IsCancellationRequested) return;
        GetDetectorRegistry().LoadFrom(_repository);

        // Subscribers to DetectorInfos see the new list before the report is written.
        _detectors.Update(GetDetectorRegistry().GetDetectors().Select(ToDetectorInfo).ToArray());
        var writer = _reportWriterFactory.CreateWriter();
        writer.WriteField(StringTable.GetPropertyName(-1584649080), string.Empty, DefaultCalendar.GetFirstEntry().Describe(), StringTable.GetPropertyName(-1584582064));
        writer.WriteField(StringTable.GetPropertyName(-1584649080), string.Empty, DefaultCalendar.GetFourthEntry().Describe(), StringTable.GetPropertyName(-1584582078));
        writer.WriteField(StringTable.GetPropertyName(-1584649080), string.Empty, DefaultCalendar.GetSecondEntry().Describe(), StringTable.GetPropertyName(-1584648598));
        writer.WriteField(StringTable.GetPropertyName(-1584649080), string.Empty, DefaultCalendar.GetThirdEntry().Describe(), StringTable.GetPropertyName(-1584581028));
        writer.WriteField(StringTable.GetPropertyName(-1584649080), string.Empty, DefaultCalendar.GetFifthEntry().Describe(), StringTable.GetPropertyName(-1584646066));

        // The report lists each detector, then its fields, then each group followed by that
        // group's values, all under the same section key.
        foreach (var detector in GetDetectorRegistry().GetDetectors())
        {
            var detectorName = detector.GetNames().GetFirst();
            writer.WriteDetector(StringTable.GetPropertyName(-1584649080), detectorName, detector.GetNames().GetSecond());
            foreach (var field in detector.GetFields())
            {
                writer.WriteField(StringTable.GetPropertyName(-1584649080), detectorName, field.GetIdentifier(), field.GetDefaultText());
            }
            foreach (var group in detector.GetGroups())
            {
                writer.WriteGroup(StringTable.GetPropertyName(-1584649080), detectorName, group.GetIdentifier(), group.GetDefault());
                foreach (var val in group.GetValues())
                {
                    writer.WriteGroupValue(StringTable.GetPropertyName(-1584649080), detectorName, group.GetIdentifier(), val.GetIdentifier(), val.GetDescription());
                }
            }
        }
        writer.WriteSetting(StringTable.GetPropertyName(-1584649080), StringTable.GetPropertyName(-1584648587), StringTable.GetPropertyName(-1584648661));
        // Nothing written above is kept unless Commit runs.
        writer.Commit();

        // With a connection-events source, every ack request gets its own completion source and an
        // immediate check; the early return means no timers are ever started in this mode.
        var ackRequests = _connectionEvents?.GetAckRequests();
        if (ackRequests != null)
        {
            var subscription = ackRequests.Subscribe(operationId =>
            {
                lock (_gate)
                {
                    // RunContinuationsAsynchronously keeps awaiters of AwaitRuleAck from running
                    // inline on the thread that completes the ack while _gate is held.
                    var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // A repeated operation id replaces the earlier pending source, which then
                    // never completes.
                    _eventCompletionSources[operationId] = completionSource;
                }
                CheckForObservations(operationId);
            });
            _cancellationToken.Register(subscription.Dispose);
            return;
        }

        // Polling mode: the settle timer is one-shot and re-armed after every check, so checks
        // never overlap.
        _settledTimer = new Timer(OnRefreshTimer, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        ScheduleNextSettledCheck();
        // The first consistency check runs after _pollingInterval (3 s), not after the 12 minute
        // _consistentCheckInterval.
        ScheduleNextConsistentCheck(_pollingInterval);
    }

    /// <summary>
    /// Group summaries are sent before the rules so rules can refer to groups already known.
    /// </summary>
    public void PublishRules(bool calledWhenConfigurationReceived)
    {
        var rules = _repository.GetRecordPairs(GetDetectorRegistry());
        var ruleGroups = _repository.GetSummaries(GetDetectorRegistry());
        _ruleSync.UpdateRuleGroups(ruleGroups);
        // Keyed by the pair's second item; a duplicate key makes ToImmutableDictionary throw.
        _ruleSync.ApplyRules(rules.ToImmutableDictionary(r => r.Item2, r => r.Item1), calledWhenConfigurationReceived);
    }

    public void OnRefreshTimer(object? _)
    {
        CheckForObservations(null);
    }

    public IObservable<IReadOnlyList<BlipObservationRecord>> GetRuleChanges()
    {
        return _eventQueue;
    }

    /// <summary>
    /// operationId is null for timer-driven checks and set for ack-driven ones.
    /// </summary>
    private void CheckForObservations(Guid? operationId)
    {
        if (_cancellationToken.IsCancellationRequested) return;

        // Takes and clears the pending events and addresses together, so each batch is handled
        // once.
        var (events, addresses) = GetDetectorRegistry().GetObservationBuffer().TakePending();
        if (events.Count > 0)
        {
            var registeredEvents = _ruleSync.RegisterRules(events);
            _ruleSync.RecordBatch(registeredEvents, null);
            // Flushing carries the operation id; when there are no events the ack is completed
            // directly below instead.
            _ruleSync.FlushBatches(operationId);
            _eventQueue.OnNext(events);
            GetDetectorRegistry().GetAddressFilter().AddAddresses(addresses);
        }
        else
        {
            // No events means nothing to flush, so the waiting caller is released here.
            CompleteAck(operationId);
        }

        // Has no effect in ack mode, where _connectionEvents is set.
        ScheduleNextSettledCheck();
    }

    /// <summary>
    /// A null id or one with no pending source is ignored.
    /// </summary>
    internal void CompleteAck(Guid? operationId)
    {
        if (!operationId.HasValue) return;

        lock (_gate)
        {
            if (_eventCompletionSources.TryGetValue(operationId.Value, out var completionSource))
            {
                completionSource.TrySetResult(true);
            }
        }
    }

    /// <summary>
    /// Each id can be awaited only once: the source is removed here, so a second call gets a
    /// faulted task.
    /// </summary>
    internal Task AwaitRuleAck(Guid operationId)
    {
        TaskCompletionSource<bool>? completionSource;

        lock (_gate)
        {
            if (!_eventCompletionSources.TryGetValue(operationId, out completionSource))
            {
                // Returns a faulted task instead of throwing, so callers see the failure only when
                // they await.
                return Task.FromException(new Exception(StringTable.GetPropertyName(-1584648696) + operationId.ToString() + StringTable.GetPropertyName(-1584648674)));
            }

            // Removed before completion; CompleteAck on this id afterwards does nothing, but the
            // returned task still completes if the source was completed first.
            _eventCompletionSources.Remove(operationId);
        }

        return completionSource.Task;
    }

    private void ScheduleNextSettledCheck()
    {
        if (_connectionEvents != null) return;

        // Copied to a local so a null check and Change use the same instance.
        var timer = _settledTimer;
        if (timer != null && !_cancellationToken.IsCancellationRequested)
        {
            timer.Change(_checkSettleInterval, Timeout.InfiniteTimeSpan);
        }
    }

    private void ScheduleNextConsistentCheck(TimeSpan pollingInterval)
    {
        if (_connectionEvents != null) return;

        if (!_cancellationToken.IsCancellationRequested)
        {
            _consistentTimer.Change(pollingInterval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Returns range plus post-block duration of the stored rule, or zero when no rule has that id.
    /// Example: 10 min range and 30 min duration give 40 min.
    /// </summary>
    private TimeSpan GetRangeTimeForRuleAndDetector(Guid ruleID)
    {
        // FirstOrDefault on a tuple list yields a default tuple, so Item1 is null when nothing
        // matches.
        var ruleInRepo = _repository.GetRecordPairs(GetDetectorRegistry()).FirstOrDefault(r => r.Item1.GetRuleId() == ruleID);
        if (ruleInRepo.Item1 != null)
        {
            return ruleInRepo.Item1.GetEventWindow() + ruleInRepo.Item1.GetBlockDuration();
        }
        return TimeSpan.Zero;
    }

    private string FormatNow()
    {
        return _clock.GetNow().ToString(StringTable.GetPropertyName(-1584546882));
    }

    /// <summary>
    /// Minutes from the message become TimeSpans; the share flag is stored inverted from
    /// PreventShare.
    /// </summary>
    public void SetRule(BlipSetRuleMessageToService args)
    {
        var rule = new BlockRule(
            args.RuleID,
            args.Enabled,
            args.RuleName,
            TimeSpan.FromMinutes(args.RangeMinutes),
            args.Count,
            TimeSpan.FromMinutes(args.BlockDurationMinutes),
            Rule.FromNode(args.ConditionComponent, GetDetectorRegistry()),
            (ResetMode)args.RuleResetOnSuccessMode,
            args.RuleGroupID,
            args.Priority,
            !args.PreventShare);

        // Read before saving, so the logged range reflects the rule as it was before this change.
        var previouslyTrackedTimeFromDetector = GetRangeTimeForRuleAndDetector(args.RuleID);
        _repository.SaveRecord(rule);
        PublishRules(false);

        _repository.RecordBlockedRange(StringTable.GetPropertyName(-1584544607), previouslyTrackedTimeFromDetector, StringTable.GetPropertyName(-1584651808) + args.RuleID.ToString() + StringTable.GetPropertyName(-1584573042) + FormatNow(), _clock);
    }

    public void DeleteRule(BlipDeleteRuleMessageToService args)
    {
        // Must run before the rule is removed, or the lookup returns zero.
        var previouslyTrackedTimeFromDetector = GetRangeTimeForRuleAndDetector(args.RuleID);
        _repository.ExpireRule(args.RuleID, _clock);
        PublishRules(false);

        _repository.RecordBlockedRange(StringTable.GetPropertyName(-1584544607), previouslyTrackedTimeFromDetector, StringTable.GetPropertyName(-1584651792) + args.RuleID.ToString() + StringTable.GetPropertyName(-1584573042) + FormatNow(), _clock);
    }

    /// <summary>
    /// Swaps, group operations and moves record TimeSpan.Zero, since no tracked range changes.
    /// </summary>
    public void SwapRules(BlipSwapRulesMessageToService args)
    {
        _repository.SwapRulePriorities(args.FirstRuleID, args.SecondRuleID);
        PublishRules(false);
        _repository.RecordBlockedRange(StringTable.GetPropertyName(-1584544607), TimeSpan.Zero, StringTable.GetPropertyName(-1584651811) + args.FirstRuleID.ToString() + StringTable.GetPropertyName(-1584651857) + args.SecondRuleID.ToString() + StringTable.GetPropertyName(-1584573042) + FormatNow(), _clock);
    }

    /// <summary>
    /// Group changes are published but, unlike rule changes, not written to the blocked-range
    /// record.
    /// </summary>
    public void AddRuleGroup(BlipAddRuleGroupMessageToService args)
    {
        _repository.InsertRuleGroup(args.RuleGroupID, args.Name, args.Priority);
        PublishRules(false);
    }

    public void SwapRuleGroups(BlipSwapRuleGroupsMessageToService args)
    {
        _repository.SwapRuleGroups(args.FirstRuleGroupID, args.SecondRuleGroupID);
        PublishRules(false);
    }

    public void RenameRuleGroup(BlipRenameRuleGroupMessageToService args)
    {
        _repository.RenameRuleGroup(args.RuleGroupID, args.Name);
        PublishRules(false);
    }

    /// <summary>
    /// An absolute reference moves the rule to the top or bottom of the target group; an anchored
    /// one places it above or below the reference rule.
    /// </summary>
    public void MoveRule(BlipMoveRuleMessageToService args)
    {
        string eventRepoIdentifier = string.Empty;
        switch (args.MoveReference)
        {
            case BlipMoveToAbsoluteReference blipMoveToAbsoluteReference:
                _repository.ShiftRulePriority(args.RuleID, args.NewRuleGroupID, blipMoveToAbsoluteReference.ToTop);
                eventRepoIdentifier = StringTable.GetPropertyName(-1584651870) + args.RuleID.ToString() + StringTable.GetPropertyName(-1584651891)
                    + (blipMoveToAbsoluteReference.ToTop ? StringTable.GetPropertyName(-1584651883) : StringTable.GetPropertyName(-1584651898))
                    + StringTable.GetPropertyName(-1584651921) + args.NewRuleGroupID.ToString() + StringTable.GetPropertyName(-1584573042) + FormatNow();
                break;
            case BlipMoveToAnchoredReference blipMoveToAnchoredReference:
                _repository.SwapRulePriority(args.RuleID, args.NewRuleGroupID, blipMoveToAnchoredReference.Above, blipMoveToAnchoredReference.ReferenceID);
                eventRepoIdentifier = StringTable.GetPropertyName(-1584651870) + args.RuleID.ToString() + StringTable.GetPropertyName(-1584573042)
                    + (blipMoveToAnchoredReference.Above ? StringTable.GetPropertyName(-1584651916) : StringTable.GetPropertyName(-1584651936))
                    + StringTable.GetPropertyName(-1584573042) + blipMoveToAnchoredReference.ReferenceID.ToString()
                    + StringTable.GetPropertyName(-1584651960) + args.NewRuleGroupID.ToString() + StringTable.GetPropertyName(-1584573042) + FormatNow();
                break;
            default:
                // Any other reference type is rejected before anything is published.
                throw new ArgumentOutOfRangeException();
        }
        PublishRules(false);
        _repository.RecordBlockedRange(StringTable.GetPropertyName(-1584544607), TimeSpan.Zero, eventRepoIdentifier, _clock);
    }

    public void MoveRuleGroup(BlipMoveRuleGroupMessageToService args)
    {
        string eventRepoIdentifier = string.Empty;
        switch (args.MoveReference)
        {
            case BlipMoveToAbsoluteReference blipMoveToAbsoluteReference:
                _repository.ShiftRuleGroupPriority(args.RuleGroupID, blipMoveToAbsoluteReference.ToTop);
                eventRepoIdentifier = StringTable.GetPropertyName(-1584651939) + args.RuleGroupID.ToString() + StringTable.GetPropertyName(-1584651891)
                    + (blipMoveToAbsoluteReference.ToTop ? StringTable.GetPropertyName(-1584651883) : StringTable.GetPropertyName(-1584651898))
                    + StringTable.GetPropertyName(-1584573042) + FormatNow();
                break;
            case BlipMoveToAnchoredReference blipMoveToAnchoredReference:
                _repository.ShiftRulePriorityRelative(args.RuleGroupID, blipMoveToAnchoredReference.Above, blipMoveToAnchoredReference.ReferenceID);
                eventRepoIdentifier = StringTable.GetPropertyName(-1584651939) + args.RuleGroupID.ToString() + StringTable.GetPropertyName(-1584573042)
                    + (blipMoveToAnchoredReference.Above ? StringTable.GetPropertyName(-1584651916) : StringTable.GetPropertyName(-1584651936))
                    + StringTable.GetPropertyName(-1584573042) + blipMoveToAnchoredReference.ReferenceID.ToString()
                    + StringTable.GetPropertyName(-1584573042) + FormatNow();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        PublishRules(false);
        _repository.RecordBlockedRange(StringTable.GetPropertyName(-1584544607), TimeSpan.Zero, eventRepoIdentifier, _clock);
    }

    public void DeleteRuleGroup(BlipDeleteRuleGroupMessageToService args)
    {
        _repository.DeleteEmptyRuleGroup(args.RuleGroupID);
        PublishRules(false);
    }

    /// <summary>
    /// Stops both timers; reached through the cancellation token registration.
    /// </summary>
    private void Dispose()
    {
        _settledTimer?.Dispose();
        _consistentTimer.Dispose();
    }

    private static DetectorInfo ToDetectorInfo(Detector detector)
    {
        return new DetectorInfo(
            detector.GetNames().GetFirst(),
            detector.GetFields()
                .Select(field => new DetectorExtraFieldInfo(field.GetIdentifier(), field.GetValueType().ToString(), field.IsOptional(), field.GetDisplayKind().ToString(), field.Description))
                .ToImmutableDictionary(info => info.Identifier),
            detector.GetGroups()
                .Select(ToEnumeratedValueGroup)
                .ToImmutableDictionary(group => group.Identifier));
    }

    /// <summary>
    /// Each value's position in the group, written in invariant culture, becomes its enumerated
    /// value. Example: the third value maps to "2". Duplicate identifiers make
    /// ToImmutableDictionary throw.
    /// </summary>
    private static EnumeratedValueGroup ToEnumeratedValueGroup(ConfigGroup group)
    {
        return new EnumeratedValueGroup(
            group.GetIdentifier(),
            group.GetValues()
                .Select((value, index) => (value, index))
                .ToImmutableDictionary(
                    pair => pair.value.GetIdentifier(),
                    pair => new EnumeratedValue(pair.value.GetIdentifier(), pair.index.ToString(CultureInfo.InvariantCulture))));
    }
}
