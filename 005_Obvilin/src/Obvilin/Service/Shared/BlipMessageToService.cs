/*
 * Defines immutable MessagePack message classes exchanged with the service. Ten derive from
 * BlipMessageToService, one from BlipMessageFromService, and BlipTextMetric extends BlipMetric.
 * Each class sets its get-only properties in its constructor. The integer [Key(n)] indices fix
 * each value's position in the serialised array, so renumbering or reordering keys breaks
 * compatibility with peers that use the existing layout.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipSetSMTPSettingsMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Port is nullable here, unlike in BlipVerifySMTPSettingsMessageToService. The password is
        /// carried as two byte arrays, a salt and an encrypted form, and EmptySettings takes key 0
        /// ahead of the connection fields.
        /// </summary>
        public BlipSetSMTPSettingsMessageToService(bool emptySettings, string host, long? port, string tlsMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom) : base()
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
    }

    [MessagePackObject]
    public class BlipShunAuthenticationMessageToService : BlipMessageToService
    {
        /// <summary>
        /// The only payload is one bool at key 0.
        /// </summary>
        public BlipShunAuthenticationMessageToService(bool becauseOfInvalidation) : base()
        {
            BecauseOfInvalidation = becauseOfInvalidation;
        }

        [Key(0)]
        public bool BecauseOfInvalidation { get; }
    }

    [MessagePackObject]
    public class BlipSimulateUnlicensedMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Like the other single-bool messages below, this has no payload besides the one bool at
        /// key 0.
        /// </summary>
        public BlipSimulateUnlicensedMessageToService(bool unusedPadding) : base()
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    [MessagePackObject]
    public class BlipSubscribeToMessageToService : BlipMessageToService
    {
        public BlipSubscribeToMessageToService(BlipSubscribeToMessageToServiceSubscriptionType subscriptionType) : base()
        {
            SubscriptionType = subscriptionType;
        }

        [Key(0)]
        public BlipSubscribeToMessageToServiceSubscriptionType SubscriptionType { get; }
    }

    [MessagePackObject]
    public class BlipSwapRuleGroupsMessageToService : BlipMessageToService
    {
        /// <summary>
        /// The two ids go to keys 0 and 1 in the order they are passed, so the receiver can tell
        /// first from second.
        /// </summary>
        public BlipSwapRuleGroupsMessageToService(Guid firstRuleGroupID, Guid secondRuleGroupID) : base()
        {
            FirstRuleGroupID = firstRuleGroupID;
            SecondRuleGroupID = secondRuleGroupID;
        }

        [Key(0)]
        public Guid FirstRuleGroupID { get; }

        [Key(1)]
        public Guid SecondRuleGroupID { get; }
    }

    [MessagePackObject]
    public class BlipSwapRulesMessageToService : BlipMessageToService
    {
        public BlipSwapRulesMessageToService(Guid firstRuleID, Guid secondRuleID) : base()
        {
            FirstRuleID = firstRuleID;
            SecondRuleID = secondRuleID;
        }

        [Key(0)]
        public Guid FirstRuleID { get; }

        [Key(1)]
        public Guid SecondRuleID { get; }
    }

    [MessagePackObject]
    public class BlipTestWriteMessageToService : BlipMessageToService
    {
        public BlipTestWriteMessageToService(string test) : base()
        {
            Test = test;
        }

        [Key(0)]
        public string Test { get; }
    }

    [MessagePackObject]
    public class BlipTextMetric : BlipMetric, IDumpable
    {
        /// <summary>
        /// The key string is handed to the BlipMetric base, and Value is stored at key 1.
        /// </summary>
        public BlipTextMetric(string key, string value) : base(key)
        {
            Value = value;
        }

        [Key(1)]
        public string Value { get; }

        /// <summary>
        /// Appends Key=Value with no trailing separator or newline, so a caller dumping several
        /// metrics must add its own delimiter. For example, key "cpu" and value "5" append cpu=5. A
        /// null Value appends nothing after the '='.
        /// </summary>
        public void Dump(System.Text.StringBuilder sb)
        {
            sb.Append(Key);
            sb.Append('=');
            sb.Append(Value);
        }
    }

    [MessagePackObject]
    public class BlipTransportTypeMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// ResponseID is a Guid at key 1, stored next to the transport type string at key 0.
        /// </summary>
        public BlipTransportTypeMessageFromService(string transportType, Guid responseID) : base()
        {
            TransportType = transportType;
            ResponseID = responseID;
        }

        [Key(0)]
        public string TransportType { get; }

        [Key(1)]
        public Guid ResponseID { get; }
    }

    [MessagePackObject]
    public class BlipTriggerCertificateRenewMessageToService : BlipMessageToService
    {
        public BlipTriggerCertificateRenewMessageToService(bool unusedPadding) : base()
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    [MessagePackObject]
    public class BlipTriggerLicenseCheckMessageToService : BlipMessageToService
    {
        public BlipTriggerLicenseCheckMessageToService(bool unusedPadding) : base()
        {
            UnusedPadding = unusedPadding;
        }

        [Key(0)]
        public bool UnusedPadding { get; }
    }

    [MessagePackObject]
    public class BlipUnpairWithAccountMessageToService : BlipMessageToService
    {
        /// <summary>
        /// As with the trigger messages above, one bool at key 0 is the only field.
        /// </summary>
        public BlipUnpairWithAccountMessageToService(bool placeholder) : base()
        {
            Placeholder = placeholder;
        }

        [Key(0)]
        public bool Placeholder { get; }
    }
}
