namespace Obvilin.ClientCommon.WPF.RadarModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Obvilin.Client;
    using Obvilin.ProviderInterface;

    // The plain models the service hands to the settings window ("radar"): snapshots of bans,
    // their conditions and observations, rules and list entries.

    [Serializable]
    public class RBanInstruction : IRadarModel
    {
        public RBanInstruction(DateTime endDateUTC, bool fromBlacklist, IIPRange ipRange, IIPRange originallyRequestedIPRange, bool reportable, RBlockCondition[] blockConditions)
        {
            EndDateUTC = endDateUTC;
            FromBlacklist = fromBlacklist;
            // IPRange is the only IIPRange class.
            FilteredIPRange = (IPRange)ipRange;
            OriginallyRequestedIPRange = originallyRequestedIPRange;
            Reportable = reportable;
            BlockConditions = blockConditions;
        }

        public DateTime EndDateUTC { get; private set; }
        public bool FromBlacklist { get; private set; }
        /// <summary>
        /// The banned range: the requested range less the whitelist.
        /// </summary>
        public IPRange FilteredIPRange { get; private set; }
        public IIPRange OriginallyRequestedIPRange { get; private set; }
        public bool Reportable { get; private set; }
        public RBlockCondition[] BlockConditions { get; private set; }
    }

    [Serializable]
    public class RBlockCondition : IRadarModel
    {
        public RBlockCondition(string providerName, string ruleName, RObservation[] observations, Dictionary<string, string> info)
        {
            ProviderName = providerName;
            RuleName = ruleName;
            Observations = observations;
            Info = info;
        }

        public string ProviderName { get; private set; }
        public string RuleName { get; private set; }
        public RObservation[] Observations { get; private set; }
        public Dictionary<string, string> Info { get; private set; }
    }

    [Serializable]
    public class RObservation : IRadarModel
    {
        public RObservation(string observationType, IPAddress ipAddress, DateTime timestamp, bool isSuccess, string userName, RDataBag extraInfo)
        {
            ObservationType = observationType;
            IPAddress = ipAddress;
            Timestamp = timestamp;
            IsSuccess = isSuccess;
            UserName = userName;
            ExtraInfo = extraInfo;
        }

        public string ObservationType { get; private set; }
        public IPAddress IPAddress { get; private set; }
        /// <summary>
        /// Local time.
        /// </summary>
        public DateTime Timestamp { get; private set; }
        public bool IsSuccess { get; private set; }
        public string UserName { get; private set; }
        public RDataBag ExtraInfo { get; private set; }
    }

    /// <summary>
    /// A stored detector rule with its detector-specific criteria.
    /// </summary>
    [Serializable]
    public class RRuleModel : IRuleModel, IRadarModel
    {
        public RRuleModel(string detectorType, bool enabled, int priority, Guid ruleID, string name, TimeSpan blockDuration, TimeSpan period, int triggerCount, RDataBag extraInformation)
        {
            DetectorType = detectorType;
            Enabled = enabled;
            Priority = priority;
            RuleID = ruleID;
            Name = name;
            BlockDuration = blockDuration;
            Period = period;
            TriggerCount = triggerCount;
            ExtraInformation = extraInformation;
        }

        public RRuleModel(string detectorType, bool enabled, int priority, Guid ruleID, string name, TimeSpan blockDuration, TimeSpan period, int triggerCount, Dictionary<string, string> extraInformation)
            : this(detectorType, enabled, priority, ruleID, name, blockDuration, period, triggerCount, new RDataBag(extraInformation))
        {
        }

        public string DetectorType { get; private set; }
        public bool Enabled { get; private set; }
        public int Priority { get; private set; }
        public Guid RuleID { get; private set; }
        public string Name { get; private set; }
        public TimeSpan BlockDuration { get; private set; }
        public TimeSpan Period { get; private set; }
        public int TriggerCount { get; private set; }
        public RDataBag ExtraInformation { get; private set; }
    }

    /// <summary>
    /// A logon seen from an address that is not blocked (yet).
    /// </summary>
    [Serializable]
    public class RSuspectModel : IRadarModel, ITimestampable
    {
        public string IPAddress { get; set; }
        public bool IsSuccess { get; set; }
        public string Username { get; set; }
        public DateTime TimestampUTC { get; set; }
    }

    [Serializable]
    public class RBanPardon : IRadarModel
    {
        public DateTime Timestamp { get; set; }
    }

    [Serializable]
    public class RGlobalBlacklistEntryModel : IRadarModel
    {
        public IIPRange IPRange { get; set; }
        public int Score { get; set; }
        public string Hostname { get; set; }
        public string GeographicCode { get; set; }
        public int BlockCount { get; set; }
        public int CustomerCount { get; set; }
        public int ComputerCount { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// A user's country for an address range. RChildIntranet and RChildReserved are the codes
    /// that private and reserved addresses get.
    /// </summary>
    [Serializable]
    public class RGeoIPOverrideEntryModel : IRadarModel
    {
        public const string RChildIntranet = Obvilin.ClientData.SharedConversions.CountryCodeInternal;
        public const string RChildReserved = Obvilin.ClientData.SharedConversions.CountryCodeReserved;

        public RGeoIPOverrideEntryModel(IPRange ipRange, string countryCode, string description, Guid? id)
        {
            IPRange = ipRange;
            CountryCode = countryCode;
            Description = description;
            ID = id;
        }

        public IPRange IPRange { get; private set; }
        public string CountryCode { get; private set; }
        public string Description { get; private set; }
        public Guid? ID { get; private set; }
    }

    /// <summary>
    /// A whitelist entry; the addresses of this machine's network interfaces are listed too, with
    /// no ID.
    /// </summary>
    [Serializable]
    public class RWhitelistEntryModel : IRadarModel
    {
        public RWhitelistEntryModel(IPRange ipRange, string description, bool isNetworkInterface, Guid? id = null)
        {
            IPRange = ipRange;
            Description = description;
            IsNetworkInterface = isNetworkInterface;
            ID = id;
        }

        public IPRange IPRange { get; private set; }
        public string Description { get; private set; }
        public bool IsNetworkInterface { get; private set; }
        public Guid? ID { get; private set; }
    }

    [Serializable]
    public class RBlacklistEntryModel : IRadarModel
    {
        public RBlacklistEntryModel(IPRange ipRange, string description, Guid? id)
        {
            IPRange = ipRange;
            Description = description;
            ID = id;
        }

        public IPRange IPRange { get; private set; }
        public string Description { get; private set; }
        public Guid? ID { get; private set; }
    }
}
