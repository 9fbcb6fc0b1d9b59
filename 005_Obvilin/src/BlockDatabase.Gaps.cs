using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Dapper;
using Microsoft.Data.Sqlite;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase
{
    /// <summary>
    /// Publishes the rule groups the database holds to the hosted settings.
    /// </summary>
    public void ApplyTo(ConfigurationProvider provider)
    {
        provider.PublishRuleGroups(GetSummaries(null));
    }

    /// <summary>
    /// The type that marks the rules as changed has no reader yet; the flag is set after each write
    /// to the rule tables.
    /// </summary>
    private bool rulesIsDirty;

    private static readonly Guid DefaultGroupId = new Guid("00000000-0000-0000-0000-000000000001");

    /// <summary>
    /// Per detector (observation type), the keys recorded with the time they were first seen.
    /// </summary>
    private static readonly SqliteTableDef entryTable = new SqliteTableDef("ObservationTypeEntry", "id");
    private static readonly SqliteTableColumnDef<long> ownerIdColumn = new SqliteTableColumnDef<long>("observationTypeID", "INTEGER", false);
    private static readonly SqliteTableColumnDef<string> keyColumn = new SqliteTableColumnDef<string>("key", "TEXT", false);
    private static readonly SqliteTableColumnDef<long> timestampColumn = new SqliteTableColumnDef<long>("timestamp", "INTEGER", false);

    static BlockDatabase()
    {
        entryTable.Add(ownerIdColumn);
        entryTable.Add(keyColumn);
        entryTable.Add(timestampColumn);
    }

    private void UpdateRulesIsDirtyFlag(bool dirty)
    {
        rulesIsDirty = dirty;
    }

    internal static Guid GetDefaultGroupId() => DefaultGroupId;

    /// <summary>
    /// Accessor of the name/id/count table (SecondaryTableDefinitions), created with the base
    /// tables.
    /// </summary>
    private static class BaseTableSchema
    {
        public static SqliteTableDef GetTable() => SecondaryTableDefinitions.Table;
    }

    private sealed partial class AddMissingColumnOperation3
    {
        internal sealed partial class ColumnPresenceChecks
        {
            internal bool IsValueColumn((string, string, bool) column) => column.Item1 == ObservationTableDefs.GetValueColumn().ColumnName;
        }
    }

    internal static bool IsSameReference(string reference, Guid id)
    {
        return Guid.TryParse(reference, out var parsed) && parsed == id;
    }

    internal static string GetListName(long listId) => listId.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads the recommended blocks with the given ids: for each, the conditions that caused it and,
    /// unless only the conditions are asked for, its source in text form.
    /// </summary>
    private Dictionary<long, (IReadOnlyList<CacheItem>, IReadOnlyList<TextQuad>)> LoadRecommendedBlocks(IReadOnlyList<long> ids, bool quiet, bool conditionsOnly)
    {
        var result = new Dictionary<long, (IReadOnlyList<CacheItem>, IReadOnlyList<TextQuad>)>();
        var query = RecommendedBlockTable.GetTable().SelectAllFields().Where(RecommendedBlockTable.GetIdColumn().In(ids));
        foreach (var block in query.Execute(_sqliteConnection, false, default(QueryOptions.TimingScope?), quiet, null).Parse<RecommendedBlockValues>())
        {
            IReadOnlyList<TextQuad> sources = conditionsOnly
                ? Array.Empty<TextQuad>()
                : new[] { new TextQuad(block.source, block.sourceID, block.ip, FromDbTime(block.generatedTimestamp).ToString("o", CultureInfo.InvariantCulture)) };
            result[block.id] = (ConditionMapper.FromConditions(block.blockConditions), sources);
        }
        return result;
    }

    /// <summary>
    /// Account IP list as stored for the active bucket.
    /// </summary>
    public sealed record AccountRecord(long Id, Guid IPListID, GeoIPMode IPListType, IpOverrideMode IPListParticipation, string Name, Guid? LicenseGroupID);

    public sealed class AddressEntry
    {
        private readonly long id;
        private readonly IPRange range;
        private readonly string reason;

        public AddressEntry(long id, IPRange range, string reason)
        {
            this.id = id;
            this.range = range;
            this.reason = reason;
        }

        public long GetId() => id;

        public IPRange GetRange() => range;

        public string GetReason() => reason;

        public override string ToString() => id.ToString(CultureInfo.InvariantCulture) + " " + range + " " + reason;
    }

    public sealed class SubmittedSharedBlock
    {
        public SubmittedSharedBlock(string submitSharedBlockID, string ip, DateTime created, DateTime expires)
        {
            SubmitSharedBlockID = submitSharedBlockID;
            Ip = ip;
            Created = created;
            Expires = expires;
        }

        public string SubmitSharedBlockID { get; }
        public string Ip { get; }
        public DateTime Created { get; }
        public DateTime Expires { get; }
    }

    private sealed class BlockIdLookup
    {
        public Dictionary<Guid, (Guid listID, long id)> ExistingBlocks;

        internal (Guid, (Guid id, Guid listID, string ipRangeMask, string deviceName, string userAndDeviceNote, bool userEnabled, string userText, DateTime userCreated, DateTime userModified), (Guid, long)?) FindExistingBlock(
            (Guid id, Guid listID, string ipRangeMask, string deviceName, string userAndDeviceNote, bool userEnabled, string userText, DateTime userCreated, DateTime userModified) entry)
        {
            return (entry.id, entry, ExistingBlocks.TryGetValue(entry.id, out var existing) ? existing : ((Guid, long)?)null);
        }
    }

    private sealed class ObservationRequest<TDetails, TType>
    {
        public TDetails details;
        public TType obsType;
    }

    private sealed class TypedPair<TFirst, TSecond>
    {
        public TypedPair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }
        public TSecond Second { get; }
    }

    private sealed class FilterRoot
    {
        private readonly ExpressionNode node;

        public FilterRoot(ExpressionNode node)
        {
            this.node = node;
        }
    }

    private struct FilterOptions
    {
        public string Text;
        public bool FilterFirstFlag;
        public bool FilterSecondFlag;
        public bool FilterThirdFlag;
        public bool UseFirstPattern;
        public bool UseSecondPattern;
    }

    /// <summary>
    /// Wraps one node in a labelled call, written the same way CombinedSqlExpression writes its
    /// two operands.
    /// </summary>
    private sealed class DecoratedFilter : ExpressionNode
    {
        private readonly string label;
        private readonly ExpressionNode inner;

        public DecoratedFilter(string label, ExpressionNode inner)
        {
            this.label = label;
            this.inner = inner;
        }

        public override string ResolveValue(ref ExpressionContext context)
        {
            return label + StringTable.GetPropertyName(-1584589515) + inner.ResolveValue(ref context) + StringTable.GetPropertyName(-1584575277);
        }
    }

    /// <summary>
    /// The delegates the queries of this class hand to LINQ, created once.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        internal long GetGroupOrderKey(RuleGroupValues group) => group.priority;
        internal Guid GetGroupGuid(RuleGroupValues group) => Guid.Parse(group.reference);
        internal long GetRuleOrderKey(RuleValues rule) => rule.priority;
        internal string GetGroupName(RuleGroupValues group) => group.name;
        internal int GetPairValue(KeyValuePair<long, int> pair) => pair.Value;
        internal long GetPairKey(KeyValuePair<long, int> pair) => pair.Key;
        internal long GetRuleSortKey(RuleValues rule) => rule.priority;
        internal string GetRuleName(RuleValues rule) => rule.name;
        internal string DescribeProbe(KeyValuePair<IPAddress, ProbeResult2> probe) => probe.Value.ToString();

        internal (Guid, string, long)? ToSummary(RuleGroupValues group)
            => Guid.TryParse(group.reference, out var id) ? (id, group.name, group.priority) : ((Guid, string, long)?)null;
        internal bool HasSummary((Guid, string, long)? summary) => summary.HasValue;
        internal (Guid, string, long) UnwrapSummary((Guid, string, long)? summary) => summary.Value;

        internal long GetGroupId(RuleGroupValues group) => group.id;
        internal Guid GetMappedGroupGuid(RuleGroupValues group) => Guid.Parse(group.reference);
        internal bool HasRecordPair((BlockRule, long)? pair) => pair.HasValue;
        internal (BlockRule, long) UnwrapRecordPair((BlockRule, long)? pair) => pair.Value;

        internal long GetBlockEnd(CulledBlockValues block) => block.blockEndTimestamp;
        internal long GetEffectiveBlockId(CulledBlockValues block) => block.effectiveBlockID;
        internal long GetId(CulledBlockValues block) => block.id;
        internal string GetIp(JustIP row) => row.ip;
        internal string GetRangeText(JustIP row) => row.ip;

        internal string FormatSigningTuple((Guid id, Guid listID, string ipRangeMask, string deviceName, string userAndDeviceNote, bool userEnabled, string userText, DateTime userCreated, DateTime userModified) entry) => entry.id.ToString();
        internal string FormatEntryDate((Guid listID, Guid id, DateTime modified) entry) => entry.id.ToString();

        internal (Guid id, Guid listID, long localID)? TryParseEntryKey(AccountIPListEntryValues row)
            => Guid.TryParse(row.ipListEntryID, out var id) && Guid.TryParse(row.listID, out var listID) ? (id, listID, row.id) : ((Guid, Guid, long)?)null;
        internal bool HasEntryKey((Guid id, Guid listID, long localID)? key) => key.HasValue;
        internal Guid GetEntryGuid((Guid id, Guid listID, long localID)? key) => key.Value.id;
        internal (Guid listID, long id) GetEntryPair((Guid id, Guid listID, long localID)? key) => (key.Value.listID, key.Value.localID);

        internal (Guid id, Guid listID, long localID)? TryParseEntryKey2(AccountIPListEntryValues row) => TryParseEntryKey(row);
        internal bool HasEntryKey2((Guid id, Guid listID, long localID)? key) => key.HasValue;
        internal Guid GetEntryGuid2((Guid id, Guid listID, long localID)? key) => key.Value.id;
        internal (Guid listID, long id) GetEntryPair2((Guid id, Guid listID, long localID)? key) => (key.Value.listID, key.Value.localID);

        internal (Guid listID, long id)? TryParseIpList2(AccountIPListValues row)
            => Guid.TryParse(row.ipListID, out var listID) ? (listID, row.id) : ((Guid, long)?)null;
        internal bool HasIpList2((Guid listID, long id)? list) => list.HasValue;
        internal Guid GetIpList2Guid((Guid listID, long id)? list) => list.Value.listID;

        internal IEnumerable<long> GetAddressListIds(CacheItem item) => item.Value;
        internal bool IsAddressListActive(CacheItem item) => item.Value.Count > 0;
    }
}

/// <summary>
/// Collects the values of an expression as query parameters: each added value gets the next
/// parameter name, which stands in the expression text for it.
/// </summary>
internal struct ExpressionContext
{
    private Dictionary<string, object> parameters;

    public string AddParameter(object value)
    {
        parameters ??= new Dictionary<string, object>();
        var name = "@p" + parameters.Count.ToString(CultureInfo.InvariantCulture);
        parameters[name] = value;
        return name;
    }
}

internal static class Constants
{
    /// <summary>
    /// Stored in place of an observation's extra fields when it has none.
    /// </summary>
    public const string NoData = "null";
}

/// <summary>
/// Participation of an account IP list: whether the account must take part in it or may opt in or
/// out.
/// </summary>
public enum IpOverrideMode : byte
{
    Mandatory = 0,
    Optional = 1,
}

/// <summary>
/// A single query parameter named Value.
/// </summary>
internal sealed class ValueHolder<T>
{
    public ValueHolder(T value)
    {
        Value = value;
    }

    public T Value { get; }
}
