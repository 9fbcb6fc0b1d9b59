using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Obvilin.Common;
using Obvilin.Core.Common.LocalDatabase;
using Microsoft.Data.Sqlite;
using Dapper;

internal sealed partial class BlockDatabase : Obvilin.Core.Common.LocalDatabase.LocalDatabase
{
	public partial struct DistributedBlockKey : IEquatable<BlockDatabase.DistributedBlockKey>
	{
		public System.Guid GetIdentifier()
		{
			return Identifier;
		}
		public void SetIdentifier(System.Guid value)
		{
			Identifier = value;
		}
		public long GetFirstValue()
		{
			return PrimaryId;
		}
		public void SetFirstValue(long value)
		{
			PrimaryId = value;
		}
		public long GetSecondValue()
		{
			return SecondaryId;
		}
		public void SetSecondValue(long value)
		{
			SecondaryId = value;
		}
		public override string ToString()
		{
			// The text always ends in " }" because AppendFields always returns true, so a space is
			// always added before the closing brace.
			StringBuilder strb = new StringBuilder();
			strb.Append(StringTable.GetPropertyName(-1584641423));
			strb.Append(StringTable.GetPropertyName(-1584578740));
			if(AppendFields(strb))
			{
				strb.Append(' ');
			}
			strb.Append('}');
			return strb.ToString();
		}
		private bool AppendFields(StringBuilder strb)
		{
			strb.Append(StringTable.GetPropertyName(-1584654799));
			strb.Append(GetIdentifier().ToString());
			strb.Append(StringTable.GetPropertyName(-1584654829));
			strb.Append(GetFirstValue().ToString());
			strb.Append(StringTable.GetPropertyName(-1584641497));
			strb.Append(GetSecondValue().ToString());
			return true;
		}
		public static bool operator!=(BlockDatabase.DistributedBlockKey left, BlockDatabase.DistributedBlockKey right)
		{
			return !(left == right);
		}
		public static bool operator==(BlockDatabase.DistributedBlockKey left, BlockDatabase.DistributedBlockKey right)
		{
			return left.Equals(right);
		}
		public override int GetHashCode()
		{
			// Mixes the same three fields that Equals compares, so equal keys always hash the
			// same. If a field is added to Equals, add it here too.
			return ((EqualityComparer<System.Guid>.Default.GetHashCode(Identifier) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(PrimaryId)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(SecondaryId));
		}
		public override bool Equals(object obj)
		{
			return obj is BlockDatabase.DistributedBlockKey && Equals((BlockDatabase.DistributedBlockKey)obj);
		}
		public bool Equals(BlockDatabase.DistributedBlockKey other)
		{
			return (EqualityComparer<System.Guid>.Default.Equals(Identifier, other.Identifier) && EqualityComparer<long>.Default.Equals(PrimaryId, other.PrimaryId) && EqualityComparer<long>.Default.Equals(SecondaryId, other.SecondaryId));
		}
		/// <summary>
		/// Outputs come in getter order (identifier, first, second). Positional deconstruction
		/// depends on this order.
		/// </summary>
		public void Deconstruct(out System.Guid identifier, out long firstValue, out long secondValue)
		{
			identifier = GetIdentifier();
			firstValue = GetFirstValue();
			secondValue = GetSecondValue();
		}
	}

	/// <summary>
	/// A one-way flag. Signal only ever sets it to true, and nothing here resets it, so a signaled
	/// decision stays signaled.
	/// </summary>
	public sealed class BlockDecision
	{
		private bool signaled;
		public BlockDecision()
		{
			
		}
		public void Signal()
		{
			signaled = true;
		}
		public bool IsSignaled()
		{
			return signaled;
		}
	}

