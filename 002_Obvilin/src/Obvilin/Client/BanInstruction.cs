/*
 * Models ban decisions on IP ranges: a BanInstruction ties a range to an end time, the range first
 * asked for, reportable and blacklist flags and the BlockConditions behind it, and exposes these
 * as an IBlockingEntry and as a radar model. A ban's identity is a fingerprint string built once
 * in the constructor and shared by Equals, GetHashCode and a single comparer instance.
 * CreateRemovingWhitelist turns one requested range into bans on the parts a whitelist leaves.
 * Each BlockCondition works out its latest observation time up front, and IsRecentlyObserved reads
 * those times. The service event class decides whether a set of events affects a given blacklist
 * provider.
 */
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Client
{
    [Serializable]
    public sealed class BanInstruction :
        IHasRadarModel<RBanInstruction>,
        IBlockingEntry
    {
        private readonly IPRange _ipRange;
        private readonly IPRange _originallyRequestedIPRange;
        private readonly bool _reportable;
        private readonly bool _fromBlacklist;
        private readonly DateTime _endDateUTC;
        private readonly BlockCondition[] _conditions;
        private readonly string _fingerprint;
        private readonly string _firewallFingerprint;
        private readonly string _firewallMailFingerprint;

        private BanInstruction(IPRange range, DateTime banEndDateUTC, IPRange originallyRequestedIPRange,
            bool reportable, bool fromBlacklist, BlockCondition[] conditions)
        {
            if (range == null)
                throw new ArgumentNullException("range");
            if (originallyRequestedIPRange == null)
                throw new ArgumentNullException("originallyRequestedIPRange");
            if (conditions == null)
                throw new ArgumentNullException("conditions");

            _ipRange = range;
            _endDateUTC = banEndDateUTC;
            _originallyRequestedIPRange = originallyRequestedIPRange;
            _reportable = reportable;
            _fromBlacklist = fromBlacklist;
            _conditions = conditions;
            // The fingerprint joins range, end-date ticks and original range with "/", using their
            // string forms. Conditions and both flags are left out, so two bans differing only in
            // those compare equal. Pieces split from one request share end date and original range
            // and differ only by range.
            _fingerprint = string.Join("/", _ipRange, _endDateUTC.Ticks, _originallyRequestedIPRange);
            // Built from the range alone, so bans on the same range with different end dates share
            // a firewall fingerprint.
            _firewallFingerprint = string.Join("/", _ipRange);
            _firewallMailFingerprint = string.Join("/", _ipRange);
        }

        /// <summary>
        /// The banned range also serves as its own originally requested range.
        /// </summary>
        public BanInstruction(IPRange range, DateTime banEndDateUTC,
            bool reportable, bool fromBlacklist, BlockCondition[] conditions)
            : this(range, banEndDateUTC, range, reportable, fromBlacklist, conditions)
        {
        }

        /// <summary>
        /// Window used by IsRecentlyObserved: an observation counts as recent if it is no older
        /// than five minutes.
        /// </summary>
        private static readonly TimeSpan _reportableToBlacklistIfOccurredWithin = TimeSpan.FromMinutes(5);
        private static readonly IEqualityComparer<BanInstruction> _fingerprintComparerInstance = new FingerprintComparer();

        public BlockCondition[] GetConditions()
        {
            return _conditions;
        }

        public bool IsFromBlacklist()
        {
            return _fromBlacklist;
        }

        public IPRange GetOriginallyRequestedRange()
        {
            return _originallyRequestedIPRange;
        }

        public string GetFirewallFingerprint()
        {
            return _firewallFingerprint;
        }

        public string GetFirewallMailFingerprint()
        {
            return _firewallMailFingerprint;
        }

        /// <summary>
        /// Blacklist entries get no end-date clause. Other entries show the end date converted to
        /// local time in the "r" pattern.
        /// </summary>
        public string GetDescription()
        {
            return "Remote IP Address " +
                   IPRange +
                   (IsFromBlacklist() ? "" : " was banned until " + GetEndDateUTC().ToLocalTime().ToString("r"));
        }

        public DateTime GetEndDateUTC()
        {
            return _endDateUTC;
        }

        public IPRange IPRange
        {
            get { return _ipRange; }
        }

        public bool IsReportable()
        {
            return _reportable;
        }

        public bool IsRecentlyObserved(DateTime currentTimeUTC)
        {
            // LINQ Max over a nullable result skips null timestamps and yields null for an empty
            // array, so conditions without observations cannot make a ban recent.
            var latestTimestampOfBlockCondition = _conditions.Max(bc => bc.GetLatestObservationTimestamp());
            if (latestTimestampOfBlockCondition == null)
                return false;
            // Example: latest observation at 10:02. At 10:06, 10:01 <= 10:02 gives true. At 10:08,
            // 10:03 > 10:02 gives false.
            return (currentTimeUTC - _reportableToBlacklistIfOccurredWithin <= latestTimestampOfBlockCondition.Value);
        }

        protected bool FingerprintEquals(BanInstruction other)
        {
            return string.Equals(_fingerprint, other._fingerprint);
        }

        public static IEqualityComparer<BanInstruction> GetFingerprintComparer() { return _fingerprintComparerInstance; }
        public RBanInstruction ToRadarModel()
        { return new RBanInstruction(_endDateUTC, _fromBlacklist, _ipRange, _originallyRequestedIPRange, _reportable, _conditions.Select(a => a.ToRadarModel()).ToArray()); }
        /// <summary>
        /// Equality needs the same runtime type and an equal fingerprint, which matches GetHashCode
        /// and the comparer below.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return FingerprintEquals((BanInstruction)obj);
        }

        public override int GetHashCode()
        {
            return _fingerprint != null ? _fingerprint.GetHashCode() : 0;
        }

        /// <summary>
        /// Each range the whitelist leaves becomes its own ban with the same end date, flags and
        /// full condition list. The whole input range is kept as each ban's originally requested
        /// range, and there is one ban per range returned.
        /// </summary>
        public static BanInstruction[] CreateRemovingWhitelist(IPRange cleanAndAggregatedConflictingRange, DateTime checkEndDateUTC, bool reportable, bool fromBlacklist, IWhitelist whitelist, BlockCondition[] allBlockConditions)
        {
            return whitelist.RangesRemovingWhitelistFromRange(cleanAndAggregatedConflictingRange).Select(a => new BanInstruction(a, checkEndDateUTC, cleanAndAggregatedConflictingRange, reportable, fromBlacklist, allBlockConditions)).ToArray();
        }

        #region IBlockingEntry implementation
        public IPRange Range { get { return _ipRange; } }
        /// <summary>
        /// Blacklist entries report a null end date. Others report the stored end date.
        /// </summary>
        public DateTime? BlockEndDateUTC
        {
            get
            {
                return IsFromBlacklist() ? (DateTime?)null : GetEndDateUTC();
            }
        }
        #endregion IBlockingEntry implementation

        /// <summary>
        /// Uses the same fingerprint rule as Equals but accepts null for either argument: two nulls
        /// are equal, and one null is unequal.
        /// </summary>
        private sealed class FingerprintComparer : IEqualityComparer<BanInstruction>
        {
            public bool Equals(BanInstruction x, BanInstruction y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return string.Equals(x._fingerprint, y._fingerprint);
            }

            public int GetHashCode(BanInstruction obj)
            {
                return obj._fingerprint != null ? obj._fingerprint.GetHashCode() : 0;
            }
        }
    }
    [Serializable]
    public partial class BlacklistRecommendationsChangedServiceEvent : ServiceEvent
    {
        private readonly string _blacklistProviderType;
        private string _eventID;

        public BlacklistRecommendationsChangedServiceEvent(string blacklistProviderType)
        {
            if (blacklistProviderType == null)
                throw new ArgumentNullException("blacklistProviderType");

            _blacklistProviderType = blacklistProviderType;
            // A short GUID is created per instance, so two events for the same provider still have
            // different IDs.
            _eventID = GuidHelper.CreateShortGuid();
        }

        public string BlacklistProviderType
        {
            get { return _blacklistProviderType; }
        }
        public override string EventID { get { return _eventID; } }
        public override string ServiceEventType
        { get { return TYPE; } }

        /// <summary>
        /// Scans events in order and stops at the first match. Example: for provider "B", the
        /// events [change of "A", combined change] give true through the second event. An empty
        /// list gives false.
        /// </summary>
        public static bool IsChangeOfThisBlacklistProvider(string blacklistProviderType, params ServiceEvent[] events)
        {
            bool isChangeOfThisBlacklistProvider = false;

            foreach (var e in events)
            {
                if (e is BlacklistRecommendationsChangedServiceEvent)
                {
                    var f = (BlacklistRecommendationsChangedServiceEvent)e;
                    // Plain string equality, so the provider type must match exactly, including
                    // case.
                    if (f.BlacklistProviderType == blacklistProviderType)
                    {
                        isChangeOfThisBlacklistProvider = true;
                        break;
                    }
                }
                else if (e.ServiceEventType == BlacklistCombinedRecommendationsChangedServiceEvent.TYPE)
                {
                    // A change to any of the recommendations impacts the combined recommendations
                    isChangeOfThisBlacklistProvider = true;
                    break;
                }
            }

            return isChangeOfThisBlacklistProvider;
        }
    }
    [Serializable]
    public sealed class BlockCondition :
        IHasRadarModel<RBlockCondition>
    {
        private readonly string _providerName;
        private readonly string _ruleName;
        private readonly IDetectorObservation[] _observations;
        private readonly Dictionary<string, string> _info;
        private readonly DateTime? _latestObservationTimestamp;

        public BlockCondition(string providerName, string ruleName, Dictionary<string, string> info = null, IEnumerable<IDetectorObservation> observations = null)
        {
            _providerName = providerName;
            _ruleName = ruleName;
            // The observations are copied into a new array, so later changes to the source
            // sequence do not affect the stored observations or the timestamp worked out from
            // them.
            _observations = observations == null ? null : observations.ToArray();
            // Null when observations are missing or empty. Otherwise it is the newest
            // UTCTimestamp, which BanInstruction.IsRecentlyObserved uses.
            _latestObservationTimestamp = _observations != null && _observations.Any()
                ? (DateTime?)_observations.Max(o => o.UTCTimestamp)
                : null;
            // Info defaults to an empty dictionary, so GetInfo never returns null.
            // GetObservations, however, can return null.
            _info = info ?? new Dictionary<string, string>();
        }

        public DateTime? GetLatestObservationTimestamp()
        {
            return _latestObservationTimestamp;
        }

        public string ProviderName
        {
            get { return _providerName; }
        }

        public string GetRuleName()
        {
            return _ruleName;
        }

        public IDetectorObservation[] GetObservations()
        {
            return _observations;
        }

        public Dictionary<string, string> GetInfo()
        {
            return _info;
        }

        /// <summary>
        /// Null observations stay null in the radar model. Otherwise each one is converted with
        /// ToRObservation.
        /// </summary>
        public RBlockCondition ToRadarModel()
        { return new RBlockCondition(_providerName, _ruleName, _observations == null ? null : _observations.Select(a => a.ToRObservation()).ToArray(), _info); }
    }
}
