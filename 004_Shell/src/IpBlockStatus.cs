using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Obvilin.BlipData.Common;
using Obvilin.Common;
using Obvilin.Service.Shared;

#nullable enable


public sealed partial class IpBlockStatus : INotifyPropertyChanged
{
    private string? countryCode;

    private readonly IReadOnlyList<BlipObservation>? blockConditionsWithContextData;
    private readonly Dictionary<long, ContextObservationInfo>? contextObservationsByIdentifier;
    private readonly IObservationService profileVisitor;
    private readonly bool hasExpired;
    private readonly long continuousID;
    private readonly bool containsGlobalBlocklist;
    private readonly bool containsSharedBlocklist;
    private readonly bool containsSharedBlock;
    private readonly string baseTZID;
    /// <summary>
    /// Counts how often LoadFromContextObservations re-subscribes after finding no country code. It
    /// is capped at 8 so the retries cannot go on forever.
    /// </summary>
    private byte observationRetryCount;

    private readonly IReadOnlyList<BlockConditionBase> wrapperForms;

    private readonly bool solelyLocalBlockList;
    private readonly bool solelyGlobalBlockList;
    private readonly bool solelyRule;
    private readonly bool solelyRuleOrMirrored;

    private readonly IReadOnlyList<SourceInfo> blockConditionInfo;
    private readonly IReadOnlyList<ConfigEntry> blockConditionExtraInfos;

    private readonly string fromRule;
    private readonly bool wasMirrored;

    private readonly ImmutableHashSet<Guid> mirroredSourceBlockIDs;
    private readonly ImmutableHashSet<Guid> submittedSourceBlockIDs;

    private readonly bool isFromSharedIPList;
    private readonly bool isFromLocalIPList;
    private readonly string fromBlocklist;

    private OptionalTime? triggeredAsTimestamp;

    public event PropertyChangedEventHandler? PropertyChanged;

    public IpBlockStatus(ContinuousBlockInfo blockInfo, string baseTZID, IObservationService profileVisitor)
        : this(new BlockInfoAdapter(blockInfo), baseTZID, profileVisitor)
    {
    }

    /// <summary>
    /// This constructor is used when the observations come with the lookup. They are indexed by
    /// observation ID so they are found locally before profileVisitor is queried.
    /// </summary>
    public IpBlockStatus
        (BlipLookupContinuousBlockInfo blockInfo,
        string baseTZID,
        IObservationService profileVisitor,
        IReadOnlyList<BlipObservation> blockConditionsWithContextData)
        : this(new BlockInfoAdapter(blockInfo), baseTZID, profileVisitor)
    {
        this.blockConditionsWithContextData = blockConditionsWithContextData;
        // Entries without an ObservationID are dropped. Several entries with the same ID collapse
        // into one key, so ToDictionary cannot throw on duplicates.
        this.contextObservationsByIdentifier = blockConditionsWithContextData
            .Where(x => x.ObservationID.HasValue)
            .GroupBy(x => x.ObservationID!.Value)
            .ToDictionary(
                keySelector: x => x.Key,
                elementSelector: x =>
                {
                    // Only the first entry of each ID group is kept. Later duplicates with
                    // different country or time are ignored.
                    var firstItem = x.First();
                    return new ContextObservationInfo(
                        x.Key,
                        firstItem.ObservationTypeIdentifier,
                        firstItem.CountryCode,
                        firstItem.TimestampUTC,
                        firstItem.Success,
                        firstItem.Username,
                        firstItem.IPAddress);
                });
    }

