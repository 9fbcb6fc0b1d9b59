/*
 * Defines the MessagePack contracts exchanged with the service: request types derived from
 * BlipMessageToService, the types registered in the BlipMessageFromService union, a frame type
 * that carries raw bytes, and a small union that says where a rule or rule group is moved. Each
 * concrete type only holds data: its constructor assigns each argument to a property, and no other
 * logic runs. Every property has an integer Key, so MessagePack writes each object as an array
 * indexed by those keys. The sender and the receiver must agree on those keys and on the Union
 * codes, because changing either one breaks decoding between builds.
 */
using MessagePack;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Carries a single flag. The property has no setter, so MessagePack fills it by passing the
    /// value to the constructor parameter whose name matches the property.
    /// </summary>
    [MessagePackObject]
    public class BlipShunAuthenticationMessageToService : BlipMessageToService
    {
        public BlipShunAuthenticationMessageToService(bool becauseOfInvalidation)
        {
            BecauseOfInvalidation = becauseOfInvalidation;
        }

        [Key(0)]
        public bool BecauseOfInvalidation { get; }
    }

    /// <summary>
    /// The message type alone identifies the request. Its one bool key is only stored by the
    /// constructor and carries no meaning in this type.
    /// </summary>
    [MessagePackObject]
    public class BlipMeasureRelayRTTMessageToService : BlipMessageToService
    {
        public BlipMeasureRelayRTTMessageToService(bool dummy)
        {
            Dummy = dummy;
        }

        [Key(0)]
        public bool Dummy { get; }
    }

    /// <summary>
    /// A single flag that the constructor stores exactly as it is passed.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeAllowLoopbackMessageToService : BlipMessageToService
    {
        public BlipChangeAllowLoopbackMessageToService(bool allowLoopbackWhenAccountAssociated)
        {
            AllowLoopbackWhenAccountAssociated = allowLoopbackWhenAccountAssociated;
        }

        [Key(0)]
        public bool AllowLoopbackWhenAccountAssociated { get; }
    }

    /// <summary>
    /// Both values stay plain strings. Nothing here parses or validates the address, so malformed
    /// text, an empty string or null all reach the receiver unchanged.
    /// </summary>
    [MessagePackObject]
    public class BlipPardonIPAddressMessageToService : BlipMessageToService
    {
        public BlipPardonIPAddressMessageToService(string ipAddress, string description)
        {
            IPAddress = ipAddress;
            Description = description;
        }

        [Key(0)]
        public string IPAddress { get; }
        [Key(1)]
        public string Description { get; }
    }

    /// <summary>
    /// Days is stored without a range check, so zero or a negative count is serialized as given.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeGlobalBlockListSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeGlobalBlockListSettingsMessageToService(int days)
        {
            Days = days;
        }

        [Key(0)]
        public int Days { get; }
    }

    /// <summary>
    /// Pairs a condition tree with a Guid supplied by the caller. ConditionComponentMsgPack is
    /// serialized inline as key 0, and the Guid is written as key 1.
    /// </summary>
    [MessagePackObject]
    public class BlipQueryObservationsMessageToService : BlipMessageToService
    {
        public BlipQueryObservationsMessageToService(ConditionComponentMsgPack conditionComponent, Guid queryID)
        {
            ConditionComponent = conditionComponent;
            QueryID = queryID;
        }

        [Key(0)]
        public ConditionComponentMsgPack ConditionComponent { get; }

        [Key(1)]
        public Guid QueryID { get; }
    }

    /// <summary>
    /// The pairing key travels as a plain string next to the RememberKey flag. Neither value is
    /// checked here.
    /// </summary>
    [MessagePackObject]
    public class BlipPairWithAccountMessageToService : BlipMessageToService
    {
        public BlipPairWithAccountMessageToService(string accountPairingKey, bool rememberKey)
        {
            AccountPairingKey = accountPairingKey;
            RememberKey = rememberKey;
        }

        [Key(0)]
        public string AccountPairingKey { get; }
        [Key(1)]
        public bool RememberKey { get; }
    }

    /// <summary>
    /// Only the type identifies this request. The single bool key is stored as passed.
    /// </summary>
    [MessagePackObject]
    public class BlipUnpairWithAccountMessageToService : BlipMessageToService
    {
        public BlipUnpairWithAccountMessageToService(bool placeholder)
        {
            Placeholder = placeholder;
        }

        [Key(0)]
        public bool Placeholder { get; }
    }

    /// <summary>
    /// Both strings are sent as they are, with no encoding or masking in this type. Null values are
    /// written as nil.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeMaxMindSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeMaxMindSettingsMessageToService(string accountID, string licenseKey)
        {
            AccountID = accountID;
            LicenseKey = licenseKey;
        }

        [Key(0)]
        public string AccountID { get; }
        [Key(1)]
        public string LicenseKey { get; }
    }

    /// <summary>
    /// The provider is chosen by a free-form string. No set of allowed values is enforced here.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeSetBlockingProviderSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeSetBlockingProviderSettingsMessageToService(string blockingProvider)
        {
            BlockingProvider = blockingProvider;
        }

        [Key(0)]
        public string BlockingProvider { get; }
    }

    /// <summary>
    /// The caller supplies the list's Guid. The BlipIPListType value is written with MessagePack's
    /// default enum handling, which stores the underlying integer, so renumbering that enum changes
    /// what older peers read.
    /// </summary>
    [MessagePackObject]
    public class BlipAddIPListMessageToService : BlipMessageToService
    {
        public BlipAddIPListMessageToService(Guid listID, string listName, BlipIPListType listType)
        {
            ListID = listID;
            ListName = listName;
            ListType = listType;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public string ListName { get; }
        [Key(2)]
        public BlipIPListType ListType { get; }
    }

    /// <summary>
    /// The largest request here has eleven keys, 0 through 10, in the same order as the constructor
    /// parameters. RuleResetOnSuccessMode is a plain int rather than an enum, so any integer passes
    /// through unchecked. Example: a rule built with enabled true and priority 5 is written as an
    /// eleven-element array whose element 2 is true and element 9 is 5.
    /// </summary>
    [MessagePackObject]
    public class BlipSetRuleMessageToService : BlipMessageToService
    {
        public BlipSetRuleMessageToService(Guid ruleID, string ruleName, bool enabled, int rangeMinutes, int count, int blockDurationMinutes, ConditionComponentMsgPack conditionComponent, int ruleResetOnSuccessMode, Guid ruleGroupID, long priority, bool preventShare)
        {
            RuleID = ruleID;
            RuleName = ruleName;
            Enabled = enabled;
            RangeMinutes = rangeMinutes;
            Count = count;
            BlockDurationMinutes = blockDurationMinutes;
            ConditionComponent = conditionComponent;
            RuleResetOnSuccessMode = ruleResetOnSuccessMode;
            RuleGroupID = ruleGroupID;
            Priority = priority;
            PreventShare = preventShare;
        }

        /// <summary>
        /// The key numbers, not the order of the property declarations, fix each value's position
        /// in the serialized array. Renumbering a key moves that value on the wire.
        /// </summary>
        [Key(0)]
        public Guid RuleID { get; }
        [Key(1)]
        public string RuleName { get; }
        [Key(2)]
        public bool Enabled { get; }
        [Key(3)]
        public int RangeMinutes { get; }
        [Key(4)]
        public int Count { get; }
        [Key(5)]
        public int BlockDurationMinutes { get; }
        [Key(6)]
        public ConditionComponentMsgPack ConditionComponent { get; }
        [Key(7)]
        public int RuleResetOnSuccessMode { get; }
        [Key(8)]
        public Guid RuleGroupID { get; }
        [Key(9)]
        public long Priority { get; }
        [Key(10)]
        public bool PreventShare { get; }
    }

    /// <summary>
    /// Carries only the Guid of the rule to delete.
    /// </summary>
    [MessagePackObject]
    public class BlipDeleteRuleMessageToService : BlipMessageToService
    {
        public BlipDeleteRuleMessageToService(Guid ruleID)
        {
            RuleID = ruleID;
        }

        [Key(0)]
        public Guid RuleID { get; }
    }

    /// <summary>
    /// Two rule Guids with no check that they differ. Passing the same Guid twice is accepted and
    /// serialized as given.
    /// </summary>
    [MessagePackObject]
    public class BlipSwapRulesMessageToService : BlipMessageToService
    {
        public BlipSwapRulesMessageToService(Guid firstRuleID, Guid secondRuleID)
        {
            FirstRuleID = firstRuleID;
            SecondRuleID = secondRuleID;
        }

        [Key(0)]
        public Guid FirstRuleID { get; }
        [Key(1)]
        public Guid SecondRuleID { get; }
    }

    /// <summary>
    /// The rule-group counterpart of the rule swap. Here too the two Guids are not compared.
    /// </summary>
    [MessagePackObject]
    public class BlipSwapRuleGroupsMessageToService : BlipMessageToService
    {
        public BlipSwapRuleGroupsMessageToService(Guid firstRuleGroupID, Guid secondRuleGroupID)
        {
            FirstRuleGroupID = firstRuleGroupID;
            SecondRuleGroupID = secondRuleGroupID;
        }

        [Key(0)]
        public Guid FirstRuleGroupID { get; }
        [Key(1)]
        public Guid SecondRuleGroupID { get; }
    }

    /// <summary>
    /// Names the list by Guid and carries the replacement name. An empty or null name is not
    /// rejected here.
    /// </summary>
    [MessagePackObject]
    public class BlipRenameIPListMessageToService : BlipMessageToService
    {
        public BlipRenameIPListMessageToService(Guid listID, string newName)
        {
            ListID = listID;
            NewName = newName;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public string NewName { get; }
    }

    /// <summary>
    /// Carries only the Guid of the IP list to delete.
    /// </summary>
    [MessagePackObject]
    public class BlipDeleteIPListMessageToService : BlipMessageToService
    {
        public BlipDeleteIPListMessageToService(Guid listID)
        {
            ListID = listID;
        }

        [Key(0)]
        public Guid ListID { get; }
    }

    /// <summary>
    /// Carries the group's Guid and its new name, with no checks on either.
    /// </summary>
    [MessagePackObject]
    public class BlipRenameRuleGroupMessageToService : BlipMessageToService
    {
        public BlipRenameRuleGroupMessageToService(Guid ruleGroupID, string name)
        {
            RuleGroupID = ruleGroupID;
            Name = name;
        }

        [Key(0)]
        public Guid RuleGroupID { get; }
        [Key(1)]
        public string Name { get; }
    }

    /// <summary>
    /// MoveReference is declared as the abstract union base. MessagePack therefore writes it as a
    /// union-code/object pair, and the receiver learns which concrete reference type was sent.
    /// </summary>
    [MessagePackObject]
    public class BlipMoveRuleMessageToService : BlipMessageToService
    {
        public BlipMoveRuleMessageToService(Guid ruleID, Guid newRuleGroupID, BlipMoveReference moveReference)
        {
            RuleID = ruleID;
            NewRuleGroupID = newRuleGroupID;
            MoveReference = moveReference;
        }

        [Key(0)]
        public Guid RuleID { get; }
        [Key(1)]
        public Guid NewRuleGroupID { get; }
        [Key(2)]
        public BlipMoveReference MoveReference { get; }
    }

    /// <summary>
    /// Works like the rule move but has no target group, only the group's Guid and the position
    /// reference.
    /// </summary>
    [MessagePackObject]
    public class BlipMoveRuleGroupMessageToService : BlipMessageToService
    {
        public BlipMoveRuleGroupMessageToService(Guid ruleGroupID, BlipMoveReference moveReference)
        {
            RuleGroupID = ruleGroupID;
            MoveReference = moveReference;
        }

        [Key(0)]
        public Guid RuleGroupID { get; }
        [Key(1)]
        public BlipMoveReference MoveReference { get; }
    }

    /// <summary>
    /// Carries only the Guid of the rule group to delete.
    /// </summary>
    [MessagePackObject]
    public class BlipDeleteRuleGroupMessageToService : BlipMessageToService
    {
        public BlipDeleteRuleGroupMessageToService(Guid ruleGroupID)
        {
            RuleGroupID = ruleGroupID;
        }

        [Key(0)]
        public Guid RuleGroupID { get; }
    }

    /// <summary>
    /// Union code 0 marks an absolute position and code 1 a position anchored to another item. A
    /// new subclass must be registered here with an unused code before it can be serialized through
    /// this base, and existing codes must keep their meaning.
    /// </summary>
    [MessagePackObject]
    [Union(0, typeof(BlipMoveToAbsoluteReference))]
    [Union(1, typeof(BlipMoveToAnchoredReference))]
    public abstract class BlipMoveReference
    {
    }

    /// <summary>
    /// Holds one bool that chooses between the two absolute positions.
    /// </summary>
    [MessagePackObject]
    public class BlipMoveToAbsoluteReference : BlipMoveReference
    {
        public BlipMoveToAbsoluteReference(bool toTop)
        {
            ToTop = toTop;
        }

        /// <summary>
        /// Unlike the message types, these reference types have public setters, so an instance can
        /// still be changed after it is constructed.
        /// </summary>
        [Key(0)]
        public bool ToTop { get; set; }
    }

    /// <summary>
    /// Pairs a bool with the Guid of the item the position is relative to.
    /// </summary>
    [MessagePackObject]
    public class BlipMoveToAnchoredReference : BlipMoveReference
    {
        public BlipMoveToAnchoredReference(bool above, Guid referenceID)
        {
            Above = above;
            ReferenceID = referenceID;
        }

        /// <summary>
        /// Above is key 0 and ReferenceID is key 1. Swapping these numbers would make peers read
        /// the values in the wrong slots.
        /// </summary>
        [Key(0)]
        public bool Above { get; set; }
        [Key(1)]
        public Guid ReferenceID { get; set; }
    }

    /// <summary>
    /// The caller supplies both the group's Guid and its priority, a long. Nothing here checks
    /// whether the priority is unique.
    /// </summary>
    [MessagePackObject]
    public class BlipAddRuleGroupMessageToService : BlipMessageToService
    {
        public BlipAddRuleGroupMessageToService(Guid ruleGroupID, string name, long priority)
        {
            RuleGroupID = ruleGroupID;
            Name = name;
            Priority = priority;
        }

        [Key(0)]
        public Guid RuleGroupID { get; }
        [Key(1)]
        public string Name { get; }
        [Key(2)]
        public long Priority { get; }
    }

    /// <summary>
    /// Adds one entry whose EntryID is supplied by the caller. The IP, description and country code
    /// are all unchecked strings, and null is written as nil.
    /// </summary>
    [MessagePackObject]
    public class BlipAddToIPListMessageToService : BlipMessageToService
    {
        public BlipAddToIPListMessageToService(Guid listID, Guid entryID, string ip, string description, string countryCode)
        {
            ListID = listID;
            EntryID = entryID;
            IP = ip;
            Description = description;
            CountryCode = countryCode;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public Guid EntryID { get; }
        [Key(2)]
        public string IP { get; }
        [Key(3)]
        public string Description { get; }
        [Key(4)]
        public string CountryCode { get; }
    }

    /// <summary>
    /// Not a message itself, since it does not derive from BlipMessageToService. It serves as the
    /// element type of BlipAddMultiToIPListMessageToService.Entries and has no country code, unlike
    /// the single-entry add.
    /// </summary>
    [MessagePackObject]
    public class BlipAddMultiToIPListEntry
    {
        public BlipAddMultiToIPListEntry(Guid entryID, string ip, string description)
        {
            EntryID = entryID;
            IP = ip;
            Description = description;
        }

        [Key(0)]
        public Guid EntryID { get; }
        [Key(1)]
        public string IP { get; }
        [Key(2)]
        public string Description { get; }
    }

    /// <summary>
    /// The constructor keeps the caller's list reference without copying it, so changes the caller
    /// makes before serialization are included. An empty list is written as a zero-length array,
    /// and a null list is written as nil.
    /// </summary>
    [MessagePackObject]
    public class BlipAddMultiToIPListMessageToService : BlipMessageToService
    {
        public BlipAddMultiToIPListMessageToService(Guid listID, IReadOnlyList<BlipAddMultiToIPListEntry> entries)
        {
            ListID = listID;
            Entries = entries;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public IReadOnlyList<BlipAddMultiToIPListEntry> Entries { get; }
    }

    /// <summary>
    /// One new description applies to every Guid in EntryIDs. Duplicate Guids in the list are not
    /// filtered here.
    /// </summary>
    [MessagePackObject]
    public class BlipEditIPListEntryMessageToService : BlipMessageToService
    {
        public BlipEditIPListEntryMessageToService(Guid listID, IReadOnlyList<Guid> entryIDs, string newDescription)
        {
            ListID = listID;
            EntryIDs = entryIDs;
            NewDescription = newDescription;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public IReadOnlyList<Guid> EntryIDs { get; }
        [Key(2)]
        public string NewDescription { get; }
    }

    /// <summary>
    /// Removes the listed entries from the list named by ListID. The EntryIDs list is kept by
    /// reference, just as in the edit message.
    /// </summary>
    [MessagePackObject]
    public class BlipRemoveFromIPListMessageToService : BlipMessageToService
    {
        public BlipRemoveFromIPListMessageToService(Guid listID, IReadOnlyList<Guid> entryIDs)
        {
            ListID = listID;
            EntryIDs = entryIDs;
        }

        [Key(0)]
        public Guid ListID { get; }
        [Key(1)]
        public IReadOnlyList<Guid> EntryIDs { get; }
    }

    /// <summary>
    /// Carries the reply to an authentication challenge as one string and does not transform it.
    /// </summary>
    [MessagePackObject]
    public class BlipAuthenticateRespondToChallengeMessageToService : BlipMessageToService
    {
        public BlipAuthenticateRespondToChallengeMessageToService(string challengeResponse)
        {
            ChallengeResponse = challengeResponse;
        }

        [Key(0)]
        public string ChallengeResponse { get; }
    }

    /// <summary>
    /// The property is declared before the constructor. This has no effect on the wire, because
    /// only the Key number fixes its position.
    /// </summary>
    [MessagePackObject]
    public class BlipSubscribeToMessageToService : BlipMessageToService
    {
        [Key(0)]
        public BlipSubscribeToMessageToServiceSubscriptionType SubscriptionType { get; }

        public BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType subscriptionType)
        {
            SubscriptionType = subscriptionType;
        }
    }

    /// <summary>
    /// The type alone is the request. Its bool key is only stored as passed.
    /// </summary>
    [MessagePackObject]
    public class BlipQueryMetricsMessageToService : BlipMessageToService
    {
        [Key(0)]
        public bool UnusedPadding { get; }

        public BlipQueryMetricsMessageToService(bool unusedPadding)
        {
            UnusedPadding = unusedPadding;
        }
    }

    /// <summary>
    /// Carries one free-form string and does nothing else.
    /// </summary>
    [MessagePackObject]
    public class BlipTestWriteMessageToService : BlipMessageToService
    {
        public BlipTestWriteMessageToService(string test)
        {
            Test = test;
        }

        [Key(0)]
        public string Test { get; }
    }

    /// <summary>
    /// RDPPort is a ushort, so only values from 0 to 65535 can be sent. A larger port number cannot
    /// be represented and has to be rejected before construction.
    /// </summary>
    [MessagePackObject]
    public class BlipSetRDPDetectorSettingsMessageToService : BlipMessageToService
    {
        public BlipSetRDPDetectorSettingsMessageToService(bool useRDPSpecialDetection, ushort rdpPort)
        {
            UseRDPSpecialDetection = useRDPSpecialDetection;
            RDPPort = rdpPort;
        }

        [Key(0)]
        public bool UseRDPSpecialDetection { get; }
        [Key(1)]
        public ushort RDPPort { get; }
    }

    /// <summary>
    /// Pairs an operation enum with one string parameter. Commands that take no argument still
    /// occupy key 1, which can be null.
    /// </summary>
    [MessagePackObject]
    public class BlipOperationalCommandMessageToService : BlipMessageToService
    {
        public BlipOperationalCommandMessageToService(BlipOperationalCommand command, string parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        [Key(0)]
        public BlipOperationalCommand Command { get; }
        [Key(1)]
        public string Parameter { get; }
    }

    /// <summary>
    /// Like the other padding-only requests, the type is the whole request, and its bool key is
    /// only stored.
    /// </summary>
    [MessagePackObject]
    public class BlipTriggerLicenseCheckMessageToService : BlipMessageToService
    {
        public BlipTriggerLicenseCheckMessageToService(bool unusedPadding)
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    /// <summary>
    /// Another request identified by type alone, with a single stored bool.
    /// </summary>
    [MessagePackObject]
    public class BlipSimulateUnlicensedMessageToService : BlipMessageToService
    {
        public BlipSimulateUnlicensedMessageToService(bool unusedPadding)
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    /// <summary>
    /// Another request identified by type alone, with a single stored bool.
    /// </summary>
    [MessagePackObject]
    public class BlipTriggerCertificateRenewMessageToService : BlipMessageToService
    {
        public BlipTriggerCertificateRenewMessageToService(bool unusedPadding)
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    /// <summary>
    /// Another request identified by type alone, with a single stored bool.
    /// </summary>
    [MessagePackObject]
    public class BlipDetectTransportTypeMessageToService : BlipMessageToService
    {
        public BlipDetectTransportTypeMessageToService(bool unusedPadding)
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    /// <summary>
    /// EmptySettings travels alongside every field. Port is a nullable long, and a null port is
    /// written as nil. The password is carried as two byte arrays, a salt and an encrypted value,
    /// and both are kept by reference rather than copied.
    /// </summary>
    [MessagePackObject]
    public class BlipSetSMTPSettingsMessageToService : BlipMessageToService
    {
        [Key(0)]
        public bool EmptySettings { get; }
        [Key(1)]
        public string Host { get; }
        [Key(2)]
        public long? Port { get; }
        [Key(3)]
        public string TLSMode { get; }
        [Key(4)]
        public string Username { get; }
        [Key(5)]
        public byte[] PasswordSalt { get; }
        [Key(6)]
        public byte[] PasswordEncrypted { get; }
        [Key(7)]
        public string SendFrom { get; }

        public BlipSetSMTPSettingsMessageToService(bool emptySettings, string host, long? port, string tlsMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom)
        {
            EmptySettings = emptySettings;
            Host = host;
            Port = port;
            TLSMode = tlsMode;
            Username = username;
            PasswordSalt = passwordSalt;
            PasswordEncrypted = passwordEncrypted;
            SendFrom = sendFrom;
        }
    }

    /// <summary>
    /// Port is a plain long here rather than nullable, so a verification always carries a port.
    /// VerificationID is a caller-supplied Guid, and BlipVerifySMTPResponseMessageFromService
    /// carries a Guid of the same name as its key 0.
    /// </summary>
    [MessagePackObject]
    public class BlipVerifySMTPSettingsMessageToService : BlipMessageToService
    {
        public BlipVerifySMTPSettingsMessageToService(string host, long port, string tlsMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom, string sendVerificationTo, Guid verificationID)
        {
            Host = host;
            Port = port;
            TLSMode = tlsMode;
            Username = username;
            PasswordSalt = passwordSalt;
            PasswordEncrypted = passwordEncrypted;
            SendFrom = sendFrom;
            SendVerificationTo = sendVerificationTo;
            VerificationID = verificationID;
        }

        [Key(0)]
        public string Host { get; }
        [Key(1)]
        public long Port { get; }
        [Key(2)]
        public string TLSMode { get; }
        [Key(3)]
        public string Username { get; }
        [Key(4)]
        public byte[] PasswordSalt { get; }
        [Key(5)]
        public byte[] PasswordEncrypted { get; }
        [Key(6)]
        public string SendFrom { get; }
        [Key(7)]
        public string SendVerificationTo { get; }
        [Key(8)]
        public Guid VerificationID { get; }
    }

    /// <summary>
    /// Carries a target address and a free-form Which string. Neither value is parsed here.
    /// </summary>
    [MessagePackObject]
    public class BlipSendTestMailMessageToService : BlipMessageToService
    {
        public BlipSendTestMailMessageToService(string emailAddress, string which)
        {
            EmailAddress = emailAddress;
            Which = which;
        }

        [Key(0)]
        public string EmailAddress { get; }
        [Key(1)]
        public string Which { get; }
    }

    /// <summary>
    /// Each of the six recipient settings is a single string. Any separator format inside those
    /// strings is not parsed or checked here.
    /// </summary>
    [MessagePackObject]
    public class BlipSetReportRecipientsMessageToService : BlipMessageToService
    {
        public BlipSetReportRecipientsMessageToService(string licenseInfo, string startStopInfo, string blockAdd, string blockRemove, string dailyReport, string weeklyReport)
        {
            LicenseInfo = licenseInfo;
            StartStopInfo = startStopInfo;
            BlockAdd = blockAdd;
            BlockRemove = blockRemove;
            DailyReport = dailyReport;
            WeeklyReport = weeklyReport;
        }

        [Key(0)]
        public string LicenseInfo { get; }
        [Key(1)]
        public string StartStopInfo { get; }
        [Key(2)]
        public string BlockAdd { get; }
        [Key(3)]
        public string BlockRemove { get; }
        [Key(4)]
        public string DailyReport { get; }
        [Key(5)]
        public string WeeklyReport { get; }
    }

    /// <summary>
    /// JobID is a caller-supplied Guid. The flag chooses between the current and previous period,
    /// while the recipient string is passed through untouched.
    /// </summary>
    [MessagePackObject]
    public class BlipSendReportNowMessageToService : BlipMessageToService
    {
        public BlipSendReportNowMessageToService(BlipReportType reportType, Guid jobID, string recipients, bool currentInsteadOfPreviousPeriod)
        {
            ReportType = reportType;
            JobID = jobID;
            Recipients = recipients;
            CurrentInsteadOfPreviousPeriod = currentInsteadOfPreviousPeriod;
        }

        [Key(0)]
        public BlipReportType ReportType { get; }
        [Key(1)]
        public Guid JobID { get; }
        [Key(2)]
        public string Recipients { get; }
        [Key(3)]
        public bool CurrentInsteadOfPreviousPeriod { get; }
    }

    /// <summary>
    /// The IP is an unparsed string and is paired with a caller-supplied job Guid.
    /// </summary>
    [MessagePackObject]
    public class BlipLookupIPActivityInfoMessageToService : BlipMessageToService
    {
        public BlipLookupIPActivityInfoMessageToService(string ip, Guid jobID)
        {
            IP = ip;
            JobID = jobID;
        }

        [Key(0)]
        public string IP { get; }
        [Key(1)]
        public Guid JobID { get; }
    }

    /// <summary>
    /// Nothing checks that StartUTC precedes EndUTC or that either value is actually in UTC. The
    /// Include value is written as its underlying enum integer.
    /// </summary>
    [MessagePackObject]
    public class BlipAccessReportQueryMessageToService : BlipMessageToService
    {
        public BlipAccessReportQueryMessageToService(DateTime startUTC, DateTime endUTC, BlipAccessReportInclude include, Guid queryID)
        {
            StartUTC = startUTC;
            EndUTC = endUTC;
            Include = include;
            QueryID = queryID;
        }

        [Key(0)]
        public DateTime StartUTC { get; }
        [Key(1)]
        public DateTime EndUTC { get; }
        [Key(2)]
        public BlipAccessReportInclude Include { get; }
        [Key(3)]
        public Guid QueryID { get; }
    }

    /// <summary>
    /// Each concrete type is written with the integer code shown here. The codes are grouped with
    /// gaps: 0, 10–12, 50, 60–61, 100–101, 200–201, 300, 400, 900–902, 990 and 1001. An unused
    /// number can be given to a new type, but reassigning an existing code would make older peers
    /// decode the wrong type.
    /// </summary>
    [MessagePackObject]
    [Union(  0, typeof(BlipHelloFromService))]
    [Union( 10, typeof(BlipAuthenticationChallengeMessageFromService))]
    [Union( 11, typeof(BlipAuthenticationResponseMessageFromService))]
    [Union( 12, typeof(BlipAuthenticationShunnedMessageFromService))]
    [Union( 50, typeof(BlipForwardedLog))]
    [Union( 60, typeof(BlipObservationList))]
    [Union( 61, typeof(BlipQueriedObservationListFromService))]
    [Union(100, typeof(BlipUpdateDataSnapshotMessageFromService))]
    [Union(101, typeof(BlipUpdateDataIncrementalMessageFromService))]
    [Union(200, typeof(BlipVerifySMTPResponseMessageFromService))]
    [Union(201, typeof(BlipReportSentResponseMessageFromService))]
    [Union(300, typeof(BlipLookupIPActivityResponseMessageFromService))]
    [Union(400, typeof(BlipAccessReportResponseMessageFromService))]
    [Union(900, typeof(BlipUpgradeFailureResponseMessageFromService))]
    [Union(901, typeof(BlipUpgradeDownloadProgressResponseMessageFromService))]
    [Union(902, typeof(BlipUpgradePrepareSpecificVersionResponseMessageFromService))]
    [Union(990, typeof(BlipTransportTypeMessageFromService))]
    [Union(1001, typeof(BlipMetricList))]
    public abstract class BlipMessageFromService
    {
    }

    /// <summary>
    /// Wraps a byte payload with a message Guid, three integers and a four-byte mask. This type
    /// does not derive from BlipMessageFromService and is absent from that union.
    /// </summary>
    [MessagePackObject]
    public class BlipMessageFrame
    {
        /// <summary>
        /// The contents array is stored by reference, so the caller must not change it before
        /// serialization. The mask is passed as a named value tuple.
        /// </summary>
        public BlipMessageFrame(Guid messageID, int messageSequence, int messageFrameNumber, byte[] messageContents, int maxFrameNumber, (byte maskA, byte maskB, byte maskC, byte maskD) mask)
        {
            MessageID = messageID;
            MessageSequence = messageSequence;
            MessageFrameNumber = messageFrameNumber;
            MessageContents = messageContents;
            MaxFrameNumber = maxFrameNumber;
            Mask = mask;
        }

        [Key(0)]
        public Guid MessageID { get; }

        [Key(1)]
        public int MessageSequence { get; }

        [Key(2)]
        public int MessageFrameNumber { get; }

        /// <summary>
        /// Raw bytes are written as MessagePack binary. A null array is written as nil.
        /// </summary>
        [Key(3)]
        public byte[] MessageContents { get; }

        [Key(4)]
        public int MaxFrameNumber { get; }

        /// <summary>
        /// MessagePack writes this value tuple as a four-element array in maskA to maskD order.
        /// </summary>
        [Key(5)]
        public (byte maskA, byte maskB, byte maskC, byte maskD) Mask { get; }
    }

    /// <summary>
    /// Union code 100 in BlipMessageFromService. It pairs a full snapshot object with a connection
    /// Guid.
    /// </summary>
    [MessagePackObject]
    public class BlipUpdateDataSnapshotMessageFromService : BlipMessageFromService
    {
        public BlipUpdateDataSnapshotMessageFromService(BlipDataSnapshotMessage snapshotMessage, Guid connectionID)
        {
            SnapshotMessage = snapshotMessage;
            ConnectionID = connectionID;
        }

        [Key(0)]
        public BlipDataSnapshotMessage SnapshotMessage { get; }
        [Key(1)]
        public Guid ConnectionID { get; }
    }

    /// <summary>
    /// Union code 101. It has the same shape as the snapshot message but carries an incremental
    /// update instead.
    /// </summary>
    [MessagePackObject]
    public class BlipUpdateDataIncrementalMessageFromService : BlipMessageFromService
    {
        public BlipUpdateDataIncrementalMessageFromService(BlipDataIncrementalUpdateMessage incrementalUpdateMessage, Guid connectionID)
        {
            IncrementalUpdateMessage = incrementalUpdateMessage;
            ConnectionID = connectionID;
        }

        [Key(0)]
        public BlipDataIncrementalUpdateMessage IncrementalUpdateMessage { get; }
        [Key(1)]
        public Guid ConnectionID { get; }
    }

    /// <summary>
    /// Union code 990. It returns a transport description as a string together with a response
    /// Guid.
    /// </summary>
    [MessagePackObject]
    public class BlipTransportTypeMessageFromService : BlipMessageFromService
    {
        public BlipTransportTypeMessageFromService(string transportType, Guid responseID)
        {
            TransportType = transportType;
            ResponseID = responseID;
        }

        [Key(0)]
        public string TransportType { get; }
        [Key(1)]
        public Guid ResponseID { get; }
    }

    /// <summary>
    /// Union code 200. VerificationID is declared first as key 0, ahead of the constructor, and the
    /// three strings follow at keys 1 to 3.
    /// </summary>
    [MessagePackObject]
    public class BlipVerifySMTPResponseMessageFromService : BlipMessageFromService
    {
        [Key(0)]
        public Guid VerificationID { get; }

        public BlipVerifySMTPResponseMessageFromService(Guid verificationID, string verificationCode, string protocolLog, string errorMessage)
        {
            VerificationID = verificationID;
            VerificationCode = verificationCode;
            ProtocolLog = protocolLog;
            ErrorMessage = errorMessage;
        }

        [Key(1)]
        public string VerificationCode { get; }
        [Key(2)]
        public string ProtocolLog { get; }
        [Key(3)]
        public string ErrorMessage { get; }
    }
}