	private sealed class ComparisonClause : RecordDescriber
	{
		private readonly bool negated;
		private readonly string columnName;
		private readonly ExpressionNode left;
		private readonly ExpressionNode right;
		public ComparisonClause(bool negated, string columnName, ExpressionNode left, ExpressionNode right)
		{
			this.negated = negated;
			this.columnName = columnName;
			this.left = left;
			this.right = right;
		}
		public bool IsNegated()
		{
			return negated;
		}
		public string GetColumnName()
		{
			return columnName;
		}
		public ExpressionNode GetLeft()
		{
			return left;
		}
		public ExpressionNode GetRight()
		{
			return right;
		}
		public override string ResolveName(ref ExpressionContext context)
		{
			// Both operands share one context passed by ref, and left is resolved first, so
			// anything the left operand changes in the context is visible when the right one
			// resolves. Swapping these two lines can change the output.
			var leftCode = GetLeft().ResolveValue(ref context);
			var rightCode = GetRight().ResolveValue(ref context);
			// The result is an optional negation prefix, then the column name, then the left and
			// right codes wrapped in fixed fragments. The prefix is empty when not negated, never
			// null.
			return (IsNegated() ? StringTable.GetPropertyName(-1584641288) : string.Empty) + GetColumnName() + StringTable.GetPropertyName(-1584589515) + leftCode + StringTable.GetPropertyName(-1584589555) + rightCode + StringTable.GetPropertyName(-1584575277);
		}
	}

