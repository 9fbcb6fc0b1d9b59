using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;

// The row types the queries of BlockDatabase read into: each property takes the column of the same name.
internal sealed partial class BlockDatabase : LocalDatabase
{
    internal sealed class AccountIPListEntryValues
    {
        public long id { get; set; }
        public string ipListEntryID { get; set; }
        public string listID { get; set; }
        public long accountID { get; set; }
        public long ipListRecordID { get; set; }
        public long created { get; set; }
        public long modified { get; set; }
        public long? entryListCursor { get; set; }
        public string ipRange { get; set; }
        public string description { get; set; }
        public bool anyLocalNetwork { get; set; }
        public string localNetworkID { get; set; }
        public string country { get; set; }
    }

    internal sealed class AccountIPListOptValues
    {
        public long id { get; set; }
        public string accountIPListID { get; set; }
        public bool optIn { get; set; }
    }

    internal sealed class AccountIPListValues
    {
        public long id { get; set; }
        public string ipListID { get; set; }
        public long ipListType { get; set; }
        public long ipListParticipation { get; set; }
        public string licenseGroupID { get; set; }
        public string name { get; set; }
    }

    internal sealed class AccountListBucketValues
    {
        public long id { get; set; }
        public long listBucketID { get; set; }
        public string bucketServer { get; set; }
        public string accountID { get; set; }
        public string licenseGroupID { get; set; }
        public long? bucketCursor { get; set; }
    }

