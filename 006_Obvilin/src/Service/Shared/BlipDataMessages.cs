/*
 * Declares the MessagePack contracts for data the service sends: replies to reports,
 * authentication and queries, metric and observation lists, a hello and forwarded logs, plus their
 * nested value types. Every class here uses integer keys, so an object is written as an array
 * ordered by Key number. Changing or reusing a Key or Union key breaks reading data written with
 * the old layout. Properties have no setters, so each value arrives through the class's single
 * constructor. BlipExtraFieldValue and BlipMetric are abstract union bases whose Union keys choose
 * the concrete subclass on the wire.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Answer for a report job: key 0 is the JobID and key 1 is the Success flag.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipReportSentResponseMessageFromService : BlipMessageFromService
    {
        public BlipReportSentResponseMessageFromService(Guid jobID, bool success)
        {
            this.JobID = jobID;
            this.Success = success;
        }

        [Key(0)]
        public Guid JobID { get; }

        [Key(1)]
        public bool Success { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipAuthenticationChallengeMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// Both strings are stored as given, with no null or format check.
        /// </summary>
        public BlipAuthenticationChallengeMessageFromService(string challengeToken, string responseInstructionHint)
        {
            this.ChallengeToken = challengeToken;
            this.ResponseInstructionHint = responseInstructionHint;
        }

        [Key(0)]
        public string ChallengeToken { get; }
        
        [Key(1)]
        public string ResponseInstructionHint { get; }
    }

    /// <summary>
    /// The properties are declared before the constructor here; only the Key numbers fix the wire
    /// order, not the order of declaration.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipAuthenticationResponseMessageFromService : BlipMessageFromService
    {
        [Key(0)]
        public bool Authenticated { get; }

        [Key(1)]
        public AuthenticationTicketUserPermission? ActivePermission { get; }
        
        /// <summary>
        /// Invalidated also appears on the shunned message, where it sits at key 1 rather than key
        /// 2.
        /// </summary>
        [Key(2)]
        public bool Invalidated { get; }

        public BlipAuthenticationResponseMessageFromService(bool authenticated, AuthenticationTicketUserPermission? activePermission, bool invalidated)
        {
            this.Authenticated = authenticated;
            this.ActivePermission = activePermission;
            this.Invalidated = invalidated;
        }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipAuthenticationShunnedMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// Carries only two flags, ByRequest at key 0 and Invalidated at key 1.
        /// </summary>
        public BlipAuthenticationShunnedMessageFromService(bool byRequest, bool invalidated)
        {
            this.ByRequest = byRequest;
            this.Invalidated = invalidated;
        }

        [Key(0)]
        public bool ByRequest { get; }

        [Key(1)]
        public bool Invalidated { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipMetricList : BlipMessageFromService
    {
        /// <summary>
        /// Each element is written in union form, as a two-element array of union key and object,
        /// so BlipLongMetric("a", 7) becomes [1, ["a", 7]].
        /// </summary>
        [Key(0)]
        public IReadOnlyList<BlipMetric> Metrics { get; }

        public BlipMetricList(IReadOnlyList<BlipMetric> metrics)
        {
            this.Metrics = metrics;
        }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipObservationList : BlipMessageFromService
    {
        /// <summary>
        /// Elements are concrete BlipObservation objects rather than a union, so no type tag is
        /// written per item.
        /// </summary>
        [Key(0)]
        public IReadOnlyList<BlipObservation> Observations { get; }

        public BlipObservationList(IReadOnlyList<BlipObservation> observations)
        {
            this.Observations = observations;
        }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipQueriedObservationListFromService : BlipMessageFromService
    {
        public BlipQueriedObservationListFromService(IReadOnlyList<BlipObservation> observations, Guid queryID)
        {
            this.Observations = observations;
            // Uses the same list layout as BlipObservationList at key 0, with a Guid added at key
            // 1.
            this.QueryID = queryID;
        }

        [Key(0)]
        public IReadOnlyList<BlipObservation> Observations { get; }

        [Key(1)]
        public Guid QueryID { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipLookupIPActivityResponseMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// CountryCode and Blocks may be null, and Observations and IP are stored without checks.
        /// </summary>
        public BlipLookupIPActivityResponseMessageFromService(IReadOnlyList<BlipObservation> observations, bool moreObservations, Guid queryID, string ip, string? countryCode, IReadOnlyList<BlipLookupContinuousBlockInfo>? blocks)
        {
            this.Observations = observations;
            this.MoreObservations = moreObservations;
            this.QueryID = queryID;
            this.IP = ip;
            this.CountryCode = countryCode;
            this.Blocks = blocks;
        }

        [Key(0)]
        public IReadOnlyList<BlipObservation> Observations { get; }

        [Key(1)]
        public bool MoreObservations { get; }

        [Key(2)]
        public Guid QueryID { get; }

        /// <summary>
        /// IP is a plain string, and no address parsing happens here.
        /// </summary>
        [Key(3)]
        public string IP { get; }

        [Key(4)]
        public string? CountryCode { get; }

        [Key(5)]
        public IReadOnlyList<BlipLookupContinuousBlockInfo>? Blocks { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipAccessReportResponseMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// Keys 0 to 2 match BlipLookupIPActivityResponseMessageFromService in type and order, but
        /// this reply has no IP, country or block fields.
        /// </summary>
        public BlipAccessReportResponseMessageFromService(IReadOnlyList<BlipObservation> observations, bool moreObservations, Guid queryID)
        {
            this.Observations = observations;
            this.MoreObservations = moreObservations;
            this.QueryID = queryID;
        }

        [Key(0)]
        public IReadOnlyList<BlipObservation> Observations { get; }

        [Key(1)]
        public bool MoreObservations { get; }

        [Key(2)]
        public Guid QueryID { get; }
    }

    /// <summary>
    /// Not a BlipMessageFromService itself; in this file it appears only as an element of the
    /// Blocks list of the IP activity response.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipLookupContinuousBlockInfo
    {
        public BlipLookupContinuousBlockInfo(string range, long continuousID, DateTime blockStartedTimestamp, DateTime blockEndTimestamp, DateTime? endedTimestamp, byte[] blockConditions, string patchedCountryCode, byte[] blockConditionExtraInfos)
        {
            this.Range = range;
            this.ContinuousID = continuousID;
            this.BlockStartedTimestamp = blockStartedTimestamp;
            this.BlockEndTimestamp = blockEndTimestamp;
            this.EndedTimestamp = endedTimestamp;
            this.BlockConditions = blockConditions;
            this.PatchedCountryCode = patchedCountryCode;
            this.BlockConditionExtraInfos = blockConditionExtraInfos;
        }

        [Key(0)]
        public string Range { get; }
        
        [Key(1)]
        public long ContinuousID { get; }

        [Key(2)]
        public DateTime BlockStartedTimestamp { get; }
        
        [Key(3)]
        public DateTime BlockEndTimestamp { get; }

        /// <summary>
        /// The only nullable timestamp of the three; BlockStartedTimestamp and BlockEndTimestamp
        /// are always present.
        /// </summary>
        [Key(4)]
        public DateTime? EndedTimestamp { get; }

        /// <summary>
        /// Raw byte arrays are stored and serialized as they are, and nothing here reads their
        /// contents.
        /// </summary>
        [Key(5)]
        public byte[] BlockConditions { get; }

        [Key(6)]
        public string PatchedCountryCode { get; }

        [Key(7)]
        public byte[] BlockConditionExtraInfos { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipHelloFromService : BlipMessageFromService
    {
        /// <summary>
        /// AnnouncementSignedDataModel is optional, and the two lists are stored without null
        /// checks.
        /// </summary>
        public BlipHelloFromService(IReadOnlyList<BlipMetric> metrics, IReadOnlyList<string> authenticationMechanisms, UdpAnnouncementSignedDataModel? announcementSignedDataModel)
        {
            Metrics = metrics;
            AuthenticationMechanisms = authenticationMechanisms;
            AnnouncementSignedDataModel = announcementSignedDataModel;
        }

        /// <summary>
        /// Uses the same union-typed BlipMetric list as BlipMetricList.
        /// </summary>
        [Key(0)]
        public IReadOnlyList<BlipMetric> Metrics { get; }

        [Key(1)]
        public IReadOnlyList<string> AuthenticationMechanisms { get; }

        [Key(2)]
        public UdpAnnouncementSignedDataModel? AnnouncementSignedDataModel { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipForwardedLog : BlipMessageFromService
    {
        /// <summary>
        /// Timestamp is stored as given, and nothing here converts it to UTC.
        /// </summary>
        public BlipForwardedLog(BlipLogLevel logLevel, DateTime timestamp, string logMessage, string category)
        {
            this.LogLevel = logLevel;
            this.Timestamp = timestamp;
            this.LogMessage = logMessage;
            this.Category = category;
        }

        [Key(0)]
        public BlipLogLevel LogLevel { get; }

        [Key(1)]
        public DateTime Timestamp { get; }

        [Key(2)]
        public string LogMessage { get; }

        [Key(3)]
        public string Category { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipObservation
    {
        /// <summary>
        /// observationID is the only optional parameter and defaults to null; a null nullable long
        /// at key 7 is written as nil.
        /// </summary>
        public BlipObservation(string observationTypeIdentifier, bool success, string username, string ipAddress, DateTime timestampUTC, IReadOnlyList<BlipExtraFieldValue> extraFields, string? countryCode, long? observationID = null)
        {
            this.ObservationTypeIdentifier = observationTypeIdentifier;
            this.Success = success;
            this.Username = username;
            this.IPAddress = ipAddress;
            this.TimestampUTC = timestampUTC;
            this.ExtraFields = extraFields;
            this.CountryCode = countryCode;
            this.ObservationID = observationID;
        }

        [Key(0)]
        public string ObservationTypeIdentifier { get; }

        [Key(1)]
        public bool Success { get; }

        [Key(2)]
        public string Username { get; }

        [Key(3)]
        public string IPAddress { get; }

        /// <summary>
        /// Named UTC but stored as given; the constructor does not convert the value or check
        /// DateTime.Kind.
        /// </summary>
        [Key(4)]
        public DateTime TimestampUTC { get; }

        /// <summary>
        /// Each extra field is a union element, so its concrete type survives the round trip.
        /// </summary>
        [Key(5)]
        public IReadOnlyList<BlipExtraFieldValue> ExtraFields { get; }

        [Key(6)]
        public string? CountryCode { get; }

        [Key(7)]
        public long? ObservationID { get; }
    }

    /// <summary>
    /// Union key 0 is boolean, 1 long, 2 string and 3 UTC timestamp. Subclasses keep Key at 0 and
    /// add Value at 1, so a long field is written as [1, ["n", 42]].
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    [Union(key: 0, typeof(BlipExtraFieldBooleanValue))]
    [Union(key: 1, typeof(BlipExtraFieldLongValue))]
    [Union(key: 2, typeof(BlipExtraFieldStringValue))]
    [Union(key: 3, typeof(BlipExtraFieldTimestampUTCValue))]
    public abstract class BlipExtraFieldValue
    {
        protected BlipExtraFieldValue(string key)
        {
            this.Key = key;
        }

        [Key(0)]
        public string Key { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipExtraFieldBooleanValue : BlipExtraFieldValue
    {
        public BlipExtraFieldBooleanValue(string key, bool value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public bool Value { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipExtraFieldLongValue : BlipExtraFieldValue
    {
        public BlipExtraFieldLongValue(string key, long value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public long Value { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipExtraFieldStringValue : BlipExtraFieldValue
    {
        public BlipExtraFieldStringValue(string key, string value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public string Value { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipExtraFieldTimestampUTCValue : BlipExtraFieldValue
    {
        public BlipExtraFieldTimestampUTCValue(string key, DateTime value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public DateTime Value { get; }
    }

    /// <summary>
    /// Union keys do not follow declaration order: 1 is BlipLongMetric and 3 is BlipEnumMetric,
    /// although the enum class is declared first. The keys decide the wire tag, not the layout of
    /// the file.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    [Union(key: 0, typeof(BlipBooleanMetric))]
    [Union(key: 1, typeof(BlipLongMetric))]
    [Union(key: 2, typeof(BlipTextMetric))]
    [Union(key: 3, typeof(BlipEnumMetric))]
    public abstract class BlipMetric
    {
        protected BlipMetric(string key)
        {
            this.Key = key;
        }

        [Key(0)]
        public string Key { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipBooleanMetric : BlipMetric
    {
        public BlipBooleanMetric(string key, bool value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public bool Value { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipEnumMetric : BlipMetric
    {
        /// <summary>
        /// Carries the numeric Value at key 1 and a text form at key 2, and the two are not checked
        /// against each other.
        /// </summary>
        public BlipEnumMetric(string key, int value, string textValue)
            : base(key)
        {
            this.Value = value;
            this.TextValue = textValue;
        }

        [Key(1)]
        public int Value { get; }

        /// <summary>
        /// Descriptive text. Useful for displaying textual information in UI.
        /// </summary>
        [Key(2)]
        public string TextValue { get; }
    }

    /// <summary>
    /// Union key 1 of BlipMetric, with a long Value at key 1 after the shared Key.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipLongMetric : BlipMetric
    {
        public BlipLongMetric(string key, long value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public long Value { get; }
    }

    [MessagePackObject(keyAsPropertyName: false)]
    public class BlipTextMetric : BlipMetric
    {
        /// <summary>
        /// Text counterpart of BlipLongMetric: the same Key at 0 and a string Value at 1.
        /// </summary>
        public BlipTextMetric(string key, string value)
            : base(key)
        {
            this.Value = value;
        }

        [Key(1)]
        public string Value { get; }
    }
}