    /// <summary>
    /// Shared by both public constructors. The wrapped block info is read once here, and every
    /// derived field is fixed except CountryCode and TriggeredAsStatus.
    /// </summary>
    private IpBlockStatus(
        BlockInfoAdapter blockInfo,
        string baseTZID,
        IObservationService profileVisitor)
    {
        this.profileVisitor = profileVisitor;
        this.baseTZID = baseTZID;

        this.IPRange = IPRange.ParseOrNull(blockInfo.QueriedIP);

        this.continuousID = blockInfo.GetContinuousId();
        DateTime? endedTimestamp = blockInfo.GetEnded();
        this.hasExpired = endedTimestamp.HasValue;

        DateTime expiresTimestamp = blockInfo.GetExpires();
        // The comparison is inclusive: an expiry exactly at the threshold counts as reaching it.
        // This only matters when the block has no global or local blocklist condition (see the
        // Expires selection below).
        bool expiresAtThreshold = expiresTimestamp >= FarFuture.GetFarFutureDate();

        byte[]? blockConditionData = blockInfo.GetBlockConditionData();
        this.blockConditionInfo = blockConditionData is null
            ? Array.Empty<SourceInfo>()
            : ConditionFactory.CreateConditions(blockConditionData);
        byte[]? extraInfoData = blockInfo.GetContextExtraInfoData();
        this.blockConditionExtraInfos = extraInfoData is null
            ? Array.Empty<ConfigEntry>()
            : NdSerialization.Deserialize(extraInfoData);

        // Holds the distinct sources, so uniqueConditionCount is the number of source kinds, not
        // of conditions. For example, three rule conditions give a count of 1.
        var blockConditionsForTesting = BlockConditions
            .Select(x => x.Source)
            .ToImmutableHashSet();

        int uniqueConditionCount = blockConditionsForTesting.Count;
        this.solelyRule = uniqueConditionCount is 1
            && blockConditionsForTesting.Contains(StringTable.Lookup(-274353209));
        // True when there are no conditions at all: a count of 0 passes and Any returns false. The
        // "Solely" flags above and below are false in that case.
        this.solelyRuleOrMirrored = uniqueConditionCount <= 2
            && !blockConditionsForTesting.Any(x => x != StringTable.Lookup(-274353209) && x != StringTable.Lookup(-274353204));
        this.solelyLocalBlockList = uniqueConditionCount is 1
            && blockConditionsForTesting.Contains(StringTable.Lookup(-274378912));
        this.solelyGlobalBlockList = uniqueConditionCount is 1
            && blockConditionsForTesting.Contains(StringTable.Lookup(-274378855));
        this.containsSharedBlocklist = false;
        this.containsSharedBlock = false;
        this.containsGlobalBlocklist = blockConditionsForTesting.Contains(StringTable.Lookup(-274378855));

        string? listCountryCode = null;
        string? cc = blockInfo.GetCountryCode();
        bool hadMissingInfo = false;
        bool hasRuleConditions = false;
        this.mirroredSourceBlockIDs = ImmutableHashSet<Guid>.Empty;
        this.submittedSourceBlockIDs = ImmutableHashSet<Guid>.Empty;

        // Collects one wrapper per condition that carries its required keys. Conditions of a known
        // source that lack a required key get no wrapper, while unknown sources always get a
        // BasicCondition.
        var conditionEntries = new List<BlockConditionBase>(this.BlockConditions.Count);
        var timestampsFound = ImmutableSortedSet<DateTime>.Empty;

        foreach (var condition in this.BlockConditions)
        {
            if (condition.Source == StringTable.Lookup(-274353209))
            {
                var blocklistName = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378831));
                if (blocklistName is not null)
                {
                    var timestampText = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378846));
                    if (timestampText is not null)
                    {
                        Guid? expansionKVPKey = null;
                        var expansionKVPValue = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378791));
                        if (expansionKVPValue is not null)
                        {
                            // The extra info is matched on source, target and key together. A
                            // Value that does not parse as a Guid leaves SharedBlockId null and
                            // adds nothing to SubmittedSourceBlockIDs.
                            var extraInfo = this.BlockConditionExtraInfos.FirstOrDefault(x =>
                                x.Source == condition.Source
                                && x.Target == expansionKVPValue
                                && x.Key == StringTable.Lookup(-274353176));
                            if (extraInfo is not null && Guid.TryParse(extraInfo.Value, out var guid))
                            {
                                expansionKVPKey = guid;
                                this.submittedSourceBlockIDs = this.SubmittedSourceBlockIDs.Add(guid);
                            }
                        }

                        conditionEntries.Add(new BlocklistCondition(
                            condition,
                            blocklistName,
                            DateTimeHelpers.ParseUtc(timestampText),
                            expansionKVPKey));
                        hasRuleConditions = true;

                        // Any single observation missing from both the local index and the service
                        // marks the block for a deferred reload.
                        foreach (long observationId in condition.Offsets)
                        {
                            if (FindContextObservation(observationId) is null
                                && profileVisitor.FindContextObservation(observationId) is null)
                            {
                                hadMissingInfo = true;
                            }
                        }
                    }
                }
            }
            else if (condition.Source == StringTable.Lookup(-274378912))
            {
                var listID = DictionaryValueExtensions.GetGuid(condition, StringTable.Lookup(-274378758));
                if (listID.HasValue)
                {
                    var entryID = DictionaryValueExtensions.GetGuid(condition, StringTable.Lookup(-274378776));
                    if (entryID.HasValue)
                    {
                        var actionStr = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274379263));
                        string subject = IpOverrideFormatter.Normalize(DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274347172)));
                        // Several list conditions overwrite this value, so the last one in the
                        // list wins. It is used only when no block-level or mirrored country code
                        // exists.
                        listCountryCode = subject;
                        var blockListName = profileVisitor.FindIPList(listID.Value, IPListType.Blocklist)?.GetDisplayName();
                        var entryType = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274347933));
                        // An entry type equal to the looked-up value marks a shared list and null
                        // marks a local list. Any other value sets neither flag.
                        if (entryType == StringTable.Lookup(-274344632))
                        {
                            this.isFromSharedIPList = true;
                            this.containsSharedBlocklist = true;
                        }
                        else if (entryType is null)
                        {
                            this.isFromLocalIPList = true;
                        }

                        conditionEntries.Add(new SharedIpListCondition(
                            condition,
                            blockListName,
                            actionStr,
                            entryID.Value,
                            listID.Value,
                            subject,
                            entryType));
                    }
                }
            }
            else if (condition.Source == StringTable.Lookup(-274378855))
            {
                var timestampText = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274379206));
                if (timestampText is not null)
                {
                    var score = DictionaryValueExtensions.GetInt(condition, StringTable.Lookup(-274348902));
                    var numberOfCustomers = DictionaryValueExtensions.GetInt(condition, StringTable.Lookup(-274379223));
                    var numberOfServers = DictionaryValueExtensions.GetInt(condition, StringTable.Lookup(-274379170));
                    var numberOfBlocks = DictionaryValueExtensions.GetInt(condition, StringTable.Lookup(-274379187));
                    var hostname = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274348853));
                    string hostCountryCode = IpOverrideFormatter.Normalize(DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274347172)));
                    listCountryCode = hostCountryCode;
                    conditionEntries.Add(new DnsHostCondition(
                        condition,
                        hostname,
                        score,
                        numberOfCustomers,
                        numberOfServers,
                        numberOfBlocks,
                        hostCountryCode,
                        DateTimeHelpers.ParseUtc(timestampText)));
                }
            }
            else if (condition.Source == StringTable.Lookup(-274353204))
            {
                var sourceWas = DictionaryValueExtensions.GetGuid(condition, StringTable.Lookup(-274379139));
                if (sourceWas.HasValue)
                {
                    var submissionTime = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274379154));
                    if (submissionTime is not null)
                    {
                        var submissionTimeParsed = DateTimeHelpers.ParseUtc(submissionTime);
                        // The set is sorted, so the earliest submission time is at index 0 when
                        // the start time is later picked from it.
                        timestampsFound = timestampsFound.Add(submissionTimeParsed);

                        var mirroredCountry = DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378831));
                        var mirrorWasBlockID = DictionaryValueExtensions.GetGuid(condition, StringTable.Lookup(-274379110));
                        if (mirrorWasBlockID.HasValue)
                        {
                            this.mirroredSourceBlockIDs = this.MirroredSourceBlockIDs.Add(mirrorWasBlockID.Value);
                        }

                        conditionEntries.Add(new MirroredBlockCondition(
                            condition,
                            sourceWas.Value,
                            submissionTimeParsed,
                            mirroredCountry,
                            mirrorWasBlockID));
                        this.wasMirrored = true;
                        this.containsSharedBlock = true;
                    }
                }

                // This runs even when the source ID or submission time is missing. It replaces the
                // block's own country code, so the last mirrored condition decides CountryCode
                // unless normalization yields null.
                cc = IpOverrideFormatter.Normalize(DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274347172)));
            }
            else
            {
                conditionEntries.Add(new BasicCondition(condition));
            }
        }

        // Precedence: block or mirrored code first, then the code from a list or host condition,
        // then a fixed fallback text.
        if (cc is not null)
        {
            CountryCode = IpOverrideFormatter.Normalize(cc);
        }
        else if (listCountryCode is not null)
        {
            CountryCode = listCountryCode;
        }
        else CountryCode = StringTable.Lookup(-274379132);

        // With rule conditions and all observations available, the country and time are loaded at
        // once. Otherwise loading waits for the service callback and the "MayBeUnloaded" flags
        // tell the view the values may still change.
        if (hasRuleConditions)
        {
            if (hadMissingInfo)
            {
                profileVisitor.Subscribe(() => LoadFromContextObservations());
                this.ObservationTimeMayBeUnloaded = true;
                this.CountryCodeMayBeUnloaded = true;
            }
            else LoadFromContextObservations();
        }

        var startedTimestamp = blockInfo.GetStarted();
        // The block's own start time wins. Only without it is the earliest mirrored submission
        // time used.
        if (startedTimestamp.HasValue)
        {
            this.triggeredAsTimestamp = new OptionalTime(new ZonedTimestamp(startedTimestamp.Value, baseTZID));
        }
        else if (timestampsFound.Count > 0)
        {
            var triggeredTimestamp = timestampsFound[0];
            this.triggeredAsTimestamp = new OptionalTime(new ZonedTimestamp(triggeredTimestamp, baseTZID));
        }

        // This reads the same value again. hasExpired and IsEnded are both derived from GetEnded.
        endedTimestamp = blockInfo.GetEnded();
        if (endedTimestamp.HasValue)
        {
            this.Ended = new OptionalTime(new ZonedTimestamp(endedTimestamp.Value, baseTZID));
            this.EndedAsStatus = new OptionalTime(new ZonedTimestamp(endedTimestamp.Value, baseTZID));
            this.IsEnded = true;
            // Ended blocks are drawn dimmed at 0.8 opacity, and active blocks at full opacity.
            this.OpacityDimmedWhenEnded = 0.8;
        }
        else
        {
            this.EndedAsStatus = new OptionalTime(StringTable.Lookup(-274379085));
            this.IsEnded = false;
            this.OpacityDimmedWhenEnded = 1;
        }

        // The order matters: a global blocklist condition decides the expiry text before a local
        // list does. Only when neither is present do the threshold check or the real expiry time
        // apply.
        if (blockConditionsForTesting.Contains(StringTable.Lookup(-274378855)))
        {
            this.Expires = new OptionalTime(StringTable.Lookup(-274379075));
            this.ExpiresLongForm = new OptionalTime(StringTable.Lookup(-274379100));
        }
        else if (blockConditionsForTesting.Contains(StringTable.Lookup(-274378912)))
        {
            this.Expires = new OptionalTime(StringTable.Lookup(-274379015));
            this.ExpiresLongForm = new OptionalTime(StringTable.Lookup(-274379040));
        }
        else if (expiresAtThreshold)
        {
            this.Expires = new OptionalTime(StringTable.Lookup(-274380530));
            this.ExpiresLongForm = new OptionalTime(StringTable.Lookup(-274380530));
        }
        else
        {
            this.Expires = new OptionalTime(new ZonedTimestamp(blockInfo.GetExpires(), baseTZID));
            this.ExpiresLongForm = Expires;
        }

        this.wrapperForms = conditionEntries;
        bool containsLocalBlocklist = blockConditionsForTesting.Contains(StringTable.Lookup(-274378912));
        // Rule names are joined without removing duplicates, unlike the blocklist names below.
        this.fromRule = blockConditionsForTesting.Contains(StringTable.Lookup(-274353209))
            ? string.Join(StringTable.Lookup(-274365808),
                    conditionEntries.OfType<BlocklistCondition>()
                    .Select(x => x.BlocklistName))
            : string.Empty;
        // Display names are de-duplicated, so two entries of the same list show its name once. An
        // unresolved list name falls back to a fixed text.
        this.fromBlocklist = containsLocalBlocklist
            ? string.Join(StringTable.Lookup(-274365808),
                    conditionEntries.OfType<SharedIpListCondition>()
                    .Select(x => x.DisplayName)
                    .Distinct())
            : string.Empty;
    }

    public bool HasExpired { get { return hasExpired; } }

    public long ContinuousID { get { return continuousID; } }

    /// <summary>
    /// Returns null when the instance was built without observations, so callers must then query
    /// profileVisitor.
    /// </summary>
    private ContextObservationInfo? FindContextObservation(long observationId)
    {
        if (contextObservationsByIdentifier is null) return null;
        if (contextObservationsByIdentifier.TryGetValue(observationId, out var observation)) return observation;
        return null;
    }

    public bool OriginIsGlobalBlocklist { get { return containsGlobalBlocklist; } }

    public bool OriginIsSharedBlocklist { get { return containsSharedBlocklist; } }

    public bool OriginIsSharedBlock { get { return containsSharedBlock; } }

    /// <summary>
    /// Runs directly from the constructor or later as a service callback, possibly several times.
    /// Every run rescans all rule conditions and applies the newest observation found.
    /// </summary>
    private void LoadFromContextObservations()
    {
        (string CountryCode, DateTime Timestamp)? latestCountryCode = null;
        DateTime? latestTimestamp = null;

        foreach (var condition in BlockConditions)
        {
            if (condition.Source == StringTable.Lookup(-274353209)
                && DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378831)) is not null
                && DictionaryValueExtensions.GetString(condition, StringTable.Lookup(-274378846)) is not null)
            {
                foreach (long observationId in condition.Offsets)
                {
                    var observation = FindContextObservation(observationId)
                        ?? profileVisitor.FindContextObservation(observationId);
                    // Observations without a UTC timestamp are ignored for both country and time.
                    if (observation is null || !observation.UTCTimestamp.HasValue) continue;

                    DateTime timestamp = observation.UTCTimestamp.Value;
                    string observationCountryCode = IpOverrideFormatter.Normalize(observation.CountryCode);
                    // A strict comparison, so with equal timestamps the first observation seen
                    // keeps its country code.
                    if (!latestCountryCode.HasValue || latestCountryCode.Value.Timestamp < timestamp)
                        latestCountryCode = (observationCountryCode, timestamp);

                    if (!latestTimestamp.HasValue || timestamp > latestTimestamp.Value)
                        latestTimestamp = timestamp;
                }
            }
        }

        if (latestTimestamp.HasValue)
        {
            var zonedTimestamp = TriggeredAsStatus?.GetZonedTimestamp();
            // An existing triggered time is replaced only when it is later than the newest
            // observation. The new value keeps the existing time zone.
            if (zonedTimestamp is not null && zonedTimestamp.GetTimestamp() > latestTimestamp.Value)
            {
                TriggeredAsStatus = new OptionalTime(new ZonedTimestamp(latestTimestamp.Value, zonedTimestamp.GetZoneId()));
            }
            else if (TriggeredAsStatus is null)
            {
                TriggeredAsStatus = new OptionalTime(new ZonedTimestamp(latestTimestamp.Value, BaseTZID));
            }
        }

        // Once any observation supplies a country code, no further retry is scheduled, even if it
        // normalizes to null.
        if (latestCountryCode.HasValue)
        {
            CountryCode = latestCountryCode.Value.CountryCode;
            return;
        }

        // Retries happen only while no usable observation was found. At most 8 re-subscriptions
        // are made per instance.
        if (observationRetryCount < 8)
        {
            observationRetryCount++;
            profileVisitor.Subscribe(() => LoadFromContextObservations());
        }
    }

    public string BaseTZID { get { return baseTZID; } }

    internal IReadOnlyList<BlockConditionBase> GetConditionEntries()
    {
        return wrapperForms;
    }

    public bool SolelyLocalBlockList { get { return solelyLocalBlockList; } }

    public bool SolelyGlobalBlockList { get { return solelyGlobalBlockList; } }

    public bool SolelyRules { get { return solelyRule; } }

    public bool SolelyRulesOrMirrored { get { return solelyRuleOrMirrored; } }

    public IReadOnlyList<SourceInfo> BlockConditions { get { return blockConditionInfo; } }

    public IReadOnlyList<ConfigEntry> BlockConditionExtraInfos { get { return blockConditionExtraInfos; } }

    public string FromRule { get { return fromRule; } }

    public bool IsMirrored { get { return wasMirrored; } }

    public ImmutableHashSet<Guid> MirroredSourceBlockIDs { get { return mirroredSourceBlockIDs; } }

    public ImmutableHashSet<Guid> SubmittedSourceBlockIDs { get { return submittedSourceBlockIDs; } }

    public bool IsFromSharedIPList { get { return isFromSharedIPList; } }

    public bool IsFromLocalIPList { get { return isFromLocalIPList; } }

    public bool IsMirroredAndHasRule { get { return IsMirrored && !string.IsNullOrWhiteSpace(FromRule); } }

    public string FromBlocklist { get { return fromBlocklist; } }

    public string Origin
    {
        get
        {
            // A shared origin takes precedence over a pure global blocklist. Everything else,
            // including mixed sources, reports the third text.
            if (OriginIsShared) return StringTable.Lookup(-274380463);
            if (SolelyGlobalBlockList) return StringTable.Lookup(-274353653);
            return StringTable.Lookup(-274379477);
        }
    }

    /// <summary>
    /// True for mirrored blocks and for entries from a shared IP list. OriginIsLocal is its exact
    /// negation.
    /// </summary>
    public bool OriginIsShared { get { return IsMirrored || IsFromSharedIPList; } }

    public bool OriginIsLocal { get { return !OriginIsShared; } }

    public bool CountryCodeMayBeUnloaded { get; }
    public bool ObservationTimeMayBeUnloaded { get; }

    public string? CountryCode
    {
        get { return countryCode; }
        set
        {
            // An unchanged value raises no PropertyChanged, so repeated reloads with the same
            // country do not refresh the view.
            if (countryCode != value)
            {
                countryCode = value;
                OnPropertyChanged(StringTable.Lookup(-274347172));
            }
        }
    }

    public IPRange IPRange { get; }

    public double OpacityDimmedWhenEnded { get; }

    public OptionalTime? TriggeredAsStatus
    {
        get { return triggeredAsTimestamp; }
        set
        {
            // This compares references, not values. A new OptionalTime with an equal time still
            // counts as a change and raises PropertyChanged.
            if (!ReferenceEquals(triggeredAsTimestamp, value))
            {
                triggeredAsTimestamp = value;
                OnPropertyChanged(StringTable.Lookup(-274380452));
            }
        }
    }

    public bool HasTriggeredTime { get { return TriggeredAsStatus is not null; } }

    public OptionalTime? Ended { get; }

    public OptionalTime EndedAsStatus { get; }

    public bool IsEnded { get; }

    public OptionalTime Expires { get; }

    public OptionalTime ExpiresLongForm { get; }

    public string SortedFromRule
    {
        get
        {
            // Non-mirrored blocks show the rule names as they are. Mirrored blocks get a prefix
            // before the rule names, or a fixed text when there is no rule name.
            if (!IsMirrored) return FromRule;
            else if (IsMirroredAndHasRule) return StringTable.Lookup(-274380443) + FromRule;
            else return StringTable.Lookup(-274380428);
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal abstract record BlockConditionBase(SourceInfo Condition);

    internal sealed record BasicCondition(SourceInfo Condition) : BlockConditionBase(Condition);

    internal sealed record BlocklistCondition(
        SourceInfo Condition,
        string BlocklistName,
        DateTime Timestamp,
        Guid? SharedBlockId) : BlockConditionBase(Condition);

    internal sealed record MirroredBlockCondition(
        SourceInfo Condition,
        Guid SourceId,
        DateTime MirroredTime,
        string? MirroredCountry,
        Guid? MirroredBlockId) : BlockConditionBase(Condition);

    internal sealed record ObservationRecord(
        bool IsActive,
        string IpAddress,
        string? Username,
        DateTime Timestamp,
        string CountryCode,
        long ObservationId);

    internal sealed record DnsHostCondition(
        SourceInfo Condition,
        string? DNSHostname,
        int? Score,
        int? NumberOfCustomers,
        int? NumberOfServers,
        int? NumberOfBlocks,
        string CountryCode,
        DateTime Timestamp) : BlockConditionBase(Condition), IDisplayNamedCondition
    {
        public string DisplayName => StringTable.Lookup(-274353653);
    }

    internal sealed record SharedIpListCondition(
        SourceInfo Condition,
        string? BlocklistName,
        string? RuleName,
        Guid SharedBlockId,
        Guid MirroredBlockId,
        string CountryCode,
        string? IpListName) : BlockConditionBase(Condition), IDisplayNamedCondition
    {
        /// <summary>
        /// Falls back to a fixed text when the list GUID did not resolve to a name.
        /// </summary>
        public string DisplayName => BlocklistName ?? StringTable.Lookup(-274379477);
    }
}
