/*
 * Holds nested helpers of BlockDatabase. Static holders capture the column definitions of several
 * SQLite tables and create inserters and updaters bound to a given connection. Two record types
 * carry block data and compare equal member by member. Small mapping and filtering objects read
 * public fields that must be filled before their methods run. A database operation creates two
 * indices. BlockSnapshot stores the list references it is given, so its copy and its equality work
 * on those references, not on list contents.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using MessagePack;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : global::Obvilin.Core.Common.LocalDatabase.LocalDatabase
{
	private static partial class BlockImpulseTableDefinitions
	{
		/// <summary>
		/// Each call builds a new inserter for the given connection from the table that GetTable
		/// returns, so the inserter is valid only as long as that connection is.
		/// </summary>
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
			=> GetTable().GetInserter(connection);

		/// <summary>
		/// Works like CreateInserter, but returns an updater bound to the given connection.
		/// </summary>
		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
			=> GetTable().GetUpdater(connection);
	}

	/// <summary>
	/// Exposes one table definition and a fixed set of its columns through getters, so callers ask
	/// for a column by the name used here instead of the schema's own member name.
	/// </summary>
	private static class RuleTableColumns
	{
		/// <summary>
		/// This field must stay declared first. Static field initializers run in textual order, and
		/// idColumn below calls GetTable(), which reads this field; placed later, GetTable() would
		/// still return null when idColumn is set.
		/// </summary>
		private static readonly SqliteTableDef ruleTable = MessageTableSchema.Table;

		/// <summary>
		/// Taken from the table's IDColumn rather than from a named schema member, so it follows
		/// whatever key column the table definition reports.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn
			= GetTable().IDColumn;

		/// <summary>
		/// Each column field below keeps the schema column it is assigned here; the getter names
		/// follow the field names, not the schema member names, so check the assignment before
		/// relying on a getter's meaning.
		/// </summary>
		private static readonly SqliteTableColumnDef<string> nameColumn
			= MessageTableSchema.SubjectColumn;

		private static readonly SqliteTableColumnDef<long> sizeColumn
			= MessageTableSchema.SenderColumn;

		private static readonly SqliteTableColumnDef<string> valueColumn
			= MessageTableSchema.BodyColumn;

		private static readonly SqliteTableColumnDef<string> pathColumn
			= MessageTableSchema.StatusColumn;

		private static readonly SqliteTableColumnDef<long> ticksColumn
			= MessageTableSchema.CreatedColumn;

		/// <summary>
		/// Nullable long column, so rows may carry no value here.
		/// </summary>
		private static readonly SqliteTableColumnDef<long?> endColumn
			= MessageTableSchema.ReadAtColumn;

		/// <summary>
		/// Nullable like endColumn.
		/// </summary>
		private static readonly SqliteTableColumnDef<long?> startColumn
			= MessageTableSchema.DeletedAtColumn;

		public static SqliteTableDef GetTable()
			=> ruleTable;

		public static SqliteTableColumnDef<long> GetIdColumn()
			=> idColumn;

		public static SqliteTableColumnDef<string> GetNameColumn()
			=> nameColumn;

		public static SqliteTableColumnDef<long> GetSizeColumn()
			=> sizeColumn;

		public static SqliteTableColumnDef<string> GetValueColumn()
			=> valueColumn;

		public static SqliteTableColumnDef<string> GetPathColumn()
			=> pathColumn;

		public static SqliteTableColumnDef<long> GetTicksColumn()
			=> ticksColumn;

		public static SqliteTableColumnDef<long?> GetEndColumn()
			=> endColumn;

		public static SqliteTableColumnDef<long?> GetStartColumn()
			=> startColumn;

		/// <summary>
		/// Builds a fresh inserter for the given connection on each call; nothing is cached across
		/// connections.
		/// </summary>
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
			=> GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
			=> GetTable().GetUpdater(connection);
	}

	/// <summary>
	/// Same pattern as RuleTableColumns, for a table with an id, a name and a count column.
	/// </summary>
	private static class BlockTableOperations
	{
		/// <summary>
		/// Must stay above idColumn for the same initialization-order reason as in
		/// RuleTableColumns.
		/// </summary>
		private static readonly SqliteTableDef referenceTable = ReferenceTables.Table;

		private static readonly SqliteTableColumnDef<long> idColumn
			= GetTable().IDColumn;

		private static readonly SqliteTableColumnDef<string> nameColumn
			= ReferenceTables.NameColumn;

		private static readonly SqliteTableColumnDef<long> countColumn
			= ReferenceTables.CountColumn;

		public static SqliteTableDef GetTable()
			=> referenceTable;

		public static SqliteTableColumnDef<long> GetIdColumn()
			=> idColumn;

		public static SqliteTableColumnDef<string> GetNameColumn()
			=> nameColumn;

		public static SqliteTableColumnDef<long> GetCountColumn()
			=> countColumn;

		/// <summary>
		/// Each call builds a new inserter bound to the connection passed in.
		/// </summary>
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
			=> GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
			=> GetTable().GetUpdater(connection);
	}

	/// <summary>
	/// Mutable value type holding one block entry. Because it is a struct, calling a setter on a
	/// copy, such as one read from a list indexer or returned by a method, changes only that copy
	/// and not the stored value.
	/// </summary>
	public struct BlockRecord : IEquatable<BlockRecord>
	{
		private Guid id;
		private IPRange range;
		private string label;
		private bool enabled;
		private string note;
		private string source;

		public BlockRecord(Guid id, IPRange range, string label, bool enabled, string note, string source)
		{
			this.id = id;
			this.range = range;
			this.label = label;
			this.enabled = enabled;
			this.note = note;
			this.source = source;
		}

		public Guid GetId()
			=> id;

		/// <summary>
		/// Mutates this instance in place; see the note on the struct about copies.
		/// </summary>
		public void SetId(Guid value)
			=> id = value;

		public IPRange GetRange()
			=> range;

		public void SetRange(IPRange value)
			=> range = value;

		public string GetLabel()
			=> label;

		public void SetLabel(string value)
			=> label = value;

		public bool IsEnabled()
			=> enabled;

		public void SetEnabled(bool value)
			=> enabled = value;

		public string Note
		{
			get => note;
			set => note = value;
		}

		public string Source
		{
			get => source;
			set => source = value;
		}

		/// <summary>
		/// Builds a text of the form prefix, field list, a space and a closing brace. The space is
		/// appended whenever AppendFields returns true, which it always does.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append(global::StringTable.GetPropertyName(-1584637343));
			builder.Append(global::StringTable.GetPropertyName(-1584578740));
			if (AppendFields(builder))
			{
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <summary>
		/// Writes each of the six fields after its label, in declaration order. Null strings append
		/// nothing, and the range is appended as an object, so its own ToString decides the text.
		/// </summary>
		private bool AppendFields(StringBuilder builder)
		{
			builder.Append(global::StringTable.GetPropertyName(-1584637372));
			builder.Append(GetId().ToString());
			builder.Append(global::StringTable.GetPropertyName(-1584637353));
			builder.Append((object)GetRange());
			builder.Append(global::StringTable.GetPropertyName(-1584530873));
			builder.Append(GetLabel());
			builder.Append(global::StringTable.GetPropertyName(-1584637402));
			builder.Append(IsEnabled().ToString());
			builder.Append(global::StringTable.GetPropertyName(-1584637429));
			builder.Append(Note);
			builder.Append(global::StringTable.GetPropertyName(-1584657995));
			builder.Append(Source);
			return true;
		}

		/// <summary>
		/// Defined through ==, so the two operators can never disagree.
		/// </summary>
		public static bool operator !=(BlockRecord left, BlockRecord right)
			=> !(left == right);

		/// <summary>
		/// No null check is needed because a struct value can never be null.
		/// </summary>
		public static bool operator ==(BlockRecord left, BlockRecord right)
			=> left.Equals(right);

		/// <summary>
		/// Combines the six field hashes with a fixed multiplier in the default unchecked context,
		/// so overflow wraps instead of throwing. Null strings hash to 0 through
		/// EqualityComparer.Default, so a null label and an empty label hash differently only by
		/// the string's own hash of "".
		/// </summary>
		public override int GetHashCode()
		{
			var hash = EqualityComparer<Guid>.Default.GetHashCode(id);
			hash = hash * -1521134295 + EqualityComparer<IPRange>.Default.GetHashCode(range);
			hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(label);
			hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(enabled);
			hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(note);
			hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(source);
			return hash;
		}

		/// <summary>
		/// Returns false for null and for boxed values of any other type before comparing fields.
		/// </summary>
		public override bool Equals(object obj)
			=> obj is BlockRecord other && Equals(other);

		/// <summary>
		/// Compares fields in declaration order and stops at the first mismatch. Strings use the
		/// default ordinal comparison, so labels that differ only in case are not equal.
		/// </summary>
		public bool Equals(BlockRecord other)
		{
			return EqualityComparer<Guid>.Default.Equals(id, other.id)
				&& EqualityComparer<IPRange>.Default.Equals(range, other.range)
				&& EqualityComparer<string>.Default.Equals(label, other.label)
				&& EqualityComparer<bool>.Default.Equals(enabled, other.enabled)
				&& EqualityComparer<string>.Default.Equals(note, other.note)
				&& EqualityComparer<string>.Default.Equals(source, other.source);
		}

		/// <summary>
		/// Lets callers write var (id, range, label, enabled, note, source) = record; values come
		/// out in constructor order.
		/// </summary>
		public void Deconstruct(out Guid id, out IPRange range, out string label, out bool enabled, out string note, out string source)
		{
			id = GetId();
			range = GetRange();
			label = GetLabel();
			enabled = IsEnabled();
			note = Note;
			source = Source;
		}
	}

	/// <summary>
	/// Carries one list id and ten lists of values. It holds references only; no list is copied on
	/// construction, on Clone or by Deconstruct.
	/// </summary>
	internal sealed class BlockSnapshot : IEquatable<BlockSnapshot>
	{
		private long listId;
		private List<long> allowedIds;
		private List<long> deniedIds;
		private List<long> trustedIds;
		private List<long> blockedIds;
		private List<AddressEntry> addresses;
		private List<RecommendedBlockValues> recommended;
		private List<EffectiveBlockValues> effective;
		private List<CulledBlockValues> culled;
		private List<CombinedCulledBlockValues> combinedCulled;
		private List<ContinuousBlockValues> continuous;

		/// <summary>
		/// Stores each argument as given. Null lists are accepted here, but ToRangeSets and
		/// LogDetails expect the lists they read to be non-null.
		/// </summary>
		public BlockSnapshot(
			long listId,
			List<long> allowedIds,
			List<long> deniedIds,
			List<long> trustedIds,
			List<long> blockedIds,
			List<AddressEntry> addresses,
			List<RecommendedBlockValues> recommended,
			List<EffectiveBlockValues> effective,
			List<CulledBlockValues> culled,
			List<CombinedCulledBlockValues> combinedCulled,
			List<ContinuousBlockValues> continuous)
		{
			this.listId = listId;
			this.allowedIds = allowedIds;
			this.deniedIds = deniedIds;
			this.trustedIds = trustedIds;
			this.blockedIds = blockedIds;
			this.addresses = addresses;
			this.recommended = recommended;
			this.effective = effective;
			this.culled = culled;
			this.combinedCulled = combinedCulled;
			this.continuous = continuous;
		}

		/// <summary>
		/// Shallow copy: the new instance shares every list with the original, so adding to a list
		/// through one snapshot shows in the other.
		/// </summary>
		protected BlockSnapshot(BlockSnapshot original)
		{
			listId = original.listId;
			allowedIds = original.allowedIds;
			deniedIds = original.deniedIds;
			trustedIds = original.trustedIds;
			blockedIds = original.blockedIds;
			addresses = original.addresses;
			recommended = original.recommended;
			effective = original.effective;
			culled = original.culled;
			combinedCulled = original.combinedCulled;
			continuous = original.continuous;
		}

		/// <summary>
		/// Used by Equals and GetHashCode so that two snapshots compare equal only when this value
		/// matches on both.
		/// </summary>
		protected Type GetRuntimeType()
			=> typeof(BlockSnapshot);

		public long GetListId()
			=> listId;

		public void SetListId(long value)
			=> listId = value;

		public List<long> GetAllowedIds()
			=> allowedIds;

		public void SetAllowedIds(List<long> value)
			=> allowedIds = value;

		public List<long> GetDeniedIds()
			=> deniedIds;

		public void SetDeniedIds(List<long> value)
			=> deniedIds = value;

		public List<long> GetTrustedIds()
			=> trustedIds;

		public void SetTrustedIds(List<long> value)
			=> trustedIds = value;

		public List<long> GetBlockedIds()
			=> blockedIds;

		public void SetBlockedIds(List<long> value)
			=> blockedIds = value;

		public List<AddressEntry> GetAddresses()
			=> addresses;

		public void SetAddresses(List<AddressEntry> value)
			=> addresses = value;

		public List<RecommendedBlockValues> GetRecommended()
			=> recommended;

		public void SetRecommended(List<RecommendedBlockValues> value)
			=> recommended = value;

		public List<EffectiveBlockValues> GetEffective()
			=> effective;

		public void SetEffective(List<EffectiveBlockValues> value)
			=> effective = value;

		public List<CulledBlockValues> GetCulled()
			=> culled;

		public void SetCulled(List<CulledBlockValues> value)
			=> culled = value;

		public List<CombinedCulledBlockValues> GetCombinedCulled()
			=> combinedCulled;

		public void SetCombinedCulled(List<CombinedCulledBlockValues> value)
			=> combinedCulled = value;

		public List<ContinuousBlockValues> GetContinuous()
			=> continuous;

		public void SetContinuous(List<ContinuousBlockValues> value)
			=> continuous = value;

		/// <summary>
		/// Logs the list id with a name looked up from it, then one entry per list through LogList.
		/// The lists are logged in the same order as the constructor parameters.
		/// </summary>
		public void LogDetails(ILogger logger)
		{
			logger.LogInformation(global::StringTable.GetPropertyName(-1584636519), GetListId(), GetListName(GetListId()));
			LogList(logger, GetAllowedIds(), global::StringTable.GetPropertyName(-1584636557));
			LogList(logger, GetDeniedIds(), global::StringTable.GetPropertyName(-1584636626));
			LogList(logger, GetTrustedIds(), global::StringTable.GetPropertyName(-1584636661));
			LogList(logger, GetBlockedIds(), global::StringTable.GetPropertyName(-1584636693));
			LogList(logger, GetAddresses(), global::StringTable.GetPropertyName(-1584636733));
			LogList(logger, GetRecommended(), global::StringTable.GetPropertyName(-1584636758));
			LogList(logger, GetEffective(), global::StringTable.GetPropertyName(-1584636789));
			LogList(logger, GetCulled(), global::StringTable.GetPropertyName(-1584636818));
			LogList(logger, GetCombinedCulled(), global::StringTable.GetPropertyName(-1584636816));
			LogList(logger, GetContinuous(), global::StringTable.GetPropertyName(-1584636846));
		}

		/// <summary>
		/// Copies the range of every address entry into one immutable list, and the parsed ip text
		/// of every continuous entry into another. It returns them as RangeSets with the continuous
		/// ranges first. A null address or continuous list throws when enumerated. Each parse
		/// result is added as returned, with no filtering.
		/// </summary>
		public RangeSets ToRangeSets()
		{
			var addressRanges = ImmutableList<IPRange>.Empty;
			foreach (var entry in GetAddresses())
			{
				addressRanges = addressRanges.Add(entry.GetRange());
			}

			var continuousRanges = ImmutableList<IPRange>.Empty;
			foreach (var block in GetContinuous())
			{
				// ImmutableList.Add returns a new list, so the result must be reassigned or the
				// entry is lost.
				continuousRanges = continuousRanges.Add(IPRange.ParseOrNull(block.ip));
			}

			return new RangeSets(continuousRanges, addressRanges);
		}

		/// <summary>
		/// Same layout as BlockRecord.ToString: a prefix, the fields, then a space and a closing
		/// brace.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append(global::StringTable.GetPropertyName(-1584636880));
			builder.Append(global::StringTable.GetPropertyName(-1584578740));
			if (AppendFields(builder))
			{
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <summary>
		/// EnsureSufficientExecutionStack throws InsufficientExecutionStackException before
		/// recursion could exhaust the stack. The lists are appended as objects, so their ToString
		/// writes the type name, not the elements.
		/// </summary>
		protected bool AppendFields(StringBuilder builder)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append(global::StringTable.GetPropertyName(-1584636908));
			builder.Append(GetListId().ToString());
			builder.Append(global::StringTable.GetPropertyName(-1584635934));
			builder.Append(GetAllowedIds());
			builder.Append(global::StringTable.GetPropertyName(-1584635948));
			builder.Append(GetDeniedIds());
			builder.Append(global::StringTable.GetPropertyName(-1584636020));
			builder.Append(GetTrustedIds());
			builder.Append(global::StringTable.GetPropertyName(-1584636053));
			builder.Append(GetBlockedIds());
			builder.Append(global::StringTable.GetPropertyName(-1584636066));
			builder.Append(GetAddresses());
			builder.Append(global::StringTable.GetPropertyName(-1584636100));
			builder.Append(GetRecommended());
			builder.Append(global::StringTable.GetPropertyName(-1584636136));
			builder.Append(GetEffective());
			builder.Append(global::StringTable.GetPropertyName(-1584636166));
			builder.Append(GetCulled());
			builder.Append(global::StringTable.GetPropertyName(-1584636197));
			builder.Append(GetCombinedCulled());
			builder.Append(global::StringTable.GetPropertyName(-1584636240));
			builder.Append(GetContinuous());
			return true;
		}

		public static bool operator !=(BlockSnapshot left, BlockSnapshot right)
			=> !(left == right);

		/// <summary>
		/// Reference check first, so two nulls are equal; a null left side with a non-null right
		/// side falls through to false.
		/// </summary>
		public static bool operator ==(BlockSnapshot left, BlockSnapshot right)
			=> ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

		/// <summary>
		/// Folds the runtime type and all eleven fields together with the same multiplier as
		/// BlockRecord. List&lt;T&gt; does not override GetHashCode, so the list fields hash by
		/// reference.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());
			hash = hash * -1521134295 + EqualityComparer<long>.Default.GetHashCode(listId);
			hash = hash * -1521134295 + EqualityComparer<List<long>>.Default.GetHashCode(allowedIds);
			hash = hash * -1521134295 + EqualityComparer<List<long>>.Default.GetHashCode(deniedIds);
			hash = hash * -1521134295 + EqualityComparer<List<long>>.Default.GetHashCode(trustedIds);
			hash = hash * -1521134295 + EqualityComparer<List<long>>.Default.GetHashCode(blockedIds);
			hash = hash * -1521134295 + EqualityComparer<List<AddressEntry>>.Default.GetHashCode(addresses);
			hash = hash * -1521134295 + EqualityComparer<List<RecommendedBlockValues>>.Default.GetHashCode(recommended);
			hash = hash * -1521134295 + EqualityComparer<List<EffectiveBlockValues>>.Default.GetHashCode(effective);
			hash = hash * -1521134295 + EqualityComparer<List<CulledBlockValues>>.Default.GetHashCode(culled);
			hash = hash * -1521134295 + EqualityComparer<List<CombinedCulledBlockValues>>.Default.GetHashCode(combinedCulled);
			hash = hash * -1521134295 + EqualityComparer<List<ContinuousBlockValues>>.Default.GetHashCode(continuous);
			return hash;
		}

		/// <summary>
		/// The as cast turns non-snapshot objects into null, which the typed Equals rejects.
		/// </summary>
		public override bool Equals(object obj)
			=> Equals(obj as BlockSnapshot);

		/// <summary>
		/// The list fields are compared with EqualityComparer.Default, which for List&lt;T&gt;
		/// means reference equality. Two snapshots built from separate lists with identical
		/// contents are therefore not equal, while a Clone is equal to its source.
		/// </summary>
		public bool Equals(BlockSnapshot other)
		{
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (other is null || GetRuntimeType() != other.GetRuntimeType())
			{
				return false;
			}

			return EqualityComparer<long>.Default.Equals(listId, other.listId)
				&& EqualityComparer<List<long>>.Default.Equals(allowedIds, other.allowedIds)
				&& EqualityComparer<List<long>>.Default.Equals(deniedIds, other.deniedIds)
				&& EqualityComparer<List<long>>.Default.Equals(trustedIds, other.trustedIds)
				&& EqualityComparer<List<long>>.Default.Equals(blockedIds, other.blockedIds)
				&& EqualityComparer<List<AddressEntry>>.Default.Equals(addresses, other.addresses)
				&& EqualityComparer<List<RecommendedBlockValues>>.Default.Equals(recommended, other.recommended)
				&& EqualityComparer<List<EffectiveBlockValues>>.Default.Equals(effective, other.effective)
				&& EqualityComparer<List<CulledBlockValues>>.Default.Equals(culled, other.culled)
				&& EqualityComparer<List<CombinedCulledBlockValues>>.Default.Equals(combinedCulled, other.combinedCulled)
				&& EqualityComparer<List<ContinuousBlockValues>>.Default.Equals(continuous, other.continuous);
		}

		/// <summary>
		/// Goes through the protected copy constructor, so the clone shares every list with this
		/// instance.
		/// </summary>
		public BlockSnapshot Clone()
			=> new BlockSnapshot(this);

		public void Deconstruct(
			out long listId,
			out List<long> allowedIds,
			out List<long> deniedIds,
			out List<long> trustedIds,
			out List<long> blockedIds,
			out List<AddressEntry> addresses,
			out List<RecommendedBlockValues> recommended,
			out List<EffectiveBlockValues> effective,
			out List<CulledBlockValues> culled,
			out List<CombinedCulledBlockValues> combinedCulled,
			out List<ContinuousBlockValues> continuous)
		{
			listId = GetListId();
			allowedIds = GetAllowedIds();
			deniedIds = GetDeniedIds();
			trustedIds = GetTrustedIds();
			blockedIds = GetBlockedIds();
			addresses = GetAddresses();
			recommended = GetRecommended();
			effective = GetEffective();
			culled = GetCulled();
			combinedCulled = GetCombinedCulled();
			continuous = GetContinuous();
		}

		/// <summary>
		/// Writes one information entry with the list's label and an ObjectDumper rendering of its
		/// contents. Any List&lt;T&gt; passed from LogDetails fits here because List&lt;T&gt;
		/// implements IReadOnlyList&lt;T&gt;.
		/// </summary>
		internal static void LogList<T>(ILogger logger, IReadOnlyList<T> list, [LogLabel("list")] string listName)
		{
			logger.LogInformation(global::StringTable.GetPropertyName(-1584629627), listName, ObjectDumper.DumpToString(list));
		}
	}

	/// <summary>
	/// Singleton: the constructor is private and the only instance is created once in a static
	/// field.
	/// </summary>
	private sealed class DefaultRuleDescriber : RecordDescriber
	{
		private DefaultRuleDescriber()
		{
		}

		private static readonly DefaultRuleDescriber Instance = new DefaultRuleDescriber();
		public static DefaultRuleDescriber GetInstance() => Instance;

		/// <summary>
		/// Returns the same text whatever the context holds.
		/// </summary>
		public override string ResolveName(ref ExpressionContext context)
			=> global::StringTable.GetPropertyName(-1584641308);
	}

	/// <summary>
	/// Both public fields must be set before MapRule runs; a null field throws when it is first
	/// used.
	/// </summary>
	private sealed class RuleMappingContext
	{
		public ConditionConverter conditionConverter;

		public Dictionary<long, Guid> groupGuids;

		/// <summary>
		/// Returns null when rule.reference is not a valid Guid, so callers can drop such rows.
		/// Otherwise it deserializes the MessagePack condition bytes, builds a BlockRule and pairs
		/// it with the row id. For example, rangeMinutes 15 and blockDurationMinutes 60 become
		/// TimeSpans of 15 and 60 minutes.
		/// </summary>
		internal (BlockRule, long)? MapRule(RuleValues rule)
		{
			if (Guid.TryParse(rule.reference, out var ruleId))
			{
				// The condition is deserialized only after the Guid parses, so rows with a bad
				// reference never reach the deserializer.
				var condition = Rule.FromNode(
					MessagePackSerializer.Deserialize<ConditionComponentMsgPack>(rule.condition),
					conditionConverter
				);
				var blockRule = new BlockRule(
					ruleId,
					rule.enabled,
					rule.name,
					TimeSpan.FromMinutes(rule.rangeMinutes),
					(int)rule.count,
					TimeSpan.FromMinutes(rule.blockDurationMinutes),
					condition,
					(ResetMode)rule.resetOnSuccessMode,
					groupGuids[rule.ruleGroupID],
					rule.priority,
					rule.allowShare
				);
				return (blockRule, rule.id);
			}

			return null;
		}
	}

	/// <summary>
	/// blockedIps must be assigned before IsNotBlocked is called.
	/// </summary>
	private sealed class BlockFilter
	{
		public HashSet<string> blockedIps;

		/// <summary>
		/// True when the block's ip text is absent from the set. Matching follows the set's own
		/// comparer, so differently written forms of the same address count as different entries.
		/// </summary>
		internal bool IsNotBlocked(RecommendedBlockWithoutBlockConditionsValues block)
			=> !blockedIps.Contains(block.ip);
	}

	/// <summary>
	/// typeIds must be assigned before LookupTypeId is called.
	/// </summary>
	private sealed class ObservationTypeMapper
	{
		public Dictionary<string, long> typeIds;

		/// <summary>
		/// Looks up the first name of the request's observation type. It pairs the request with
		/// that type id, or with null when the name has no entry, so an unknown type does not
		/// throw.
		/// </summary>
		internal TypedPair<ObservationRequest<(NamePair, IReadOnlyList<string>), NamePair>, long?> LookupTypeId(ObservationRequest<(NamePair, IReadOnlyList<string>), NamePair> request)
		{
			long? typeId;
			if (!typeIds.ContainsKey(request.obsType.GetFirst()))
			{
				typeId = null;
			}
			else
			{
				typeId = typeIds[request.obsType.GetFirst()];
			}

			return new TypedPair<ObservationRequest<(NamePair, IReadOnlyList<string>), NamePair>, long?>(request, typeId);
		}
	}

	/// <summary>
	/// Creates two indices on an existing connection. Its three parameters, apart from the
	/// connection, are ignored.
	/// </summary>
	private sealed class CreateTablesOperation : DatabaseOperation
	{
		public CreateTablesOperation()
		{
		}

		public override string OperationName => global::StringTable.GetPropertyName(-1584641808);

		/// <summary>
		/// Contains no await, so the work runs synchronously and the returned task is already
		/// complete. A failing statement throws from Execute and true is not returned.
		/// </summary>
		public async override Task<bool> Perform(BlockDatabase _, SqliteConnection cn, Action<string> __)
		{
			// Create indices

			var a = ExpiredIpTable.GetPrimaryIndex().ToCreateSQL(true);
			// Executed before the second index, so if the first statement throws, the second index
			// is not created.
			cn.Execute(a);

			var b = ConfigTableSchema.GetLookupIndex().ToCreateSQL(true);
			cn.Execute(b);

			return true;
		}
	}

	private static partial class ObservationTableColumns
	{
		/// <summary>
		/// Must precede idColumn for the same initialization-order reason as in the other column
		/// holders.
		/// </summary>
		private static readonly SqliteTableDef observationTable = ObservationTables.Table;

		/// <summary>
		/// Taken from the table's own IDColumn, as in the other holders.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn
			= GetTable().IDColumn;

		private static readonly SqliteTableColumnDef<long> sequenceColumn
			= ObservationTables.SequenceColumn;

		private static readonly SqliteTableColumnDef<long> versionColumn
			= ObservationTables.VersionColumn;

		private static readonly SqliteTableColumnDef<string> keyColumn
			= ObservationTables.KeyColumn;

		private static readonly SqliteTableColumnDef<string> textColumn
			= ObservationTables.TextColumn;

		private static readonly SqliteTableColumnDef<string> hashColumn
			= ObservationTables.HashColumn;

		private static readonly SqliteTableColumnDef<long> countColumn
			= ObservationTables.CountColumn;

		private static readonly SqliteTableColumnDef<string> labelColumn
			= ObservationTables.LabelColumn;

		private static readonly SqliteTableColumnDef<string> codeColumn
			= ObservationTables.CodeColumn;

		private static readonly SqliteTableColumnDef<bool> flagColumn
			= ObservationTables.FlagColumn;

		private static readonly SqliteTableColumnDef<string> detailColumn
			= ObservationTables.DetailColumn;

		private static readonly SqliteTableColumnDef<long> totalColumn
			= ObservationTables.TotalColumn;

		/// <summary>
		/// Nullable long column, so observation rows may lack this value.
		/// </summary>
		private static readonly SqliteTableColumnDef<long?> optionalColumn
			= ObservationTables.OptionalColumn;

		/// <summary>
		/// Every getter below returns the value captured once at type initialization.
		/// </summary>
		public static SqliteTableDef GetTable()
			=> observationTable;

		public static SqliteTableColumnDef<long> GetIdColumn()
			=> idColumn;

		public static SqliteTableColumnDef<long> GetSequenceColumn()
			=> sequenceColumn;

		public static SqliteTableColumnDef<long> GetVersionColumn()
			=> versionColumn;

		public static SqliteTableColumnDef<string> GetKeyColumn()
			=> keyColumn;

		public static SqliteTableColumnDef<string> GetTextColumn()
			=> textColumn;

		public static SqliteTableColumnDef<string> GetHashColumn()
			=> hashColumn;

		public static SqliteTableColumnDef<long> GetCountColumn()
			=> countColumn;

		public static SqliteTableColumnDef<string> GetLabelColumn()
			=> labelColumn;

		public static SqliteTableColumnDef<string> GetCodeColumn()
			=> codeColumn;

		public static SqliteTableColumnDef<bool> GetFlagColumn()
			=> flagColumn;

		public static SqliteTableColumnDef<string> GetDetailColumn()
			=> detailColumn;

		public static SqliteTableColumnDef<long> GetTotalColumn()
			=> totalColumn;

		public static SqliteTableColumnDef<long?> GetOptionalColumn()
			=> optionalColumn;
	}
}
