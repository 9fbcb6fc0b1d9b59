/*
 * Defines the MessagePack messages exchanged with the web service. The service sends replies to
 * the app about an access report batch and the authentication steps. The app sends requests to
 * query reports, manage IP lists and rule groups, authenticate and change settings, and a boolean
 * metric type is defined as well. Each type is immutable, with its constructor setting get-only
 * properties, and the integer in each Key attribute fixes that member's position in the serialized
 * array. Changing or reusing a key number therefore alters the wire format that both sides must
 * agree on.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace Obvilin.Service.Shared
{
    // The "Blip" messages (.NET <-> web service)


    // Messages from server to our app (i.e. not including some protocol-level messages)

    [MessagePackObject]
    public class BlipAccessReportResponseMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// MessagePack rebuilds these types through their constructors, matching parameters to the
        /// keyed members, so constructor parameters must stay in line with the keys.
        /// </summary>
        public BlipAccessReportResponseMessageFromService(IReadOnlyList<BlipObservation> observations, bool moreObservations, Guid queryID)
        {
            Observations = observations;
            MoreObservations = moreObservations;
            QueryID = queryID;
        }

        [Key(0)]
        public IReadOnlyList<BlipObservation>
            Observations { get; }

        [Key(1)]
        public bool
            MoreObservations { get; }

        [Key(2)]
        public Guid
            QueryID { get; }
    }

    [MessagePackObject]
    public class BlipAuthenticationChallengeMessageFromService : BlipMessageFromService
    {
        public BlipAuthenticationChallengeMessageFromService(string challengeToken, string responseInstructionHint)
        {
            ChallengeToken = challengeToken;
            ResponseInstructionHint = responseInstructionHint;
        }

        [Key(0)]
        public string ChallengeToken { get; }

        [Key(1)]
        public string ResponseInstructionHint { get; }
    }

    [MessagePackObject]
    public class BlipAuthenticationResponseMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// ActivePermission is nullable, so a reply can carry no role at all, independently of the
        /// Authenticated flag.
        /// </summary>
        public BlipAuthenticationResponseMessageFromService(bool authenticated, UserRole? activePermission, bool invalidated)
        {
            Authenticated = authenticated;
            ActivePermission = activePermission;
            Invalidated = invalidated;
        }

        [Key(0)]
        public bool Authenticated { get; }

        [Key(1)]
        public UserRole? ActivePermission { get; }

        [Key(2)]
        public bool Invalidated { get; }
    }

    [MessagePackObject]
    public class BlipAuthenticationShunnedMessageFromService : BlipMessageFromService
    {
        public BlipAuthenticationShunnedMessageFromService(bool byRequest, bool invalidated)
        {
            ByRequest = byRequest;
            Invalidated = invalidated;
        }

        [Key(0)]
        public bool ByRequest { get; }

        [Key(1)]
        public bool Invalidated { get; }
    }


    // Message from our app to server (i.e. not including some protocol-level messages)

    [MessagePackObject]
    public class BlipAccessReportQueryMessageToService: BlipMessageToService
    {
        /// <summary>
        /// QueryID is a Guid chosen by the sender; the access report response also carries a
        /// QueryID Guid, at key 2.
        /// </summary>
        public BlipAccessReportQueryMessageToService(DateTime startUTC, DateTime endUTC, BlipAccessReportInclude include, Guid queryID)
        {
            StartUTC = startUTC;
            EndUTC = endUTC;
            Include = include;
            QueryID = queryID;
        }

        [Key(0)]
        public DateTime
            StartUTC { get; }

        [Key(1)]
        public DateTime
            EndUTC { get; }

        [Key(2)]
        public BlipAccessReportInclude Include { get; }

        [Key(3)]
        public Guid
            QueryID { get; }
    }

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
    /// This type declares no base class and is not a message itself; it travels only inside
    /// BlipAddMultiToIPListMessageToService, with each entry carrying its own EntryID.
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

    [MessagePackObject]
    public class BlipAddMultiToIPListMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Entries are serialized as a MessagePack array under key 1, and an empty list serializes
        /// as an empty array.
        /// </summary>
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

    [MessagePackObject]
    public class BlipAddToIPListMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Unlike the other fields, the country code is optional, and null is stored as given.
        /// </summary>
        public BlipAddToIPListMessageToService(Guid listID, Guid entryID, string ip, string description, string? countryCode)
        {
            ListID = listID;
            EntryID = entryID;
            IP = ip;
            Description = description;
            _countryCode = countryCode;
        }

        [Key(0)]
        public Guid ListID { get; }

        [Key(1)]
        public Guid EntryID { get; }

        [Key(2)]
        public string IP { get; }

        [Key(3)]
        public string Description { get; }

        /// <summary>
        /// The backing field carries no Key, so only the CountryCode property at key 4 is
        /// serialized.
        /// </summary>
        readonly string? _countryCode;

        [Key(4)]
        public string? CountryCode
        {
            get => _countryCode;
        }
    }

    [MessagePackObject]
    public class BlipAuthenticateMessageToService : BlipMessageToService
    {
        public BlipAuthenticateMessageToService(string mechanism, string token)
        {
            Mechanism = mechanism;
            Token = token;
        }

        [Key(0)]
        public string Mechanism { get; }

        [Key(1)]
        public string Token { get; }
    }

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

    [MessagePackObject]
    public class BlipBooleanMetric: BlipMetric, IDumpable
    {
        /// <summary>
        /// The key string goes to the base constructor; among its own members this class uses only
        /// key 1, for Value.
        /// </summary>
        public BlipBooleanMetric(string key, bool value): base(key)
        {
            Value = value;
        }

        [Key(1)]
        public bool Value { get; }

        /// <summary>
        /// Writes key=value into the builder; bool.ToString gives "True" or "False", so a key "x"
        /// with true appends "x=True".
        /// </summary>
        public void Dump(System.Text.StringBuilder sb)
        {
            sb.Append(Key);
            sb.Append('=');
            sb.Append(Value);
        }
    }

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
    
    [MessagePackObject]
    public class BlipChangeGlobalBlockListSettingsMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Days has no range check here, so any int, including zero or a negative number, is sent
        /// as given.
        /// </summary>
        public BlipChangeGlobalBlockListSettingsMessageToService(int days)
        {
            Days = days;
        }

        [Key(0)]
        public int Days { get; }
    }
}