    internal sealed class CombinedCulledBlockValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public string culledBlockIDs { get; set; }
        public string effectiveBlockIDs { get; set; }
        public string recommendedBlockIDs { get; set; }
        public long blockEndTimestamp { get; set; }
        public long generatedTimestamp { get; set; }
    }

    internal sealed class ContinuousBlockValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public long blockEndTimestamp { get; set; }
        public long firstGeneratedTimestamp { get; set; }
        public long? endedTimestamp { get; set; }
        public long combinedCulledBlockID { get; set; }
        public string previousCombinedCulledBlockIDs { get; set; }
        public string recommendedBlockIDs { get; set; }
    }

    internal sealed class CulledBlockValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public string originalIP { get; set; }
        public long effectiveBlockID { get; set; }
        public string recommendedBlockIDs { get; set; }
        public long generatedTimestamp { get; set; }
        public long blockEndTimestamp { get; set; }
        public long? expiredTimestamp { get; set; }
    }

    internal sealed class EffectiveBlockValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public long blockEndTimestamp { get; set; }
        public long generatedTimestamp { get; set; }
        public string recommendedBlockIDs { get; set; }
        public byte[] blockConditions { get; set; }
    }

    internal sealed class GlobalBlockListEntryValues
    {
        public string entryID { get; set; }
        public string ip { get; set; }
        public string countryCode { get; set; }
        public string dnsHostname { get; set; }
        public long numberOfBlocks { get; set; }
        public long numberOfCustomers { get; set; }
        public long numberOfServers { get; set; }
        public long score { get; set; }
        public long timestamp { get; set; }
    }

    internal sealed class JustID
    {
        public long id { get; set; }
    }

    internal sealed class JustIP
    {
        public string ip { get; set; }
    }

    internal sealed class JustTimestamp
    {
        public long timestamp { get; set; }
    }

    internal sealed class LatestObservationTimestampQueryValues
    {
        public string ip { get; set; }
        public string countryCode { get; set; }
        public long timestamp { get; set; }
    }

    internal sealed class ObservationFieldValues
    {
        public long id { get; set; }
        public string identifier { get; set; }
    }

    internal sealed class ObservationMatchValues
    {
        public long observationID { get; set; }
        public long ruleID { get; set; }
    }

    internal sealed class ObservationMatchWindowValues
    {
        public long ruleID { get; set; }
        public string ip { get; set; }
        public string observationIDs { get; set; }
        public long firstDetectedTimestampUTC { get; set; }
        public long windowEndTimestampUTC { get; set; }
    }

    internal sealed class ObservationTableValues
    {
        public long id { get; set; }
        public long observationTypeID { get; set; }
        public string username { get; set; }
        public long timestamp { get; set; }
        public bool success { get; set; }
        public string ip { get; set; }
        public string countryCode { get; set; }
        public string obsjson { get; set; }
    }

    internal sealed class ObservationValues
    {
        public string countryCode { get; set; }
        public string ip { get; set; }
        public long observationTypeID { get; set; }
        public long timestamp { get; set; }
    }

    internal sealed class PardonLatestValues
    {
        public long id { get; set; }
        public long timestamp { get; set; }
    }

    internal sealed class PardonValues
    {
        public string ip { get; set; }
        public long pardonTimestamp { get; set; }
    }

    internal sealed class PendingBlockPipelineOperationValues
    {
        public long id { get; set; }
    }

    internal sealed class RecommendedBlockValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public string Ip => ip;
        public long TcpIpTableRowID { get; set; }
        public string HostnameOrAddress { get; set; }
        public long CreatedAt { get; set; }
        public byte[] DataChecksum { get; set; }
        public long ClosedAt { get; set; }
        public string source { get; set; }
        public string sourceID { get; set; }
        public long blockEndTimestamp { get; set; }
        public byte[] blockConditions { get; set; }
        public long generatedTimestamp { get; set; }
        public long? sourcePriority { get; set; }
        public long? earliestImpulseTimestamp { get; set; }
    }

    internal sealed class RecommendedBlockWithoutBlockConditionsValues
    {
        public long id { get; set; }
        public string ip { get; set; }
        public string Ip => ip;
    }

    internal sealed class RuleGroupValues
    {
        public long id { get; set; }
        public string reference { get; set; }
        public string guid => reference;
        public string name { get; set; }
        public long priority { get; set; }
    }

    internal sealed class RuleValues
    {
        public long id { get; set; }
        public string reference { get; set; }
        public string guid => reference;
        public string name { get; set; }
        public bool enabled { get; set; }
        public byte[] condition { get; set; }
        public long rangeMinutes { get; set; }
        public long count { get; set; }
        public long blockDurationMinutes { get; set; }
        public TimeSpan blockDuration => TimeSpan.FromMinutes(blockDurationMinutes);
        public long resetOnSuccessMode { get; set; }
        public long ruleGroupID { get; set; }
        public long priority { get; set; }
        public bool allowShare { get; set; }
    }

    internal sealed class SubmittedDistributedBlockValues
    {
        public string submitDistributedBlockID { get; set; }
        public string ip { get; set; }
        public long created { get; set; }
        public long expires { get; set; }
    }

    internal sealed class SubmittedSharedBlockValues
    {
        public string submitSharedBlockID { get; set; }
        public string ip { get; set; }
        public long created { get; set; }
        public long expires { get; set; }
    }

    internal sealed class BlockSigningKeyValues
    {
        public long id { get; set; }
        public string submitDistributedBlockEntryID { get; set; }
        public string publicEd25519SigningKey { get; set; }
        public string publicX25519ExchangeKey { get; set; }
        public byte[] signedPublicKeyPacket { get; set; }
        public byte[] signedSharedKeyPacket { get; set; }
        public long sent { get; set; }
        public long knownValidity { get; set; }
    }

    internal sealed class SharedBlockSigningKeyValues
    {
        public long id { get; set; }
        public string accountID { get; set; }
        public string publicEd25519SigningKey { get; set; }
        public string publicX25519ExchangeKey { get; set; }
        public byte[] signedPublicKeyPacket { get; set; }
        public byte[] signedSharedKeyPacket { get; set; }
        public long sent { get; set; }
        public long knownValidity { get; set; }
    }

    /// <summary>
    /// The block ids gathered while walking culled and effective blocks.
    /// </summary>
    internal struct BlockIdSets
    {
        public HashSet<long> effectiveIds;
        public HashSet<long> recommendedIds;
    }

    /// <summary>
    /// Swaps two rule group ids in a list and leaves every other id as it is.
    /// </summary>
    private sealed class GuidSwapper
    {
        public Guid firstGuid;
        public Guid secondGuid;

        public Guid GetOtherGuid(Guid guid) => guid == firstGuid ? secondGuid : guid == secondGuid ? firstGuid : guid;
    }
}
