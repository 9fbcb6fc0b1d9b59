/*
 * Defines the MessagePack messages exchanged with the service: request classes derive from
 * BlipMessageToService and replies or pushed data derive from BlipMessageFromService. Each
 * abstract base lists its subclasses with integer union tags, so a value goes on the wire as [tag,
 * object] and the reader picks the subclass by that tag. Every class uses integer keys, so each
 * object is written as an array ordered by key. Each constructor takes its values in that same key
 * order, which is how MessagePack rebuilds the read-only properties on deserialization. Nested
 * polymorphic values, the move references and the metrics, use the same union scheme with their
 * own tag numbers. Apart from the two move-reference classes, no property has a setter, so
 * instances are fixed once built.
 */
namespace Obvilin.Service.Shared
{
    /// <summary>
    /// One block entry held in BlipLookupIPActivityResponseMessageFromService.Blocks. It has no
    /// union tag of its own, so it is only serialized inside that list. Each entry is written as an
    /// eight-element array, with Range at index 0 through BlockConditionExtraInfos at index 7.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipLookupContinuousBlockInfo
    {
        /// <summary>
        /// Parameters follow keys 0 to 7, and that order is how array positions map back to
        /// constructor arguments on deserialization. Swapping two parameters of the same type, such
        /// as two of the DateTime values, would still compile but would exchange their values on
        /// read. The byte arrays are stored by reference, so later changes to a caller's array show
        /// through the properties.
        /// </summary>
        public BlipLookupContinuousBlockInfo(string range, long continuousID, global::System.DateTime blockStartedTimestamp, global::System.DateTime blockEndTimestamp, global::System.Nullable<global::System.DateTime> endedTimestamp, byte[] blockConditions, string patchedCountryCode, byte[] blockConditionExtraInfos)
        {
            this.Range = range;
            this.ContinuousID = continuousID;
            this.BlockStartedTimestamp = blockStartedTimestamp;
            this.BlockEndTimestamp = blockEndTimestamp;
            // EndedTimestamp is separate from BlockEndTimestamp and may be null. All three
            // timestamps are stored as given, with no check that they are in order.
            this.EndedTimestamp = endedTimestamp;
            this.BlockConditions = blockConditions;
            this.patchedCountryCode = patchedCountryCode;
            this.blockConditionExtraInfos = blockConditionExtraInfos;
        }

        #nullable enable
        /// <summary>
        /// Backing field for PatchedCountryCode. It is declared nullable, so key 6 may be nil on
        /// the wire and null here.
        /// </summary>
        private readonly string? patchedCountryCode;
        #nullable restore
        #nullable enable
        /// <summary>
        /// Nullable, unlike BlockConditions, which carries no nullable annotation. This class
        /// treats both byte arrays as opaque and never reads their contents.
        /// </summary>
        private readonly byte[]? blockConditionExtraInfos;
        #nullable restore
        /// <summary>
        /// Key numbers are array positions on the wire. Renumbering or reusing one changes the
        /// layout that peers expect.
        /// </summary>
        [global::MessagePack.KeyAttribute(0)]
        public string Range { get; }
        [global::MessagePack.KeyAttribute(1)]
        public long ContinuousID { get; }
        [global::MessagePack.KeyAttribute(2)]
        public global::System.DateTime BlockStartedTimestamp { get; }
        [global::MessagePack.KeyAttribute(3)]
        public global::System.DateTime BlockEndTimestamp { get; }
        [global::MessagePack.KeyAttribute(4)]
        public global::System.Nullable<global::System.DateTime> EndedTimestamp { get; }
        [global::MessagePack.KeyAttribute(5)]
        public byte[] BlockConditions { get; }
        /// <summary>
        /// Exposed through a getter only. With no setter, deserialization can fill it only through
        /// the constructor argument at position 6.
        /// </summary>
        [global::MessagePack.KeyAttribute(6)]
        #nullable enable
        public string? PatchedCountryCode { get => this.patchedCountryCode; }
        #nullable restore
        [global::MessagePack.KeyAttribute(7)]
        #nullable enable
        public byte[]? BlockConditionExtraInfos { get => this.blockConditionExtraInfos; }
        #nullable restore
    }

