/*
 * Gathers nested helpers for BlockDatabase. Static schema holders cache table, column and index
 * definitions read from definition classes, and they hand out inserters and updaters bound to a
 * caller's connection. Two migrations look up a table's existing columns and add one only if its
 * name is absent. Also here are a time-window check, a parameterized expression leaf, a per-id
 * memo cache, and two value types (BlockRecord2 and BlockSnapshot2) that have member-wise
 * equality, hashing, text output and deconstruction. Equality on arrays and lists in those types
 * compares references, not contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : LocalDatabase {
	private static partial class ObservationTableColumns {
		/// <summary>
		/// Builds a new inserter for the table that GetTable returns, bound to the given
		/// connection. Each call yields a separate object, and the caller holds and uses it.
		/// </summary>
		public static SqliteTableDef.IInserter CreateVersionInserter(SqliteConnection con) {
			return GetTable().GetInserter(con);
		}

		/// <summary>
		/// Same as CreateVersionInserter but yields an updater. The connection passed in decides
		/// which database the updates reach.
		/// </summary>
		public static SqliteTableDef.IUpdater CreateVersionUpdater(SqliteConnection con) {
			return GetTable().GetUpdater(con);
		}
	}

	/// <summary>
	/// Each field aliases a BlockTableSet column under another name. For example, sourceIdColumn is
	/// KeyColumn, createdColumn is HeightColumn and versionColumn is SizeColumn, so code using
	/// these getters reads and writes the same BlockTableSet table.
	/// </summary>
	private static class HistoryTableSchema {
		private static readonly SqliteTableDef table = BlockTableSet.Table;
		/// <summary>
		/// Static field initializers run in textual order, so table is already set when GetTable is
		/// called here. If this line were moved above the table field, GetTable would return null
		/// at that point.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> sourceIdColumn = BlockTableSet.KeyColumn;
		private static readonly SqliteTableColumnDef<byte[]> valuesColumn = BlockTableSet.DataColumn;
		private static readonly SqliteTableColumnDef<byte[]> checksumColumn = BlockTableSet.HashColumn;
		private static readonly SqliteTableColumnDef<string> keyColumn = BlockTableSet.LabelColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockTableSet.TypeColumn;
		private static readonly SqliteTableColumnDef<long> createdColumn = BlockTableSet.HeightColumn;
		/// <summary>
		/// Nullable column: rows may hold no value here, unlike createdColumn and versionColumn.
		/// </summary>
		private static readonly SqliteTableColumnDef<System.Nullable<long>> deletedColumn = BlockTableSet.ParentIdColumn;
		private static readonly SqliteTableColumnDef<long> versionColumn = BlockTableSet.SizeColumn;

		public static SqliteTableDef GetTable() {
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn() {
			return idColumn;
		}
		public static SqliteTableColumnDef<string> GetSourceIdColumn() {
			return sourceIdColumn;
		}
		public static SqliteTableColumnDef<byte[]> GetValuesColumn() {
			return valuesColumn;
		}
		public static SqliteTableColumnDef<byte[]> GetChecksumColumn() {
			return checksumColumn;
		}
		public static SqliteTableColumnDef<string> GetKeyColumn() {
			return keyColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn() {
			return nameColumn;
		}
		public static SqliteTableColumnDef<long> GetCreatedColumn() {
			return createdColumn;
		}
		public static SqliteTableColumnDef<System.Nullable<long>> GetDeletedColumn() {
			return deletedColumn;
		}
		public static SqliteTableColumnDef<long> GetVersionColumn() {
			return versionColumn;
		}
		/// <summary>
		/// A fresh inserter is created per call; nothing is cached between calls.
		/// </summary>
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection con) {
			return GetTable().GetInserter(con);
		}
		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection con) {
			return GetTable().GetUpdater(con);
		}
	}

	/// <summary>
	/// Adds the snapshot-hour column to the snapshot table when an older database lacks it.
	/// </summary>
	private sealed class AddLongColumnMigration : DatabaseOperation {
		/// <summary>
		/// The display name comes from StringTable by numeric key rather than from a literal.
		/// </summary>
		public override string OperationName { get { return StringTable.GetPropertyName(-1584639915); } }

		public override async Task<bool> Perform(BlockDatabase owner, SqliteConnection con, Action<string> progress) {
			// GetColumns yields tuples whose first item is compared with the column name using
			// string ==, which is an exact, case-sensitive ordinal match.
			var columnsExact = SnapshotTableSchema.GetTable().GetColumns(con).Any(column => column.Item1 == SnapshotTableSchema.GetSnapshotHourColumn().ColumnName);
			if (!columnsExact) {
				// 0L is passed as the value for the new column, so code reading this long column
				// gets a number rather than a missing value.
				SnapshotTableSchema.GetTable().AlterTableAddTableColumn(con, SnapshotTableSchema.GetSnapshotHourColumn(), 0L);
			}
			// Returns true whether or not the column was added. Running this again on an upgraded
			// database only repeats the lookup.
			return true;
		}
	}

	/// <summary>
	/// Holds an optional start, end and label. A missing bound counts as already passed in
	/// IsFullyBefore.
	/// </summary>
	private sealed class ExpiryWindow {
		private DateTime? startDate;
		private DateTime? endDate;
		private string? label;

		public DateTime? GetStartDate() {
			return startDate;
		}

		public void SetStartDate(DateTime? value) {
			startDate = value;
		}

		public DateTime? GetEndDate() {
			return endDate;
		}

		public void SetEndDate(DateTime? value) {
			endDate = value;
		}

		public string? GetLabel() {
			return label;
		}

		public void SetLabel(string? value) {
			label = value;
		}

		/// <summary>
		/// Returns true only when each bound is either missing or strictly earlier than moment.
		/// Example: start one hour before moment and no end gives true. An end equal to moment
		/// gives false because &lt; is strict. The non-short-circuit &amp; evaluates both flags,
		/// which has no side effects here.
		/// </summary>
		public bool IsFullyBefore(DateTime moment) {
			var end = GetEndDate();
			bool endIsBefore = !end.HasValue || end.GetValueOrDefault() < moment;
			var start = GetStartDate();
			bool startIsBefore = !start.HasValue || start.GetValueOrDefault() < moment;
			return endIsBefore & startIsBefore;
		}
	}

	/// <summary>
	/// Leaf of an expression tree that never writes its value into SQL text. It registers the value
	/// as a parameter instead.
	/// </summary>
	private sealed class ValueExpressionNode : ExpressionNode {
		private readonly object value;

		public ValueExpressionNode(object value) {
			this.value = value;
		}

		public object GetValue() {
			return value;
		}

		/// <summary>
		/// Returns whatever AddParameter returns for the value. ctx is passed by ref, so changes
		/// AddParameter makes to it reach the caller even if ExpressionContext is a value type.
		/// </summary>
		public override string ResolveValue(ref ExpressionContext ctx) {
			return ctx.AddParameter(GetValue());
		}
	}

	/// <summary>
	/// Adds the size column to the recommended-block table when it is absent, following the same
	/// check-then-alter steps as AddLongColumnMigration.
	/// </summary>
	private sealed class AddDefaultColumnMigration : DatabaseOperation {
		public override string OperationName { get { return StringTable.GetPropertyName(-1584638636); } }

		public override async Task<bool> Perform(BlockDatabase owner, SqliteConnection con, Action<string> progress) {
			// Exact ordinal name match against the first item of each column tuple, as in the
			// snapshot migration.
			var columnsExact = RecommendedBlockTable.GetTable().GetColumns(con).Any(column => column.Item1 == RecommendedBlockTable.GetSizeColumn().ColumnName);
			if (!columnsExact) {
				// default(long?) is null, so the value supplied for the new column is null, not 0
				// as in the snapshot-hour migration.
				RecommendedBlockTable.GetTable().AlterTableAddTableColumn(con, RecommendedBlockTable.GetSizeColumn(), default(long?));
			}
			// True in both branches, so a database that already has the column passes through
			// unchanged.
			return true;
		}
	}

	/// <summary>
	/// Memoizes lookups per id. The dictionary has no eviction, so it grows by one entry for each
	/// distinct id requested.
	/// </summary>
	private sealed class KeyedValueCache {
		private (long, NamePair?)? pendingEntry;
		private Dictionary<long, NamePair?> entries = new Dictionary<long, NamePair?>();

		/// <summary>
		/// Don't call from more than one thread ever.
		/// </summary>
		public NamePair? GetOrAdd(long id, Func<long, NamePair?> db) {
			// TryGetValue separates a stored null from an absent key. An id whose lookup returned
			// null is therefore served from the cache and not looked up again.
			if (entries.TryGetValue(id, out var existingCacheData)) {
				return existingCacheData;
			}
			// If db throws, nothing is stored, so the next call for that id runs the lookup again.
			var parsed = db(id);
			// The indexer is used rather than Add, so storing a key already present would
			// overwrite it instead of throwing.
			entries[id] = parsed;
			return parsed;
		}
	}

	/// <summary>
	/// Same pattern as HistoryTableSchema over BlockIndexTableDefinitions, plus cached index
	/// definitions.
	/// </summary>
	private static class BlockIndexSchema {
		private static readonly SqliteTableDef table = BlockIndexTableDefinitions.Table;
		/// <summary>
		/// Relies on table being initialized first, by textual order; see the matching line in
		/// HistoryTableSchema.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockIndexTableDefinitions.NameColumn;
		private static readonly SqliteTableColumnDef<string> kindColumn = BlockIndexTableDefinitions.KindColumn;
		private static readonly SqliteTableColumnDef<string> pathColumn = BlockIndexTableDefinitions.PathColumn;
		private static readonly SqliteTableColumnDef<long> startColumn = BlockIndexTableDefinitions.StartColumn;
		private static readonly SqliteTableColumnDef<long> endColumn = BlockIndexTableDefinitions.EndColumn;
		/// <summary>
		/// The only nullable column in this table, so rows may lack an expired value.
		/// </summary>
		private static readonly SqliteTableColumnDef<System.Nullable<long>> expiredColumn = BlockIndexTableDefinitions.ExpiredColumn;
		private static readonly SqliteTableColumnDef<string> hashColumn = BlockIndexTableDefinitions.HashColumn;
		private static readonly SqliteTableColumnDef<string> contentColumn = BlockIndexTableDefinitions.ContentColumn;
		private static readonly SqliteTableColumnDef<long> revisionColumn = BlockIndexTableDefinitions.RevisionColumn;
		/// <summary>
		/// The index definitions are read once at type initialization, so every caller gets the
		/// same instances.
		/// </summary>
		private static readonly SqliteTableIndexDef primaryIndex = BlockIndexTableDefinitions.PrimaryIndex;
		private static readonly SqliteTableIndexDef lookupIndex = BlockIndexTableDefinitions.LookupIndex;
		private static readonly SqliteTableIndexDef expiryIndex = BlockIndexTableDefinitions.ExpiryIndex;

		public static SqliteTableDef GetTable() {
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn() {
			return idColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn() {
			return nameColumn;
		}
		public static SqliteTableColumnDef<string> GetKindColumn() {
			return kindColumn;
		}
		public static SqliteTableColumnDef<string> GetPathColumn() {
			return pathColumn;
		}
		public static SqliteTableColumnDef<long> GetStartColumn() {
			return startColumn;
		}
		public static SqliteTableColumnDef<long> GetEndColumn() {
			return endColumn;
		}
		public static SqliteTableColumnDef<System.Nullable<long>> GetExpiredColumn() {
			return expiredColumn;
		}
		public static SqliteTableColumnDef<string> GetHashColumn() {
			return hashColumn;
		}
		public static SqliteTableColumnDef<string> GetContentColumn() {
			return contentColumn;
		}
		public static SqliteTableColumnDef<long> GetRevisionColumn() {
			return revisionColumn;
		}
		public static SqliteTableIndexDef GetPrimaryIndex() {
			return primaryIndex;
		}
		public static SqliteTableIndexDef GetLookupIndex() {
			return lookupIndex;
		}
		public static SqliteTableIndexDef GetExpiryIndex() {
			return expiryIndex;
		}
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection con) {
			return GetTable().GetInserter(con);
		}
		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection con) {
			return GetTable().GetUpdater(con);
		}
	}

	/// <summary>
	/// Immutable triple of two ids and a label. It does not override Equals, so two keys with equal
	/// values still compare by reference.
	/// </summary>
	private sealed class BlockRangeKey {
		private readonly long firstId;
		private readonly long secondId;
		private readonly string label;

		public BlockRangeKey(long firstId, long secondId, string label) {
			this.firstId = firstId;
			this.secondId = secondId;
			this.label = label;
		}

		public long GetFirstId() {
			return firstId;
		}

		public long GetSecondId() {
			return secondId;
		}

		public string GetLabel() {
			return label;
		}
	}

	/// <summary>
	/// Mutable struct. Copying it copies the four fields, but both copies then refer to the same
	/// payload and signature arrays.
	/// </summary>
	public struct BlockRecord2 : IEquatable<BlockRecord2> {
		private long offset;
		private byte[] payload;
		private byte[] signature;
		private System.Guid sourceId;

		public BlockRecord2(long offset, byte[] payload, byte[] signature, System.Guid sourceId) {
			this.offset = offset;
			this.payload = payload;
			this.signature = signature;
			this.sourceId = sourceId;
		}

		public long GetOffset() {
			return offset;
		}

		public void SetOffset(long value) {
			offset = value;
		}

		public byte[] GetPayload() {
			return payload;
		}

		public void SetPayload(byte[] value) {
			payload = value;
		}

		public byte[] GetSignature() {
			return signature;
		}

		public void SetSignature(byte[] value) {
			signature = value;
		}

		public System.Guid GetSourceId() {
			return sourceId;
		}

		public void SetSourceId(System.Guid value) {
			sourceId = value;
		}

		/// <summary>
		/// Wraps AppendFields between a StringTable prefix and a closing brace. AppendFields
		/// returns true, so a space always precedes the brace.
		/// </summary>
		public override string ToString() {
			var builder = new System.Text.StringBuilder();
			builder.Append(StringTable.GetPropertyName(-1584638935));
			builder.Append(StringTable.GetPropertyName(-1584578740));
			if (this.AppendFields(builder)) {
				builder.Append(' ');
			}

			builder.Append('}');
			return builder.ToString();
		}

		/// <summary>
		/// Writes a label then a value for each field. The byte arrays go through
		/// StringBuilder.Append(object), which writes the array type name, not its bytes.
		/// </summary>
		private bool AppendFields(System.Text.StringBuilder builder) {
			builder.Append(StringTable.GetPropertyName(-1584638925));
			builder.Append(this.GetOffset().ToString());
			builder.Append(StringTable.GetPropertyName(-1584638976));
			builder.Append(this.GetPayload());
			builder.Append(StringTable.GetPropertyName(-1584637970));
			builder.Append(this.GetSignature());
			builder.Append(StringTable.GetPropertyName(-1584637963));
			builder.Append(this.GetSourceId().ToString());
			return true;
		}

		/// <summary>
		/// Defined as the negation of ==, so the two operators stay consistent.
		/// </summary>
		public static bool operator !=(BlockRecord2 left, BlockRecord2 right) {
			return !(left == right);
		}

		/// <summary>
		/// Delegates to Equals(BlockRecord2), so == compares fields, with the arrays compared by
		/// reference.
		/// </summary>
		public static bool operator ==(BlockRecord2 left, BlockRecord2 right) {
			return left.Equals(right);
		}

		/// <summary>
		/// Starts from the offset hash, then for each further field multiplies by -1521134295 and
		/// adds that field's hash. In the default unchecked context overflow wraps. The byte arrays
		/// are hashed by reference, so equal contents in different arrays usually give different
		/// hashes.
		/// </summary>
		public override int GetHashCode() {
			int hashCode = EqualityComparer<long>.Default.GetHashCode(this.offset);
			hashCode = hashCode * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(this.payload);
			hashCode = hashCode * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(this.signature);
			hashCode = hashCode * -1521134295 + EqualityComparer<System.Guid>.Default.GetHashCode(this.sourceId);
			return hashCode;
		}

		/// <summary>
		/// The is check rejects null and other types before unboxing.
		/// </summary>
		public override bool Equals(object obj) {
			return obj is BlockRecord2 && this.Equals((BlockRecord2)obj);
		}

		/// <summary>
		/// Equal only when offsets and Guids match and both array fields are the same array
		/// instances or both null.
		/// </summary>
		public bool Equals(BlockRecord2 other) {
			return EqualityComparer<long>.Default.Equals(this.offset, other.offset) &&
				EqualityComparer<byte[]>.Default.Equals(this.payload, other.payload) &&
				EqualityComparer<byte[]>.Default.Equals(this.signature, other.signature) &&
				EqualityComparer<System.Guid>.Default.Equals(this.sourceId, other.sourceId);
		}

		/// <summary>
		/// Allows var (offset, payload, signature, sourceId) = record; the arrays handed out are
		/// the stored references.
		/// </summary>
		public void Deconstruct(out long offset, out byte[] payload, out byte[] signature, out System.Guid sourceId) {
			offset = GetOffset();
			payload = GetPayload();
			signature = GetSignature();
			sourceId = GetSourceId();
		}
	}

	[ClassOnly]
	internal sealed class BlockSnapshot2 : IEquatable<BlockSnapshot2> {
		private IReadOnlyList<RecommendedBlockValues> recommendedValues;
		private long recommendedVersion;
		private IReadOnlyList<EffectiveBlockValues> effectiveValues;
		private long effectiveVersion;
		private IReadOnlyList<CulledBlockValues> culledValues;
		private long culledVersion;
		private IReadOnlyList<CombinedCulledBlockValues> combinedCulledValues;
		private long combinedCulledVersion;
		private IReadOnlyList<ContinuousBlockValues> continuousValues;
		private long continuousVersion;

		public BlockSnapshot2(IReadOnlyList<RecommendedBlockValues> recommendedValues, long recommendedVersion, IReadOnlyList<EffectiveBlockValues> effectiveValues, long effectiveVersion, IReadOnlyList<CulledBlockValues> culledValues, long culledVersion, IReadOnlyList<CombinedCulledBlockValues> combinedCulledValues, long combinedCulledVersion, IReadOnlyList<ContinuousBlockValues> continuousValues, long continuousVersion) {
			this.recommendedValues = recommendedValues;
			this.recommendedVersion = recommendedVersion;
			this.effectiveValues = effectiveValues;
			this.effectiveVersion = effectiveVersion;
			this.culledValues = culledValues;
			this.culledVersion = culledVersion;
			this.combinedCulledValues = combinedCulledValues;
			this.combinedCulledVersion = combinedCulledVersion;
			this.continuousValues = continuousValues;
			this.continuousVersion = continuousVersion;
		}

		/// <summary>
		/// Shallow copy: the new snapshot shares the same five list instances as original.
		/// </summary>
		protected BlockSnapshot2(BlockSnapshot2 original) {
			this.recommendedValues = original.recommendedValues;
			this.recommendedVersion = original.recommendedVersion;
			this.effectiveValues = original.effectiveValues;
			this.effectiveVersion = original.effectiveVersion;
			this.culledValues = original.culledValues;
			this.culledVersion = original.culledVersion;
			this.combinedCulledValues = original.combinedCulledValues;
			this.combinedCulledVersion = original.combinedCulledVersion;
			this.continuousValues = original.continuousValues;
			this.continuousVersion = original.continuousVersion;
		}

		/// <summary>
		/// Included in Equals and GetHashCode. In this sealed class it is typeof(BlockSnapshot2)
		/// for every instance, so it never makes two snapshots unequal.
		/// </summary>
		protected Type GetEqualityContract() {
			return typeof(BlockSnapshot2);
		}

		public IReadOnlyList<RecommendedBlockValues> GetRecommendedValues() {
			return recommendedValues;
		}

		public void SetRecommendedValues(IReadOnlyList<RecommendedBlockValues> value) {
			recommendedValues = value;
		}

		public long GetRecommendedVersion() {
			return recommendedVersion;
		}

		public void SetRecommendedVersion(long value) {
			recommendedVersion = value;
		}

		public IReadOnlyList<EffectiveBlockValues> GetEffectiveValues() {
			return effectiveValues;
		}

		public void SetEffectiveValues(IReadOnlyList<EffectiveBlockValues> value) {
			effectiveValues = value;
		}

		public long GetEffectiveVersion() {
			return effectiveVersion;
		}

		public void SetEffectiveVersion(long value) {
			effectiveVersion = value;
		}

		public IReadOnlyList<CulledBlockValues> GetCulledValues() {
			return culledValues;
		}

		public void SetCulledValues(IReadOnlyList<CulledBlockValues> value) {
			culledValues = value;
		}

		public long GetCulledVersion() {
			return culledVersion;
		}

		public void SetCulledVersion(long value) {
			culledVersion = value;
		}

		public IReadOnlyList<CombinedCulledBlockValues> GetCombinedCulledValues() {
			return combinedCulledValues;
		}

		public void SetCombinedCulledValues(IReadOnlyList<CombinedCulledBlockValues> value) {
			combinedCulledValues = value;
		}

		public long GetCombinedCulledVersion() {
			return combinedCulledVersion;
		}

		public void SetCombinedCulledVersion(long value) {
			combinedCulledVersion = value;
		}

		public IReadOnlyList<ContinuousBlockValues> GetContinuousValues() {
			return continuousValues;
		}

		public void SetContinuousValues(IReadOnlyList<ContinuousBlockValues> value) {
			continuousValues = value;
		}

		public long GetContinuousVersion() {
			return continuousVersion;
		}

		public void SetContinuousVersion(long value) {
			continuousVersion = value;
		}

		/// <summary>
		/// Prints a StringTable prefix, the members and a closing brace. A space is added because
		/// PrintMembers returns true.
		/// </summary>
		public override string ToString() {
			var builder = new System.Text.StringBuilder();
			builder.Append(StringTable.GetPropertyName(-1584639552));
			builder.Append(StringTable.GetPropertyName(-1584578740));
			if (this.PrintMembers(builder)) {
				builder.Append(' ');
			}

			builder.Append('}');
			return builder.ToString();
		}

		/// <summary>
		/// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when little
		/// stack remains, before any member is printed. The lists are appended as objects, so each
		/// one's own ToString is printed, not its items.
		/// </summary>
		protected bool PrintMembers(System.Text.StringBuilder builder) {
			System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append(StringTable.GetPropertyName(-1584636338));
			builder.Append(this.GetRecommendedValues());
			builder.Append(StringTable.GetPropertyName(-1584639574));
			builder.Append(this.GetRecommendedVersion().ToString());
			builder.Append(StringTable.GetPropertyName(-1584636333));
			builder.Append(this.GetEffectiveValues());
			builder.Append(StringTable.GetPropertyName(-1584639609));
			builder.Append(this.GetEffectiveVersion().ToString());
			builder.Append(StringTable.GetPropertyName(-1584636364));
			builder.Append(this.GetCulledValues());
			builder.Append(StringTable.GetPropertyName(-1584639642));
			builder.Append(this.GetCulledVersion().ToString());
			builder.Append(StringTable.GetPropertyName(-1584636388));
			builder.Append(this.GetCombinedCulledValues());
			builder.Append(StringTable.GetPropertyName(-1584639676));
			builder.Append(this.GetCombinedCulledVersion().ToString());
			builder.Append(StringTable.GetPropertyName(-1584639492));
			builder.Append(this.GetContinuousValues());
			builder.Append(StringTable.GetPropertyName(-1584639710));
			builder.Append(this.GetContinuousVersion().ToString());
			return true;
		}

		/// <summary>
		/// Negation of ==, so null handling matches.
		/// </summary>
		public static bool operator !=(BlockSnapshot2? left, BlockSnapshot2? right) {
			return !(left == right);
		}

		/// <summary>
		/// Two nulls are equal through ReferenceEquals. A null left with a non-null right is
		/// unequal, because left is object fails before Equals is called.
		/// </summary>
		public static bool operator ==(BlockSnapshot2? left, BlockSnapshot2? right) {
			return ReferenceEquals(left, right) || left is object && left.Equals(right);
		}

		/// <summary>
		/// Mixes the type, then each list reference and version in declaration order, using the
		/// same multiplier as BlockRecord2. The lists are hashed by reference.
		/// </summary>
		public override int GetHashCode() {
			int hashCode = EqualityComparer<Type>.Default.GetHashCode(this.GetEqualityContract());
			hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<RecommendedBlockValues>>.Default.GetHashCode(this.recommendedValues);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.recommendedVersion);
			hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<EffectiveBlockValues>>.Default.GetHashCode(this.effectiveValues);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.effectiveVersion);
			hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<CulledBlockValues>>.Default.GetHashCode(this.culledValues);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.culledVersion);
			hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<CombinedCulledBlockValues>>.Default.GetHashCode(this.combinedCulledValues);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.combinedCulledVersion);
			hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<ContinuousBlockValues>>.Default.GetHashCode(this.continuousValues);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.continuousVersion);
			return hashCode;
		}

		/// <summary>
		/// as yields null for any other type, and Equals(null) returns false.
		/// </summary>
		public override bool Equals(object? obj) {
			return this.Equals(obj as BlockSnapshot2);
		}

		/// <summary>
		/// Two snapshots are equal only when they hold the same list instances and equal versions.
		/// Separate lists with identical items make them unequal.
		/// </summary>
		public bool Equals(BlockSnapshot2? other) {
			return ReferenceEquals(this, other) || other is object &&
				this.GetEqualityContract() == other.GetEqualityContract() &&
				EqualityComparer<IReadOnlyList<RecommendedBlockValues>>.Default.Equals(this.recommendedValues, other.recommendedValues) &&
				EqualityComparer<long>.Default.Equals(this.recommendedVersion, other.recommendedVersion) &&
				EqualityComparer<IReadOnlyList<EffectiveBlockValues>>.Default.Equals(this.effectiveValues, other.effectiveValues) &&
				EqualityComparer<long>.Default.Equals(this.effectiveVersion, other.effectiveVersion) &&
				EqualityComparer<IReadOnlyList<CulledBlockValues>>.Default.Equals(this.culledValues, other.culledValues) &&
				EqualityComparer<long>.Default.Equals(this.culledVersion, other.culledVersion) &&
				EqualityComparer<IReadOnlyList<CombinedCulledBlockValues>>.Default.Equals(this.combinedCulledValues, other.combinedCulledValues) &&
				EqualityComparer<long>.Default.Equals(this.combinedCulledVersion, other.combinedCulledVersion) &&
				EqualityComparer<IReadOnlyList<ContinuousBlockValues>>.Default.Equals(this.continuousValues, other.continuousValues) &&
				EqualityComparer<long>.Default.Equals(this.continuousVersion, other.continuousVersion);
		}

		/// <summary>
		/// Shallow clone through the copy constructor. Setters called on the clone do not affect
		/// the original, but both share the lists.
		/// </summary>
		public BlockSnapshot2 Clone() {
			return new BlockSnapshot2(this);
		}

		/// <summary>
		/// Yields the ten members in constructor order, so a deconstructed snapshot can be passed
		/// straight back to the constructor.
		/// </summary>
		public void Deconstruct(out IReadOnlyList<RecommendedBlockValues> recommendedValues, out long recommendedVersion, out IReadOnlyList<EffectiveBlockValues> effectiveValues, out long effectiveVersion, out IReadOnlyList<CulledBlockValues> culledValues, out long culledVersion, out IReadOnlyList<CombinedCulledBlockValues> combinedCulledValues, out long combinedCulledVersion, out IReadOnlyList<ContinuousBlockValues> continuousValues, out long continuousVersion) {
			recommendedValues = this.GetRecommendedValues();
			recommendedVersion = this.GetRecommendedVersion();
			effectiveValues = this.GetEffectiveValues();
			effectiveVersion = this.GetEffectiveVersion();
			culledValues = this.GetCulledValues();
			culledVersion = this.GetCulledVersion();
			combinedCulledValues = this.GetCombinedCulledValues();
			combinedCulledVersion = this.GetCombinedCulledVersion();
			continuousValues = this.GetContinuousValues();
			continuousVersion = this.GetContinuousVersion();
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static partial class KeyValueTableDefinitions {
		/// <summary>
		/// These static readonly fields can be set only by a static initializer or static
		/// constructor of this class.
		/// </summary>
		internal static readonly SqliteTableColumnDef<string> KeyColumn;
		internal static readonly SqliteTableColumnDef<string> ValueColumn;
		internal static readonly SqliteTableDef Table;
	}
}