	/// <summary>
	/// Hidden from editor completion. This holds the column definitions for the table built in the
	/// static constructor below.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
	private static class EntryTableSchema
	{
		internal static readonly SqliteTableColumnDef<long> Id;
		internal static readonly SqliteTableColumnDef<long> Ordinal;
		internal static readonly SqliteTableColumnDef<long> Revision;
		internal static readonly SqliteTableColumnDef<string> Key;
		internal static readonly SqliteTableColumnDef<long> Priority;
		internal static readonly SqliteTableColumnDef<bool> Active;
		/// <summary>
		/// Not readonly, because it is assigned inside the Configure lambda, and the language
		/// forbids assigning a static readonly field there. It stays null unless Configure runs
		/// that callback.
		/// </summary>
		internal static SqliteTableIndexDef KeyIndex;
		internal static readonly SqliteTableDef Table;
		static EntryTableSchema()
		{
			// The last argument of Id, Ordinal and Revision is another table's ID column. Touching
			// those schemas here runs their static initialization before this table is defined.
			Id = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640425), StringTable.GetPropertyName(-1584589950), new bool?(false), BlockDatabase.RecordTableSchema.Schema.IDColumn);
			Ordinal = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640470), StringTable.GetPropertyName(-1584589950), new bool?(false), BlockDatabase.SampleTableDefinitions.Table.IDColumn);
			Revision = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640433), StringTable.GetPropertyName(-1584589950), new bool?(false), BlockDatabase.KeyValueTableDefinitions.Table.IDColumn);
			Key = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
			Priority = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584586941), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
			Active = new SqliteTableColumnDef<bool>(StringTable.GetPropertyName(-1584586975), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
			var definition = new SqliteTableDef(StringTable.GetPropertyName(-1584591480), StringTable.GetPropertyName(-1584592523));
			// Columns are added in a fixed order; Configure is called on the definition only after
			// all six are added.
			definition.Add(Id);
			definition.Add(Ordinal);
			definition.Add(Revision);
			definition.Add(Key);
			definition.Add(Priority);
			definition.Add(Active);
			Table = definition.Configure(static table =>
			{
				KeyIndex = table.AddIndex(false, static index =>
				{
					// Index columns run Priority, Id, Key, so lookups get the most benefit when
					// they constrain Priority first.
					index.AddColumn(Priority, true);
					index.AddColumn(Id, true);
					index.AddColumn(Key, true);
				}
				);
			}
			);
		}
	}

	private sealed class CreateTablesOperation3 : DatabaseOperation
	{
		public CreateTablesOperation3() {}
		
		public override string OperationName => StringTable.GetPropertyName(-1584639716);
		/// <summary>
		/// The method is async but awaits nothing, so it completes synchronously. It always reports
		/// success unless a create call throws.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase instance, SqliteConnection connection, Action<string> reportFn)
		{
			// Each create call only acts when the table is missing, so running this step again on
			// an upgraded database leaves existing tables as they are.
			BlockDatabase.RuleTableColumns.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.BlockTableSchema.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.ObservationTableColumns.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.RuleTableSchema.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private static class RecordTableAccessors
	{
		private static readonly SqliteTableDef table = BlockDatabase.TagTableSchema.Table;
		/// <summary>
		/// Static initializers run in textual order. table must stay above this line, or GetTable()
		/// returns null here and the type initializer throws. The same rule holds for idColumn in
		/// every accessor class below.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<long> countColumn = BlockDatabase.TagTableSchema.IdColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockDatabase.TagTableSchema.LabelColumn;
		public static SqliteTableDef GetTable()
		{
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}
		public static SqliteTableColumnDef<long> GetCountColumn()
		{
			return countColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn()
		{
			return nameColumn;
		}
		public static SqliteTableDef.IInserter GetInserter6(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}
		public static SqliteTableDef.IUpdater GetUpdater6(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}
	}

	private sealed class CopyObservationsOperation : DatabaseOperation
	{
		public CopyObservationsOperation() {}
		
		public override string OperationName => StringTable.GetPropertyName(-1584638828);
		public override async Task<bool> Perform(BlockDatabase instance, SqliteConnection connection, Action<string> reportFn)
		{
			// The table is created before the transaction starts, so it stays in place even if the
			// copy below fails and rolls back.
			BlockDatabase.RecordTableAccessor.GetTable().CreateTableIfNotExists(connection);
			using (var txn = connection.BeginTransaction())
			{
				// Arguments fill placeholders {0} to {7} by position. The name, timestamp and
				// count columns each appear twice, so the format text must use the indexes in
				// exactly this order.
				var sql = string.Format(StringTable.GetPropertyName(-1584638780), new object[]{BlockDatabase.ExpiredIpTable.GetNameColumn(), BlockDatabase.ExpiredIpTable.GetTimestampColumn(), BlockDatabase.ExpiredIpTable.GetCountColumn(), BlockDatabase.ExpiredIpTable.GetCountColumn(), BlockDatabase.ExpiredIpTable.GetTable(), BlockDatabase.ExpiredIpTable.GetEnabledColumn(), BlockDatabase.ExpiredIpTable.GetNameColumn(), BlockDatabase.ExpiredIpTable.GetTimestampColumn()});
				// ToArray reads every row before any insert starts, so the query's reader is
				// finished before the same connection is used for writes.
				var observations = global::Dapper.SqlMapper.Query<BlockDatabase.ObservationValues>(connection, sql).ToArray();
				var inserter = BlockDatabase.RecordTableAccessor.CreateInserter(connection);
				// An empty result inserts nothing, but the transaction is still committed and the
				// step still returns true.
				foreach (var observation in observations)
				{
					inserter.Set
					(
						BlockDatabase.RecordTableAccessor.GetKeyColumn().Value(observation.ip),
						BlockDatabase.RecordTableAccessor.GetStartColumn().Value(observation.observationTypeID),
						BlockDatabase.RecordTableAccessor.GetEndColumn().Value(observation.timestamp)
					);
					inserter.Insert(null, false, false);
				}
				// Rows are written only on commit. If anything throws before this line, disposing
				// the transaction rolls back every insert from this loop.
				txn.Commit();
			}
			return true;
		}
	}

	private static class AccountTableOperations
	{
		private static readonly SqliteTableDef table = BlockDatabase.ActivityTable.Table;
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockDatabase.ActivityTable.KeyColumn;
		private static readonly SqliteTableColumnDef<string> descriptionColumn = BlockDatabase.ActivityTable.ValueColumn;
		private static readonly SqliteTableColumnDef<long> sizeColumn = BlockDatabase.ActivityTable.CountColumn;
		private static readonly SqliteTableColumnDef<string> typeColumn = BlockDatabase.ActivityTable.TypeColumn;
		private static readonly SqliteTableColumnDef<string> valueColumn = BlockDatabase.ActivityTable.NoteColumn;
		public static SqliteTableDef GetTable()
		{
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn()
		{
			return nameColumn;
		}
		public static SqliteTableColumnDef<string> GetDescriptionColumn()
		{
			return descriptionColumn;
		}
		public static SqliteTableColumnDef<long> GetSizeColumn()
		{
			return sizeColumn;
		}
		public static SqliteTableColumnDef<string> GetTypeColumn()
		{
			return typeColumn;
		}
		public static SqliteTableColumnDef<string> GetValueColumn()
		{
			return valueColumn;
		}
		public static SqliteTableDef.IInserter GetInserter7(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}
		public static SqliteTableDef.IUpdater GetUpdater7(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}

		private static readonly SqliteTableColumnDef<long?> accountIdColumn = GetTable().Add(new SqliteTableColumnDef<long?>("accountID", "INTEGER", true));

		public static SqliteTableColumnDef<string> GetIpColumn() => GetNameColumn();

		public static SqliteTableColumnDef<string> GetHostnameColumn() => GetValueColumn();

		public static SqliteTableColumnDef<long> GetTimestampColumn() => GetSizeColumn();

		public static SqliteTableColumnDef<string> GetCountryCodeColumn() => GetTypeColumn();

		public static SqliteTableColumnDef<long?> GetAccountIdColumn() => accountIdColumn;

		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection) => GetInserter7(connection);
	}

	private static class ObservationTableSchema
	{
		private static readonly SqliteTableDef table = BlockDatabase.EventTable.Table;
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockDatabase.EventTable.NameColumn;
		private static readonly SqliteTableColumnDef<string> descriptionColumn = BlockDatabase.EventTable.DescriptionColumn;
		private static readonly SqliteTableColumnDef<long> startColumn = BlockDatabase.EventTable.StartColumn;
		private static readonly SqliteTableColumnDef<long> endColumn = BlockDatabase.EventTable.EndColumn;
		private static readonly SqliteTableColumnDef<long> createdColumn = BlockDatabase.EventTable.CreatedColumn;
		private static readonly SqliteTableColumnDef<long> updatedColumn = BlockDatabase.EventTable.UpdatedColumn;
		private static readonly SqliteTableColumnDef<long?> deletedColumn = BlockDatabase.EventTable.DeletedColumn;
		private static readonly SqliteTableColumnDef<string> statusColumn = BlockDatabase.EventTable.StatusColumn;
		public static SqliteTableDef GetTable()
		{
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn()
		{
			return nameColumn;
		}
		public static SqliteTableColumnDef<string> GetDescriptionColumn()
		{
			return descriptionColumn;
		}
		public static SqliteTableColumnDef<long> GetStartColumn()
		{
			return startColumn;
		}
		public static SqliteTableColumnDef<long> GetEndColumn()
		{
			return endColumn;
		}
		public static SqliteTableColumnDef<long> GetCreatedColumn()
		{
			return createdColumn;
		}
		public static SqliteTableColumnDef<long> GetUpdatedColumn()
		{
			return updatedColumn;
		}
		public static SqliteTableColumnDef<long?> GetDeletedColumn()
		{
			return deletedColumn;
		}
		public static SqliteTableColumnDef<string> GetStatusColumn()
		{
			return statusColumn;
		}
		public static SqliteTableDef.IInserter GetInserter8(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}
		public static SqliteTableDef.IUpdater GetUpdater8(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}

		private static readonly SqliteTableColumnDef<string> newColumn = GetTable().Add(new SqliteTableColumnDef<string>("sharedKeyPacket", "TEXT", true));

		private static readonly SqliteTableColumnDef<string> earliestImpulseColumn = GetTable().Add(new SqliteTableColumnDef<string>("earliestImpulse", "TEXT", true));

		public static SqliteTableColumnDef<string> GetNewColumn() => newColumn;

		public static SqliteTableColumnDef<string> GetEarliestImpulseColumn() => earliestImpulseColumn;
	}

	private static class CulledBlockTable
	{
		private static readonly SqliteTableDef table = BlockDatabase.FileTable.Table;
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockDatabase.FileTable.NameColumn;
		private static readonly SqliteTableColumnDef<string> pathColumn = BlockDatabase.FileTable.PathColumn;
		private static readonly SqliteTableColumnDef<long> sizeColumn = BlockDatabase.FileTable.SizeColumn;
		private static readonly SqliteTableColumnDef<string> hashColumn = BlockDatabase.FileTable.HashColumn;
		private static readonly SqliteTableColumnDef<long> startColumn = BlockDatabase.FileTable.StartColumn;
		private static readonly SqliteTableColumnDef<long> endColumn = BlockDatabase.FileTable.EndColumn;
		private static readonly SqliteTableColumnDef<long?> parentIdColumn = BlockDatabase.FileTable.ParentIdColumn;
		private static readonly SqliteTableIndexDef primaryIndex = BlockDatabase.FileTable.PrimaryIndex;
		private static readonly SqliteTableIndexDef lookupIndex = BlockDatabase.FileTable.LookupIndex;
		private static readonly SqliteTableIndexDef timeIndex = BlockDatabase.FileTable.TimeIndex;
		public static SqliteTableDef GetTable()
		{
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn()
		{
			return nameColumn;
		}
		public static SqliteTableColumnDef<string> GetPathColumn()
		{
			return pathColumn;
		}
		public static SqliteTableColumnDef<long> GetSizeColumn()
		{
			return sizeColumn;
		}
		public static SqliteTableColumnDef<string> GetHashColumn()
		{
			return hashColumn;
		}
		public static SqliteTableColumnDef<long> GetStartColumn()
		{
			return startColumn;
		}
		public static SqliteTableColumnDef<long> GetEndColumn()
		{
			return endColumn;
		}
		public static SqliteTableColumnDef<long?> GetParentIdColumn()
		{
			return parentIdColumn;
		}
		public static SqliteTableIndexDef GetPrimaryIndex()
		{
			return primaryIndex;
		}
		public static SqliteTableIndexDef GetLookupIndex()
		{
			return lookupIndex;
		}
		public static SqliteTableIndexDef GetTimeIndex()
		{
			return timeIndex;
		}
		public static SqliteTableDef.IInserter GetInserter9(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}
		public static SqliteTableDef.IUpdater GetUpdater9(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}

		public static SqliteTableColumnDef<string> GetIpColumn() => GetNameColumn();

		public static SqliteTableColumnDef<long> GetBlockEndColumn() => GetEndColumn();

		public static SqliteTableColumnDef<long?> GetExpiresColumn() => GetParentIdColumn();
	}

	/// <summary>
	/// Two-list value type with record-style equality, copying and printing.
	/// </summary>
	[ClassOnly]
	internal sealed class RangeSets : global::System.IEquatable<BlockDatabase.RangeSets>
	{
		private IReadOnlyList<IPRange> firstRanges;
		private IReadOnlyList<IPRange> secondRanges;
		public RangeSets(IReadOnlyList<IPRange> firstRanges, IReadOnlyList<IPRange> secondRanges)
		{
			this.firstRanges = firstRanges;
			this.secondRanges = secondRanges;
		}
		/// <summary>
		/// Shallow copy: the clone shares the same list instances as the original, so changes made
		/// through a shared list show up in both.
		/// </summary>
		protected RangeSets(BlockDatabase.RangeSets original)
		{
			firstRanges = original.firstRanges;
			secondRanges = original.secondRanges;
		}
		/// <summary>
		/// Equals also requires both sides to return the same type here. Since the class is sealed,
		/// this is always the same.
		/// </summary>
		protected global::System.Type EqualityContract()
		{
			return typeof(BlockDatabase.RangeSets);
		}
		public IReadOnlyList<IPRange> GetFirstRanges()
		{
			return firstRanges;
		}
		public void SetFirstRanges(IReadOnlyList<IPRange> value)
		{
			firstRanges = value;
		}
		public IReadOnlyList<IPRange> GetSecondRanges()
		{
			return secondRanges;
		}
		public void SetSecondRanges(IReadOnlyList<IPRange> value)
		{
			secondRanges = value;
		}
		public override string ToString()
		{
			var strb = new System.Text.StringBuilder();
			strb.Append(StringTable.GetPropertyName(-1584638060));
			strb.Append(StringTable.GetPropertyName(-1584578740));
			if(PrintMembers(strb))
			{
				strb.Append(' ');
			}
			strb.Append('}');
			return strb.ToString();
		}
		protected bool PrintMembers(System.Text.StringBuilder strb)
		{
			// Throws InsufficientExecutionStackException instead of overflowing the stack when
			// printing nests very deeply.
			RuntimeHelpers.EnsureSufficientExecutionStack();
			strb.Append(StringTable.GetPropertyName(-1584638090));
			// Appends each list's own ToString, which for common list types is the type name, not
			// the ranges.
			strb.Append((object)GetFirstRanges());
			strb.Append(StringTable.GetPropertyName(-1584638137));
			strb.Append((object)GetSecondRanges());
			return true;
		}
		public static bool operator!=(BlockDatabase.RangeSets left, BlockDatabase.RangeSets right)
		{
			return !(left == right);
		}
		public static bool operator==(BlockDatabase.RangeSets left, BlockDatabase.RangeSets right)
		{
			// The reference check comes first, so two nulls compare equal, and a null left side
			// never reaches Equals.
			return (object)left == (object)right || ((object)left != null && left.Equals(right));
		}
		public override int GetHashCode()
		{
			// EqualityComparer.Default gives 0 for a null list, so null ranges are allowed here.
			return ((EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract()) * -1521134295 + EqualityComparer<IReadOnlyList<IPRange>>.Default.GetHashCode(firstRanges)) * -1521134295 + EqualityComparer<IReadOnlyList<IPRange>>.Default.GetHashCode(secondRanges));
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as BlockDatabase.RangeSets);
		}
		/// <summary>
		/// The lists are compared with their own Equals. Two different lists holding the same
		/// ranges count as equal only if that list type overrides Equals; otherwise only the same
		/// instance matches.
		/// </summary>
		public bool Equals(BlockDatabase.RangeSets other)
		{
			return (object)this == (object)other || ((object)other != null && EqualityContract() == other.EqualityContract() && EqualityComparer<IReadOnlyList<IPRange>>.Default.Equals(firstRanges, other.firstRanges) && EqualityComparer<IReadOnlyList<IPRange>>.Default.Equals(secondRanges, other.secondRanges));
		}
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		public BlockDatabase.RangeSets Clone()
		{
			return new BlockDatabase.RangeSets(this);
		}
		/// <summary>
		/// Returns the current lists, including any set after construction, in constructor order.
		/// </summary>
		public void Deconstruct(out IReadOnlyList<IPRange> firstRanges, out IReadOnlyList<IPRange> secondRanges)
		{
			firstRanges = GetFirstRanges();
			secondRanges = GetSecondRanges();
		}
	}

	private sealed class CreateSessionTableOperation : DatabaseOperation
	{
		public CreateSessionTableOperation() {}
		public override string OperationName => StringTable.GetPropertyName(-1584641600);
		/// <summary>
		/// Like the other upgrade steps, this one completes synchronously and only creates the
		/// table when it is missing.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase instance, SqliteConnection connection, Action<string> reportFn)
		{
			BlockDatabase.IpTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private static partial class RecommendedBlockTable
	{
		private static readonly SqliteTableDef table = BlockDatabase.ProfileTable.Table;
		/// <summary>
		/// Must stay below table: static initializers run in textual order, and GetTable() returns
		/// table.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		private static readonly SqliteTableColumnDef<string> keyColumn = BlockDatabase.ProfileTable.KeyColumn;
		private static readonly SqliteTableColumnDef<string> hashColumn = BlockDatabase.ProfileTable.HashColumn;
		private static readonly SqliteTableColumnDef<string> nameColumn = BlockDatabase.ProfileTable.NameColumn;
		private static readonly SqliteTableColumnDef<long> heightColumn = BlockDatabase.ProfileTable.HeightColumn;
		private static readonly SqliteTableColumnDef<byte[]> dataColumn = BlockDatabase.ProfileTable.DataColumn;
		private static readonly SqliteTableColumnDef<long> timestampColumn = BlockDatabase.ProfileTable.TimestampColumn;
		private static readonly SqliteTableColumnDef<long?> parentIdColumn = BlockDatabase.ProfileTable.ParentIdColumn;
		private static readonly SqliteTableColumnDef<string> labelColumn = BlockDatabase.ProfileTable.LabelColumn;
		private static readonly SqliteTableColumnDef<long?> sizeColumn = BlockDatabase.ProfileTable.SizeColumn;
		private static readonly SqliteTableColumnDef<long?> weightColumn = BlockDatabase.ProfileTable.WeightColumn;
		private static readonly SqliteTableIndexDef primaryIndex = BlockDatabase.ProfileTable.PrimaryIndex;
		private static readonly SqliteTableIndexDef secondaryIndex = BlockDatabase.ProfileTable.SecondaryIndex;
		public static SqliteTableDef GetTable()
		{
			return table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}
	}
}