    /// <summary>
    /// Request with union tag 41, written as [41, [IP, JobID]]. The IP string is stored as given
    /// and is not parsed.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipLookupIPActivityInfoMessageToService : BlipMessageToService
    {
        public BlipLookupIPActivityInfoMessageToService(string ip, global::System.Guid jobID)
        {
            this.IP = ip;
            this.JobID = jobID;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string IP { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid JobID { get; }
    }

    /// <summary>
    /// Reply with union tag 300. MoreObservations is its own flag and is not derived from the list,
    /// so an empty Observations list can still arrive with it set to true.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipLookupIPActivityResponseMessageFromService : BlipMessageFromService
    {
        public BlipLookupIPActivityResponseMessageFromService(global::System.Collections.Generic.IReadOnlyList<BlipObservation> observations, bool moreObservations, global::System.Guid queryID, string ip, string countryCode, global::System.Collections.Generic.IReadOnlyList<BlipLookupContinuousBlockInfo> blocks)
        {
            this.Observations = observations;
            this.MoreObservations = moreObservations;
            this.QueryID = queryID;
            this.IP = ip;
            // A null countryCode is stored in the nullable field and is written as nil at key 4.
            this.countryCode = countryCode;
            this.Blocks = blocks;
        }

        /// <summary>
        /// Each element uses the same eight-element BlipObservation array as the other observation
        /// lists in this file.
        /// </summary>
        [global::MessagePack.KeyAttribute(0)]
        public global::System.Collections.Generic.IReadOnlyList<BlipObservation> Observations { get; }
        [global::MessagePack.KeyAttribute(1)]
        public bool MoreObservations { get; }
        [global::MessagePack.KeyAttribute(2)]
        public global::System.Guid QueryID { get; }
        [global::MessagePack.KeyAttribute(3)]
        public string IP { get; }
        #nullable enable
        private readonly string? countryCode;
        #nullable restore
        [global::MessagePack.KeyAttribute(4)]
        #nullable enable
        public string? CountryCode { get => this.countryCode; }
        #nullable restore
        /// <summary>
        /// Each block is written as its own eight-element array. A null list is written as nil and
        /// an empty list as an empty array, so the reader can tell them apart.
        /// </summary>
        [global::MessagePack.KeyAttribute(5)]
        public global::System.Collections.Generic.IReadOnlyList<BlipLookupContinuousBlockInfo> Blocks { get; }
    }

    /// <summary>
    /// Request with union tag 26. Its whole payload is the one-element array [Dummy], so the tag is
    /// what tells the two ends which request this is.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMeasureRelayRTTMessageToService : BlipMessageToService
    {
        public BlipMeasureRelayRTTMessageToService(bool dummy)
        {
            this.Dummy = dummy;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool Dummy { get; }
    }

    /// <summary>
    /// Holds a block of message bytes along with MessageID, MessageSequence and the frame numbers.
    /// It belongs to neither message union, so it is serialized on its own as [MessageID,
    /// MessageSequence, MessageFrameNumber, MessageContents, MaxFrameNumber, Mask].
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMessageFrame
    {
        /// <summary>
        /// No range checks happen here: MessageFrameNumber is never compared with MaxFrameNumber.
        /// The contents array is kept by reference rather than copied.
        /// </summary>
        public BlipMessageFrame(global::System.Guid messageID, int messageSequence, int messageFrameNumber, byte[] messageContents, int maxFrameNumber, (byte, byte, byte, byte) mask)
        {
            this.MessageID = messageID;
            this.MessageSequence = messageSequence;
            this.MessageFrameNumber = messageFrameNumber;
            this.messageContents = messageContents;
            this.MaxFrameNumber = maxFrameNumber;
            this.Mask = mask;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid MessageID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public int MessageSequence { get; }
        [global::MessagePack.KeyAttribute(2)]
        public int MessageFrameNumber { get; }
        #nullable enable
        /// <summary>
        /// Declared without the nullable annotation that BlockConditionExtraInfos and the other
        /// optional members in this file carry. It is read only through MessageContents.
        /// </summary>
        private readonly byte[] messageContents;
        #nullable restore
        [global::MessagePack.KeyAttribute(3)]
        #nullable enable
        public byte[] MessageContents { get => this.messageContents; }
        #nullable restore
        [global::MessagePack.KeyAttribute(4)]
        public int MaxFrameNumber { get; }
        /// <summary>
        /// A four-byte value tuple. MessagePack writes it as a nested four-element array with one
        /// element per byte.
        /// </summary>
        [global::MessagePack.KeyAttribute(5)]
        public (byte, byte, byte, byte) Mask { get; }
    }

    // Union of every type that can be sent as a BlipMessageFromService. Tag 300, for example,
    // rebuilds a BlipLookupIPActivityResponseMessageFromService. Only the tag numbers matter, not
    // the attribute order. Tags need only be unique within this union, so the same numbers
    // reappear in BlipMessageToService without conflict. A subclass that is not listed here cannot
    // be serialized through this base, so adding a reply needs a new tag that is not yet used in
    // this list.
    [global::MessagePack.MessagePackObjectAttribute(false)]
    [global::MessagePack.UnionAttribute(400, typeof(BlipAccessReportResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(10, typeof(BlipAuthenticationChallengeMessageFromService))]
    [global::MessagePack.UnionAttribute(11, typeof(BlipAuthenticationResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(12, typeof(BlipAuthenticationShunnedMessageFromService))]
    [global::MessagePack.UnionAttribute(50, typeof(BlipForwardedLog))]
    [global::MessagePack.UnionAttribute(60, typeof(BlipObservationList))]
    [global::MessagePack.UnionAttribute(61, typeof(BlipQueriedObservationListFromService))]
    [global::MessagePack.UnionAttribute(200, typeof(BlipVerifySMTPResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(101, typeof(BlipUpdateDataIncrementalMessageFromService))]
    [global::MessagePack.UnionAttribute(201, typeof(BlipReportSentResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(300, typeof(BlipLookupIPActivityResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(900, typeof(BlipUpgradeFailureResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(0, typeof(BlipHelloFromService))]
    [global::MessagePack.UnionAttribute(901, typeof(BlipUpgradeDownloadProgressResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(902, typeof(BlipUpgradePrepareSpecificVersionResponseMessageFromService))]
    [global::MessagePack.UnionAttribute(100, typeof(BlipUpdateDataSnapshotMessageFromService))]
    [global::MessagePack.UnionAttribute(1001, typeof(BlipMetricList))]
    [global::MessagePack.UnionAttribute(990, typeof(BlipTransportTypeMessageFromService))]
    public abstract class BlipMessageFromService
    {
        // Protected, so only subclasses are ever created. The base has no keyed members, so each
        // subclass's own array starts at its key 0.
        protected BlipMessageFromService()
        {
        }
    }

    // Union for requests. Tags 0 to 54 are each used exactly once, so the next free tag is 55. Tag
    // 18 selects BlipMoveRuleMessageToService, so a move to the top goes out as [18, [RuleID,
    // NewRuleGroupID, [0, [true]]]]. In that example, the inner [0, [true]] is a
    // BlipMoveToAbsoluteReference picked by the BlipMoveReference union.
    [global::MessagePack.MessagePackObjectAttribute(false)]
    [global::MessagePack.UnionAttribute(12, typeof(BlipDeleteRuleMessageToService))]
    [global::MessagePack.UnionAttribute(11, typeof(BlipSetRuleMessageToService))]
    [global::MessagePack.UnionAttribute(42, typeof(BlipAccessReportQueryMessageToService))]
    [global::MessagePack.UnionAttribute(18, typeof(BlipMoveRuleMessageToService))]
    [global::MessagePack.UnionAttribute(9, typeof(BlipRemoveFromIPListMessageToService))]
    [global::MessagePack.UnionAttribute(7, typeof(BlipUnpairWithAccountMessageToService))]
    [global::MessagePack.UnionAttribute(13, typeof(BlipSwapRulesMessageToService))]
    [global::MessagePack.UnionAttribute(10, typeof(BlipAddIPListMessageToService))]
    [global::MessagePack.UnionAttribute(14, typeof(BlipAddRuleGroupMessageToService))]
    [global::MessagePack.UnionAttribute(17, typeof(BlipMoveRuleGroupMessageToService))]
    [global::MessagePack.UnionAttribute(43, typeof(BlipAddMultiToIPListMessageToService))]
    [global::MessagePack.UnionAttribute(32, typeof(BlipSimulateUnlicensedMessageToService))]
    [global::MessagePack.UnionAttribute(33, typeof(BlipSetRDPDetectorSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(28, typeof(BlipPardonIPAddressMessageToService))]
    [global::MessagePack.UnionAttribute(31, typeof(BlipTriggerLicenseCheckMessageToService))]
    [global::MessagePack.UnionAttribute(30, typeof(BlipQueryObservationsMessageToService))]
    [global::MessagePack.UnionAttribute(5, typeof(BlipAuthenticateRespondToChallengeMessageToService))]
    [global::MessagePack.UnionAttribute(34, typeof(BlipTriggerCertificateRenewMessageToService))]
    [global::MessagePack.UnionAttribute(35, typeof(BlipDetectTransportTypeMessageToService))]
    [global::MessagePack.UnionAttribute(36, typeof(BlipSetSMTPSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(37, typeof(BlipVerifySMTPSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(38, typeof(BlipSendTestMailMessageToService))]
    [global::MessagePack.UnionAttribute(39, typeof(BlipSetReportRecipientsMessageToService))]
    [global::MessagePack.UnionAttribute(0, typeof(BlipAuthenticateMessageToService))]
    [global::MessagePack.UnionAttribute(26, typeof(BlipMeasureRelayRTTMessageToService))]
    [global::MessagePack.UnionAttribute(1, typeof(BlipSubscribeToMessageToService))]
    [global::MessagePack.UnionAttribute(27, typeof(BlipChangeAllowLoopbackMessageToService))]
    [global::MessagePack.UnionAttribute(4, typeof(BlipQueryMetricsMessageToService))]
    [global::MessagePack.UnionAttribute(2, typeof(BlipTestWriteMessageToService))]
    [global::MessagePack.UnionAttribute(29, typeof(BlipChangeGlobalBlockListSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(15, typeof(BlipSwapRuleGroupsMessageToService))]
    [global::MessagePack.UnionAttribute(23, typeof(BlipDeleteIPListMessageToService))]
    [global::MessagePack.UnionAttribute(25, typeof(BlipShunAuthenticationMessageToService))]
    [global::MessagePack.UnionAttribute(16, typeof(BlipRenameRuleGroupMessageToService))]
    [global::MessagePack.UnionAttribute(40, typeof(BlipSendReportNowMessageToService))]
    [global::MessagePack.UnionAttribute(22, typeof(BlipRenameIPListMessageToService))]
    [global::MessagePack.UnionAttribute(21, typeof(BlipChangeSetBlockingProviderSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(19, typeof(BlipDeleteRuleGroupMessageToService))]
    [global::MessagePack.UnionAttribute(44, typeof(BlipPrepareSpecificVersionUpgradeMessageToService))]
    [global::MessagePack.UnionAttribute(46, typeof(BlipFinishVersionUpgradePreflightMessageToService))]
    [global::MessagePack.UnionAttribute(47, typeof(BlipPokeHealthCheckMessageToService))]
    [global::MessagePack.UnionAttribute(48, typeof(BlipTriggerUpdateCheckMessageToService))]
    [global::MessagePack.UnionAttribute(49, typeof(BlipUpdateDistributedBlockSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(50, typeof(BlipUpdateNodeIdentityExtraInformationMessageToService))]
    [global::MessagePack.UnionAttribute(51, typeof(BlipUpdateAccountIPListOptMessageToService))]
    [global::MessagePack.UnionAttribute(52, typeof(BlipUpdateSharedBlockSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(53, typeof(BlipForgiveSharedBlockGloballyMessageToService))]
    [global::MessagePack.UnionAttribute(20, typeof(BlipChangeMaxMindSettingsMessageToService))]
    [global::MessagePack.UnionAttribute(8, typeof(BlipAddToIPListMessageToService))]
    [global::MessagePack.UnionAttribute(6, typeof(BlipPairWithAccountMessageToService))]
    [global::MessagePack.UnionAttribute(54, typeof(BlipForgiveSharedBlockLocallyOnlyMessageToService))]
    [global::MessagePack.UnionAttribute(41, typeof(BlipLookupIPActivityInfoMessageToService))]
    [global::MessagePack.UnionAttribute(24, typeof(BlipEditIPListEntryMessageToService))]
    [global::MessagePack.UnionAttribute(3, typeof(BlipOperationalCommandMessageToService))]
    [global::MessagePack.UnionAttribute(45, typeof(BlipStartVersionUpgradePreflightMessageToService))]
    public abstract class BlipMessageToService
    {
        /// <summary>
        /// As with the reply base, subclasses supply all of the keyed data.
        /// </summary>
        protected BlipMessageToService()
        {
        }
    }

    /// <summary>
    /// Metric values, tagged 0 to 3 in their own union. Key is the base's only member and sits at
    /// key 0, so a subclass's own keys must not reuse 0.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    [global::MessagePack.UnionAttribute(1, typeof(BlipLongMetric))]
    [global::MessagePack.UnionAttribute(0, typeof(BlipBooleanMetric))]
    [global::MessagePack.UnionAttribute(2, typeof(BlipTextMetric))]
    [global::MessagePack.UnionAttribute(3, typeof(BlipEnumMetric))]
    public abstract class BlipMetric
    {
        /// <summary>
        /// Protected, so metrics exist only as one of the four tagged subclasses. Key is stored as
        /// given, and nothing here prevents duplicate or null keys within a list.
        /// </summary>
        protected BlipMetric(string key)
        {
            this.Key = key;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string Key { get; }
    }

    /// <summary>
    /// Reply with union tag 1001 that carries a batch of metrics. Each element is written as
    /// [metricTag, [Key, ...]], so a BlipLongMetric starts with tag 1 and a BlipBooleanMetric with
    /// tag 0.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMetricList : BlipMessageFromService
    {
        public BlipMetricList(global::System.Collections.Generic.IReadOnlyList<BlipMetric> metrics)
        {
            this.Metrics = metrics;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Collections.Generic.IReadOnlyList<BlipMetric> Metrics { get; }
    }

    /// <summary>
    /// Target position used by both BlipMoveRuleMessageToService and
    /// BlipMoveRuleGroupMessageToService. Tag 0 is BlipMoveToAbsoluteReference and tag 1 is
    /// BlipMoveToAnchoredReference, and the receiver can tell the two apart only by this tag.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    [global::MessagePack.UnionAttribute(1, typeof(BlipMoveToAnchoredReference))]
    [global::MessagePack.UnionAttribute(0, typeof(BlipMoveToAbsoluteReference))]
    public abstract class BlipMoveReference
    {
        protected BlipMoveReference()
        {
        }
    }

    /// <summary>
    /// Request with union tag 17, written as [17, [RuleGroupID, [refTag, [...]]]], where the inner
    /// pair comes from the BlipMoveReference union.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMoveRuleGroupMessageToService : BlipMessageToService
    {
        public BlipMoveRuleGroupMessageToService(global::System.Guid ruleGroupID, BlipMoveReference moveReference)
        {
            this.RuleGroupID = ruleGroupID;
            this.MoveReference = moveReference;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid RuleGroupID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public BlipMoveReference MoveReference { get; }
    }

    /// <summary>
    /// Request with union tag 18. Unlike the group move, it also carries NewRuleGroupID, so a
    /// single message names both a group and a position.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMoveRuleMessageToService : BlipMessageToService
    {
        public BlipMoveRuleMessageToService(global::System.Guid ruleID, global::System.Guid newRuleGroupID, BlipMoveReference moveReference)
        {
            this.RuleID = ruleID;
            this.NewRuleGroupID = newRuleGroupID;
            this.MoveReference = moveReference;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid RuleID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid NewRuleGroupID { get; }
        [global::MessagePack.KeyAttribute(2)]
        public BlipMoveReference MoveReference { get; }
    }

    /// <summary>
    /// Tag 0 of BlipMoveReference, written as [0, [ToTop]]. Unlike the message classes, ToTop has a
    /// public setter, so a held instance can be changed after construction.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMoveToAbsoluteReference : BlipMoveReference
    {
        public BlipMoveToAbsoluteReference(bool toTop)
        {
            this.ToTop = toTop;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool ToTop { get; set; }
    }

    /// <summary>
    /// Tag 1 of BlipMoveReference, written as [1, [Above, ReferenceID]]. Both properties are
    /// settable, and ReferenceID is not checked against any ID here.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipMoveToAnchoredReference : BlipMoveReference
    {
        public BlipMoveToAnchoredReference(bool above, global::System.Guid referenceID)
        {
            this.Above = above;
            this.ReferenceID = referenceID;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool Above { get; set; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid ReferenceID { get; set; }
    }

    /// <summary>
    /// One observation record, used by both observation lists and by the IP-activity reply. It is
    /// written as an eight-element array in key order.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipObservation
    {
        /// <summary>
        /// observationID is the only optional parameter. It defaults to null, which is written as
        /// nil at key 7. All other values are stored as given, and ExtraFields is kept by
        /// reference.
        /// </summary>
        public BlipObservation(string observationTypeIdentifier, bool success, string username, string ipAddress, global::System.DateTime timestampUTC, global::System.Collections.Generic.IReadOnlyList<BlipExtraFieldValue> extraFields, string countryCode, long? observationID = default)
        {
            this.ObservationTypeIdentifier = observationTypeIdentifier;
            this.Success = success;
            this.username = username;
            this.IPAddress = ipAddress;
            this.TimestampUTC = timestampUTC;
            this.ExtraFields = extraFields;
            this.countryCode = countryCode;
            this.ObservationID = observationID;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string ObservationTypeIdentifier { get; }
        [global::MessagePack.KeyAttribute(1)]
        public bool Success { get; }
        #nullable enable
        /// <summary>
        /// Nullable, so an observation may have a null Username at key 2.
        /// </summary>
        private readonly string? username;
        #nullable restore
        [global::MessagePack.KeyAttribute(2)]
        #nullable enable
        public string? Username { get => this.username; }
        #nullable restore
        [global::MessagePack.KeyAttribute(3)]
        public string IPAddress { get; }
        /// <summary>
        /// The DateTime is stored as given; its Kind is neither checked nor converted in this
        /// class.
        /// </summary>
        [global::MessagePack.KeyAttribute(4)]
        public global::System.DateTime TimestampUTC { get; }
        [global::MessagePack.KeyAttribute(5)]
        public global::System.Collections.Generic.IReadOnlyList<BlipExtraFieldValue> ExtraFields { get; }
        #nullable enable
        private readonly string? countryCode;
        #nullable restore
        [global::MessagePack.KeyAttribute(6)]
        #nullable enable
        public string? CountryCode { get => this.countryCode; }
        #nullable restore
        [global::MessagePack.KeyAttribute(7)]
        public long? ObservationID { get; }
    }

    /// <summary>
    /// Reply with union tag 60 that carries only a list of observations.
    /// BlipQueriedObservationListFromService, tag 61, adds a QueryID to the same list.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipObservationList : BlipMessageFromService
    {
        public BlipObservationList(global::System.Collections.Generic.IReadOnlyList<BlipObservation> observations)
        {
            this.Observations = observations;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Collections.Generic.IReadOnlyList<BlipObservation> Observations { get; }
    }

    /// <summary>
    /// Request with union tag 3 that pairs a BlipOperationalCommand with one string. Parameter is
    /// carried as text and is not interpreted here.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipOperationalCommandMessageToService : BlipMessageToService
    {
        public BlipOperationalCommandMessageToService(BlipOperationalCommand command, string parameter)
        {
            this.Command = command;
            this.Parameter = parameter;
        }

        [global::MessagePack.KeyAttribute(0)]
        public BlipOperationalCommand Command { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string Parameter { get; }
    }

    /// <summary>
    /// Request with union tag 6. The pairing key travels as a string at key 0, next to the
    /// RememberKey flag at key 1.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipPairWithAccountMessageToService : BlipMessageToService
    {
        public BlipPairWithAccountMessageToService(string accountPairingKey, bool rememberKey)
        {
            this.AccountPairingKey = accountPairingKey;
            this.RememberKey = rememberKey;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string AccountPairingKey { get; }
        [global::MessagePack.KeyAttribute(1)]
        public bool RememberKey { get; }
    }

    /// <summary>
    /// Request with union tag 28. It carries one address string and a free-text description, and
    /// neither string is validated here.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipPardonIPAddressMessageToService : BlipMessageToService
    {
        public BlipPardonIPAddressMessageToService(string ipAddress, string description)
        {
            this.IPAddress = ipAddress;
            this.Description = description;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string IPAddress { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string Description { get; }
    }

    /// <summary>
    /// Reply with union tag 61. It keeps the list at key 0, like BlipObservationList, and adds
    /// QueryID at key 1.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipQueriedObservationListFromService : BlipMessageFromService
    {
        public BlipQueriedObservationListFromService(global::System.Collections.Generic.IReadOnlyList<BlipObservation> observations, global::System.Guid queryID)
        {
            this.Observations = observations;
            this.QueryID = queryID;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Collections.Generic.IReadOnlyList<BlipObservation> Observations { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid QueryID { get; }
    }

    /// <summary>
    /// Request with union tag 4. Like BlipMeasureRelayRTTMessageToService, its payload is a single
    /// bool and the tag identifies the request.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipQueryMetricsMessageToService : BlipMessageToService
    {
        public BlipQueryMetricsMessageToService(bool unusedPadding)
        {
            this.UnusedPadding = unusedPadding;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool UnusedPadding { get; }
    }

    /// <summary>
    /// Request with union tag 30. ConditionComponent is declared as UnionBase, so the type written
    /// at key 0 is whatever concrete object the caller passes in.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipQueryObservationsMessageToService : BlipMessageToService
    {
        public BlipQueryObservationsMessageToService(UnionBase conditionComponent, global::System.Guid queryID)
        {
            this.ConditionComponent = conditionComponent;
            this.QueryID = queryID;
        }

        [global::MessagePack.KeyAttribute(0)]
        public UnionBase ConditionComponent { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid QueryID { get; }
    }

    /// <summary>
    /// Request with union tag 9. EntryIDs is passed on exactly as given, whether it is empty or
    /// contains repeated IDs.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipRemoveFromIPListMessageToService : BlipMessageToService
    {
        public BlipRemoveFromIPListMessageToService(global::System.Guid listID, global::System.Collections.Generic.IReadOnlyList<global::System.Guid> entryIDs)
        {
            this.ListID = listID;
            this.EntryIDs = entryIDs;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid ListID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Collections.Generic.IReadOnlyList<global::System.Guid> EntryIDs { get; }
    }

    /// <summary>
    /// Request with union tag 22. NewName is stored as given, including an empty string or null.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipRenameIPListMessageToService : BlipMessageToService
    {
        public BlipRenameIPListMessageToService(global::System.Guid listID, string newName)
        {
            this.ListID = listID;
            this.NewName = newName;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid ListID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string NewName { get; }
    }

    /// <summary>
    /// Request with union tag 16, with the same shape as the rename above: a Guid at key 0 and a
    /// string at key 1.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipRenameRuleGroupMessageToService : BlipMessageToService
    {
        public BlipRenameRuleGroupMessageToService(global::System.Guid ruleGroupID, string name)
        {
            this.RuleGroupID = ruleGroupID;
            this.Name = name;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid RuleGroupID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string Name { get; }
    }

    /// <summary>
    /// Reply with union tag 201 that carries a JobID and a Success flag.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipReportSentResponseMessageFromService : BlipMessageFromService
    {
        public BlipReportSentResponseMessageFromService(global::System.Guid jobID, bool success)
        {
            this.JobID = jobID;
            this.Success = success;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid JobID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public bool Success { get; }
    }

    /// <summary>
    /// Request with union tag 40. Recipients is a single string and is not split or checked here.
    /// CurrentInsteadOfPreviousPeriod is one flag at key 3.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipSendReportNowMessageToService : BlipMessageToService
    {
        public BlipSendReportNowMessageToService(BlipReportType reportType, global::System.Guid jobID, string recipients, bool currentInsteadOfPreviousPeriod)
        {
            this.ReportType = reportType;
            this.JobID = jobID;
            this.Recipients = recipients;
            this.CurrentInsteadOfPreviousPeriod = currentInsteadOfPreviousPeriod;
        }

        [global::MessagePack.KeyAttribute(0)]
        public BlipReportType ReportType { get; }
        [global::MessagePack.KeyAttribute(1)]
        public global::System.Guid JobID { get; }
        [global::MessagePack.KeyAttribute(2)]
        public string Recipients { get; }
        [global::MessagePack.KeyAttribute(3)]
        public bool CurrentInsteadOfPreviousPeriod { get; }
    }

    /// <summary>
    /// Request with union tag 38. Which is a free string, and this class defines no set of accepted
    /// values for it.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipSendTestMailMessageToService : BlipMessageToService
    {
        public BlipSendTestMailMessageToService(string emailAddress, string which)
        {
            this.EmailAddress = emailAddress;
            this.Which = which;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string EmailAddress { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string Which { get; }
    }

    /// <summary>
    /// Request with union tag 33. RDPPort is a ushort, so only 0 to 65535 can be represented; 3389
    /// fits, but a negative port cannot be passed without a cast.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipSetRDPDetectorSettingsMessageToService : BlipMessageToService
    {
        public BlipSetRDPDetectorSettingsMessageToService(bool useRDPSpecialDetection, ushort rdpPort)
        {
            this.UseRDPSpecialDetection = useRDPSpecialDetection;
            this.RDPPort = rdpPort;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool UseRDPSpecialDetection { get; }
        [global::MessagePack.KeyAttribute(1)]
        public ushort RDPPort { get; }
    }

    /// <summary>
    /// Request with union tag 39 that carries six recipient strings at keys 0 to 5. The
    /// constructor's parameter order matches the keys, so swapping two adjacent string arguments at
    /// a call site compiles and puts a value under the wrong key.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipSetReportRecipientsMessageToService : BlipMessageToService
    {
        public BlipSetReportRecipientsMessageToService(string licenseInfo, string startStopInfo, string blockAdd, string blockRemove, string dailyReport, string weeklyReport)
        {
            this.LicenseInfo = licenseInfo;
            this.StartStopInfo = startStopInfo;
            this.BlockAdd = blockAdd;
            this.BlockRemove = blockRemove;
            this.DailyReport = dailyReport;
            this.WeeklyReport = weeklyReport;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string LicenseInfo { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string StartStopInfo { get; }
        [global::MessagePack.KeyAttribute(2)]
        public string BlockAdd { get; }
        [global::MessagePack.KeyAttribute(3)]
        public string BlockRemove { get; }
        [global::MessagePack.KeyAttribute(4)]
        public string DailyReport { get; }
        [global::MessagePack.KeyAttribute(5)]
        public string WeeklyReport { get; }
    }

    /// <summary>
    /// Request with union tag 11 that holds a full rule in eleven keyed members, 0 to 10. The
    /// numeric settings have no range checks, so zero or negative values for RangeMinutes, Count or
    /// BlockDurationMinutes pass through unchanged. RuleResetOnSuccessMode is a plain int, so any
    /// value can be sent.
    /// </summary>
    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipSetRuleMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Parameters follow keys 0 to 10. Several neighbouring parameters share a type, such as
        /// rangeMinutes, count and blockDurationMinutes, so the compiler would not catch a
        /// reordering at a call site.
        /// </summary>
        public BlipSetRuleMessageToService(global::System.Guid ruleID, string ruleName, bool enabled, int rangeMinutes, int count, int blockDurationMinutes, UnionBase conditionComponent, int ruleResetOnSuccessMode, global::System.Guid ruleGroupID, long priority, bool preventShare)
        {
            this.RuleID = ruleID;
            this.RuleName = ruleName;
            this.Enabled = enabled;
            this.RangeMinutes = rangeMinutes;
            this.Count = count;
            this.BlockDurationMinutes = blockDurationMinutes;
            this.ConditionComponent = conditionComponent;
            this.RuleResetOnSuccessMode = ruleResetOnSuccessMode;
            this.RuleGroupID = ruleGroupID;
            this.Priority = priority;
            this.PreventShare = preventShare;
        }

        [global::MessagePack.KeyAttribute(0)]
        public global::System.Guid RuleID { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string RuleName { get; }
        [global::MessagePack.KeyAttribute(2)]
        public bool Enabled { get; }
        [global::MessagePack.KeyAttribute(3)]
        public int RangeMinutes { get; }
        [global::MessagePack.KeyAttribute(4)]
        public int Count { get; }
        [global::MessagePack.KeyAttribute(5)]
        public int BlockDurationMinutes { get; }
        [global::MessagePack.KeyAttribute(6)]
        public UnionBase ConditionComponent { get; }
        [global::MessagePack.KeyAttribute(7)]
        public int RuleResetOnSuccessMode { get; }
        [global::MessagePack.KeyAttribute(8)]
        public global::System.Guid RuleGroupID { get; }
        /// <summary>
        /// Priority is a long, wider than the int settings above, and is sent as given.
        /// </summary>
        [global::MessagePack.KeyAttribute(9)]
        public long Priority { get; }
        [global::MessagePack.KeyAttribute(10)]
        public bool PreventShare { get; }
    }
}
