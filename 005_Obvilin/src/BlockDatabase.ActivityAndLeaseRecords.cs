/*
 * Holds the row shapes, table schemas and table-creation steps of BlockDatabase. Three database
 * operations each take an open SqliteConnection and ask a fixed set of table definitions to create
 * their tables, returning true once every call has returned. Static schema holders build their
 * column, index and table definitions during type initialization, taking names and SQL types from
 * StringTable. The record types (the partial ArchivedSession, ActivityRecord and the LeaseRecord
 * struct) compare and hash field by field, and their ToString writes labelled members through
 * PrintMembers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : LocalDatabase
{
	public sealed partial class ArchivedSession : IEquatable<BlockDatabase.ArchivedSession>
	{
		/// <summary>
		/// Writes each member as a StringTable label followed by its value, in the order session
		/// id, start, end, label, revision, items. EnsureSufficientExecutionStack throws before the
		/// stack runs out, which matters when a member's own ToString leads into further nested
		/// records. A null label appends nothing, and the items list is appended through its own
		/// ToString, so the output shows whatever that list type prints rather than its elements.
		/// Returns true in every case.
		/// </summary>
		protected bool PrintMembers(StringBuilder a)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			a.Append(StringTable.GetPropertyName(-1584636427));
			a.Append(GetSessionId().ToString());
			a.Append(StringTable.GetPropertyName(-1584638280));
			a.Append(GetStartedUtc().ToString());
			a.Append(StringTable.GetPropertyName(-1584638128));
			a.Append(GetEndedUtc().ToString());
			a.Append(StringTable.GetPropertyName(-1584637353));
			a.Append(GetLabel());
			a.Append(StringTable.GetPropertyName(-1584638153));
			a.Append(GetRevision().ToString());
			a.Append(StringTable.GetPropertyName(-1584638178));
			a.Append(GetItems());
			return true;
		}

		/// <summary>
		/// Negates ==, so both operators agree on null handling and on field equality.
		/// </summary>
		public static bool operator !=(ArchivedSession a, ArchivedSession b)
		{
			return !(a == b);
		}

		/// <summary>
		/// The reference check settles identical or both-null operands. Otherwise a null left
		/// operand gives false, and a non-null left operand defers to Equals, which rejects a null
		/// right operand. For example, with x an instance, both null == x and x == null are false.
		/// </summary>
		public static bool operator ==(ArchivedSession a, ArchivedSession b)
		{
			return (object)a == b || (object)a != null && a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Folds the equality contract and all six values into one multiply-and-add chain, so
			// instances that Equals accepts hash alike. Items contributes the list's own hash
			// code, which for standard list types depends on the instance, not its contents.
			return (((((EqualityComparer<Type>.Default.GetHashCode(GetEqualityContract()) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(SessionId)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(StartedUtc)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(EndedUtc)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Label)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(Revision)) * -1521134295 + EqualityComparer<IReadOnlyList<CacheItem>>.Default.GetHashCode(Items);
		}

		/// <summary>
		/// The as cast turns null or any other type into a null argument, which the typed Equals
		/// rejects.
		/// </summary>
		public override bool Equals(object a)
		{
			return Equals(a as ArchivedSession);
		}

		public bool Equals(ArchivedSession a)
		{
			// Compares the equality contract first, then each value in the same order the hash
			// uses. DateTime values match on ticks alone, so equal ticks with a different Kind
			// still count as equal. Items uses the list's Equals, which for standard lists is
			// reference identity, so equal contents held in separate list instances do not match.
			return (object)this == a || ((object)a != null && GetEqualityContract() == a.GetEqualityContract() && EqualityComparer<long>.Default.Equals(SessionId, a.SessionId) && EqualityComparer<DateTime>.Default.Equals(StartedUtc, a.StartedUtc) && EqualityComparer<DateTime>.Default.Equals(EndedUtc, a.EndedUtc) && EqualityComparer<string>.Default.Equals(Label, a.Label) && EqualityComparer<long>.Default.Equals(Revision, a.Revision) && EqualityComparer<IReadOnlyList<CacheItem>>.Default.Equals(Items, a.Items));
		}

		/// <summary>
		/// Builds a new instance through the copy constructor that takes this instance.
		/// </summary>
		public ArchivedSession Clone()
		{
			return new ArchivedSession(this);
		}

		/// <summary>
		/// The out values come from the getters, so positional deconstruction yields session id,
		/// start, end, label, revision and items, in that order.
		/// </summary>
		public void Deconstruct(out long sessionId, out DateTime startedUtc, out DateTime endedUtc, out string label, out long revision, out IReadOnlyList<CacheItem> items)
		{
			sessionId = GetSessionId();
			startedUtc = GetStartedUtc();
			endedUtc = GetEndedUtc();
			label = GetLabel();
			revision = GetRevision();
			items = GetItems();
		}
	}

	/// <summary>
	/// Creates the base and observation tables on a given connection.
	/// </summary>
	private sealed class CreateBaseTablesOperation : BlockDatabase.DatabaseOperation
	{
		public CreateBaseTablesOperation() {}

		public override string OperationName => StringTable.GetPropertyName(-1584639856);

		/// <summary>
		/// Has no await, so the task completes synchronously. The base table is created before the
		/// observation table, and an exception from either call surfaces through the task instead
		/// of the true result.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
		{
			BlockDatabase.BaseTableSchema.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.ObservationTableSchema.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateExtendedTablesOperation : BlockDatabase.DatabaseOperation
	{
		public CreateExtendedTablesOperation() {}

		public override string OperationName => StringTable.GetPropertyName(-1584641604);

		/// <summary>
		/// Creates the item, observation-accessor and record tables in that order on the same
		/// connection. The work is synchronous, and true comes back only after all three calls
		/// return.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
		{
			BlockDatabase.ItemTableAccessor.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.ObservationTableAccessor.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.RecordTableDefinitions.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateSupportTablesOperation : BlockDatabase.DatabaseOperation
	{
		public CreateSupportTablesOperation() {}

		public override string OperationName => StringTable.GetPropertyName(-1584641765);

		/// <summary>
		/// Creates the impulse table and then the expired-IP table on the connection it is given.
		/// It runs synchronously like the other two operations.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
		{
			BlockDatabase.BlockImpulseTableDefinitions.GetTable().CreateTableIfNotExists(connection);
			BlockDatabase.ExpiredIpTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	/// <summary>
	/// Mutable row with six values. Each field has a public setter, and equality, hashing and
	/// cloning all read the fields directly.
	/// </summary>
	public sealed class ActivityRecord : IEquatable<ActivityRecord>
	{
		long id;
		DateTime createdAt;
		string name;
		long size;
		IReadOnlyList<CacheItem> items;
		IReadOnlyList<TextQuad> labels;

		public ActivityRecord(long id, DateTime createdAt, string name, long size, IReadOnlyList<CacheItem> items, IReadOnlyList<TextQuad> labels)
		{
			this.id = id;
			this.createdAt = createdAt;
			this.name = name;
			this.size = size;
			this.items = items;
			this.labels = labels;
		}

		/// <summary>
		/// Shallow copy: items and labels end up as the same list instances as in other, so changes
		/// made through a mutable list show in both copies.
		/// </summary>
		protected ActivityRecord(ActivityRecord other)
		{
			id = other.id;
			createdAt = other.createdAt;
			name = other.name;
			size = other.size;
			items = other.items;
			labels = other.labels;
		}

		/// <summary>
		/// Returns the exact type that Equals compares. The class is sealed, so any two non-null
		/// instances pass this check.
		/// </summary>
		protected Type EqualityContract() => typeof(ActivityRecord);

		public long GetId()
		{
			return id;
		}

		/// <summary>
		/// The setters change values that Equals and GetHashCode read. Changing one while the
		/// instance is a key in a hashed collection leaves it under a stale hash, where lookups
		/// miss it.
		/// </summary>
		public void SetId(long a)
		{
			id = a;
		}

		public DateTime GetCreatedAt()
		{
			return createdAt;
		}

		public void SetCreatedAt(DateTime a)
		{
			createdAt = a;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string a)
		{
			name = a;
		}

		public long GetSize()
		{
			return size;
		}

		public void SetSize(long a)
		{
			size = a;
		}

		public IReadOnlyList<CacheItem> GetItems()
		{
			return items;
		}

		public void SetItems(IReadOnlyList<CacheItem> a)
		{
			items = a;
		}

		public IReadOnlyList<TextQuad> GetLabels()
		{
			return labels;
		}

		public void SetLabels(IReadOnlyList<TextQuad> a)
		{
			labels = a;
		}

		/// <summary>
		/// Builds two StringTable fragments, then the members from PrintMembers, then a space
		/// because PrintMembers returns true, then a closing brace.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.GetPropertyName(-1584581247));
			stringBuilder.Append(StringTable.GetPropertyName(-1584578740));
			if (PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Member order is id, created time, name, size, items, labels, each preceded by its
		/// StringTable label. The lists print through their own ToString, and a null name adds
		/// nothing.
		/// </summary>
		protected bool PrintMembers(StringBuilder a)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			a.Append(StringTable.GetPropertyName(-1584636427));
			a.Append(GetId().ToString());
			a.Append(StringTable.GetPropertyName(-1584638128));
			a.Append(GetCreatedAt().ToString());
			a.Append(StringTable.GetPropertyName(-1584637353));
			a.Append(GetName());
			a.Append(StringTable.GetPropertyName(-1584638153));
			a.Append(GetSize().ToString());
			a.Append(StringTable.GetPropertyName(-1584638178));
			a.Append(GetItems());
			a.Append(StringTable.GetPropertyName(-1584638237));
			a.Append(GetLabels());
			return true;
		}

		public static bool operator !=(ActivityRecord a, ActivityRecord b)
		{
			return !(a == b);
		}

		/// <summary>
		/// A reference match or two nulls gives true; otherwise a non-null left side defers to
		/// Equals, and a null left side gives false.
		/// </summary>
		public static bool operator ==(ActivityRecord a, ActivityRecord b)
		{
			return (object)a == b || (object)a != null && a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Hashes the contract and all six fields, including both list references, to match
			// what Equals compares. Overflow in the chain wraps when arithmetic is unchecked.
			return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract()) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(id)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(createdAt)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(size)) * -1521134295 + EqualityComparer<IReadOnlyList<CacheItem>>.Default.GetHashCode(items)) * -1521134295 + EqualityComparer<IReadOnlyList<TextQuad>>.Default.GetHashCode(labels);
		}

		public override bool Equals(object a)
		{
			return Equals(a as ActivityRecord);
		}

		public bool Equals(ActivityRecord a)
		{
			// Lists compare with their own Equals. Two records built from separate but equal lists
			// are therefore unequal, while a Clone compares equal because it shares the same
			// lists.
			return (object)this == a || ((object)a != null && EqualityContract() == a.EqualityContract() && EqualityComparer<long>.Default.Equals(id, a.id) && EqualityComparer<DateTime>.Default.Equals(createdAt, a.createdAt) && EqualityComparer<string>.Default.Equals(name, a.name) && EqualityComparer<long>.Default.Equals(size, a.size) && EqualityComparer<IReadOnlyList<CacheItem>>.Default.Equals(items, a.items) && EqualityComparer<IReadOnlyList<TextQuad>>.Default.Equals(labels, a.labels));
		}

		/// <summary>
		/// Returns a shallow copy through the protected copy constructor.
		/// </summary>
		public ActivityRecord Clone()
		{
			return new ActivityRecord(this);
		}

		public void Deconstruct(out long id, out DateTime createdAt, out string name, out long size, out IReadOnlyList<CacheItem> items, out IReadOnlyList<TextQuad> labels)
		{
			id = GetId();
			createdAt = GetCreatedAt();
			name = GetName();
			size = GetSize();
			items = GetItems();
			labels = GetLabels();
		}
	}

	/// <summary>
	/// Static definitions for a five-column table, built once when the class is first touched.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class ActivityTable
	{
		/// <summary>
		/// Each column takes a name lookup, a type lookup, a flag and null. The flag is true only
		/// for NoteColumn, all four string columns share one type lookup, and CountColumn uses
		/// another.
		/// </summary>
		internal static readonly SqliteTableColumnDef<string> KeyColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588732), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> ValueColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<long> CountColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588717), StringTable.GetPropertyName(-1584589950), false, null);
		internal static readonly SqliteTableColumnDef<string> TypeColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588741), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> NoteColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588771), StringTable.GetPropertyName(-1584590073), true, null);
		/// <summary>
		/// The collection initializer adds the columns in the listed order. The second lookup is
		/// the same one EntryTable passes for its table.
		/// </summary>
		internal static readonly SqliteTableDef Table = new SqliteTableDef(StringTable.GetPropertyName(-1584591500), StringTable.GetPropertyName(-1584592523))
		{
			KeyColumn,
			ValueColumn,
			CountColumn,
			TypeColumn,
			NoteColumn
		};
	}

	/// <summary>
	/// Read-only holder of an id, a name, an owner and named range keys.
	/// </summary>
	private sealed class CacheEntry
	{
		private readonly long id;

		private readonly string name;

		private readonly NamePair owner;

		private readonly IReadOnlyDictionary<string, BlockRangeKey> entries;

		public CacheEntry(long id, string name, NamePair owner, IReadOnlyDictionary<string, BlockRangeKey> entries)
		{
			this.id = id;
			this.name = name;
			this.owner = owner;
			// The dictionary is stored as passed, not copied, so later changes to the caller's
			// dictionary show through GetEntries.
			this.entries = entries;
		}

		public long GetId()
		{
			return id;
		}

		public string GetName()
		{
			return name;
		}

		public NamePair GetOwner()
		{
			return owner;
		}

		public IReadOnlyDictionary<string, BlockRangeKey> GetEntries()
		{
			return entries;
		}
	}

	/// <summary>
	/// Static definitions for an eight-column table with three single-column indexes.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class EntryTable
	{
		internal static readonly SqliteTableColumnDef<string> PathColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587520), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> ScopeColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587787), StringTable.GetPropertyName(-1584590073), false, null);
		/// <summary>
		/// Uses the same name lookup as ActivityTable.ValueColumn.
		/// </summary>
		internal static readonly SqliteTableColumnDef<string> NameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<long> StartColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), false, null);
		internal static readonly SqliteTableColumnDef<long> EndColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587540), StringTable.GetPropertyName(-1584589950), false, null);
		/// <summary>
		/// The only column with a nullable value type here, and the only one with the flag set to
		/// true.
		/// </summary>
		internal static readonly SqliteTableColumnDef<long?> ParentIdColumn = new SqliteTableColumnDef<long?>(StringTable.GetPropertyName(-1584587550), StringTable.GetPropertyName(-1584589950), true, null);
		internal static readonly SqliteTableColumnDef<string> HashColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587380), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<long> OrderColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587477), StringTable.GetPropertyName(-1584589950), false, null);
		/// <summary>
		/// These are assigned inside the Configure callback on Table, not at declaration, so they
		/// stay null until that callback has run.
		/// </summary>
		internal static SqliteTableIndexDef PathIndex;
		internal static SqliteTableIndexDef ScopeIndex;
		internal static SqliteTableIndexDef OrderIndex;
		internal static readonly SqliteTableDef Table = new SqliteTableDef(StringTable.GetPropertyName(-1584590850), StringTable.GetPropertyName(-1584592523))
		{
			PathColumn,
			ScopeColumn,
			NameColumn,
			StartColumn,
			EndColumn,
			ParentIdColumn,
			HashColumn,
			OrderColumn
		}.Configure(delegate(SqliteTableDef a)
		{
			// Each index covers one column, passing false to AddIndex and true to AddColumn. The
			// returned definition is kept in the matching static field.
			PathIndex = a.AddIndex(false, i => i.AddColumn(PathColumn, true));
			ScopeIndex = a.AddIndex(false, i => i.AddColumn(ScopeColumn, true));
			OrderIndex = a.AddIndex(false, i => i.AddColumn(OrderColumn, true));
		});
	}

	/// <summary>
	/// Gives LogTableSchema's table and columns local names; every accessor returns one of those
	/// shared definitions.
	/// </summary>
	private static class ConfigurationTableSchema
	{
		/// <summary>
		/// Static initializers run in textual order, so table must stay above idColumn. idColumn
		/// calls GetTable(), which would return null and throw during type initialization if table
		/// were not yet set.
		/// </summary>
		private static readonly SqliteTableDef table = LogTableSchema.Schema;
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;
		/// <summary>
		/// The local names differ from the underlying columns: start reads Revision, end reads
		/// CreatedAt, size reads UpdatedAt, length reads RecordId, hash reads Note and enabled
		/// reads IsHidden. Callers must go by this mapping, not the local name.
		/// </summary>
		private static readonly SqliteTableColumnDef<string> nameColumn = LogTableSchema.Key;
		private static readonly SqliteTableColumnDef<string> pathColumn = LogTableSchema.Value2;
		private static readonly SqliteTableColumnDef<long> startColumn = LogTableSchema.Revision;
		private static readonly SqliteTableColumnDef<long> endColumn = LogTableSchema.CreatedAt;
		private static readonly SqliteTableColumnDef<long> sizeColumn = LogTableSchema.UpdatedAt;
		private static readonly SqliteTableColumnDef<long> lengthColumn = LogTableSchema.RecordId;
		private static readonly SqliteTableColumnDef<long?> parentColumn = LogTableSchema.ParentId;
		private static readonly SqliteTableColumnDef<string> hashColumn = LogTableSchema.Note;
		private static readonly SqliteTableColumnDef<bool> enabledColumn = LogTableSchema.IsHidden;

		public static SqliteTableDef GetTable() {
			return table;
		}

		public static SqliteTableColumnDef<long> GetIdColumn() {
			return idColumn;
		}

		public static SqliteTableColumnDef<string> GetNameColumn() {
			return nameColumn;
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

		public static SqliteTableColumnDef<long> GetSizeColumn() {
			return sizeColumn;
		}

		public static SqliteTableColumnDef<long> GetLengthColumn() {
			return lengthColumn;
		}

		public static SqliteTableColumnDef<long?> GetParentColumn() {
			return parentColumn;
		}

		public static SqliteTableColumnDef<string> GetHashColumn() {
			return hashColumn;
		}

		public static SqliteTableColumnDef<bool> GetEnabledColumn() {
			return enabledColumn;
		}

		/// <summary>
		/// Both factories pass the connection to the shared table definition, so the rows they
		/// write land in LogTableSchema.Schema.
		/// </summary>
		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection a) {
			return GetTable().GetInserter(a);
		}

		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection a) {
			return GetTable().GetUpdater(a);
		}
	}

	/// <summary>
	/// Value type with six fields, public setters and field-by-field equality.
	/// </summary>
	public struct LeaseRecord : IEquatable<BlockDatabase.LeaseRecord>
	{
		private string key;

		private Guid token;

		private string label;

		private DateTime startedAt;

		private DateTime endedAt;

		private string reason;

		public LeaseRecord(string key, Guid token, string label, DateTime startedAt, DateTime endedAt, string reason) {
			this.key = key;
			this.token = token;
			this.label = label;
			this.startedAt = startedAt;
			this.endedAt = endedAt;
			this.reason = reason;
		}

		public string GetKey()
		{
			return key;
		}

		/// <summary>
		/// As a struct, calling a setter on a copy (for example, an element read from a list
		/// indexer or a readonly field) changes only that copy.
		/// </summary>
		public void SetKey(string a)
		{
			key = a;
		}

		public Guid GetToken()
		{
			return token;
		}

		public void SetToken(Guid a)
		{
			token = a;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string a)
		{
			label = a;
		}

		public DateTime GetStartedAt()
		{
			return startedAt;
		}

		public void SetStartedAt(DateTime a)
		{
			startedAt = a;
		}

		public DateTime GetEndedAt()
		{
			return endedAt;
		}

		public void SetEndedAt(DateTime a)
		{
			endedAt = a;
		}

		public string GetReason()
		{
			return reason;
		}

		public void SetReason(string a)
		{
			reason = a;
		}

		/// <summary>
		/// Same layout as ActivityRecord.ToString: two StringTable fragments, the members, a space,
		/// then a closing brace.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.GetPropertyName(-1584641938));
			stringBuilder.Append(StringTable.GetPropertyName(-1584578740));
			if (PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Member order is key, token, label, start, end, reason, each after its StringTable label.
		/// Null strings append nothing, and the method always returns true.
		/// </summary>
		private bool PrintMembers(StringBuilder a)
		{
			a.Append(StringTable.GetPropertyName(-1584641984));
			a.Append(GetKey());
			a.Append(StringTable.GetPropertyName(-1584642007));
			a.Append(GetToken().ToString());
			a.Append(StringTable.GetPropertyName(-1584641995));
			a.Append(GetLabel());
			a.Append(StringTable.GetPropertyName(-1584642048));
			a.Append(GetStartedAt().ToString());
			a.Append(StringTable.GetPropertyName(-1584641043));
			a.Append(GetEndedAt().ToString());
			a.Append(StringTable.GetPropertyName(-1584657995));
			a.Append(GetReason());
			return true;
		}

		public static bool operator !=(BlockDatabase.LeaseRecord a, BlockDatabase.LeaseRecord b)
		{
			return !(a == b);
		}

		public static bool operator ==(BlockDatabase.LeaseRecord a, BlockDatabase.LeaseRecord b)
		{
			// A struct operand cannot be null, so == goes straight to the field comparison.
			return a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Hashes the same six fields Equals compares. Two default instances hash alike because
			// the comparer handles null strings.
			return ((((EqualityComparer<string>.Default.GetHashCode(key) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(token)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(label)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(startedAt)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(endedAt)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(reason);
		}

		public override bool Equals(object a)
		{
			// A boxed value of another type, or null, fails the is check and gives false before
			// any unboxing.
			return a is BlockDatabase.LeaseRecord && Equals((BlockDatabase.LeaseRecord)a);
		}

		public bool Equals(BlockDatabase.LeaseRecord a)
		{
			// No equality-contract check is needed, because a struct cannot be subclassed.
			// DateTime fields match on ticks alone, ignoring Kind.
			return EqualityComparer<string>.Default.Equals(key, a.key) && EqualityComparer<Guid>.Default.Equals(token, a.token) && EqualityComparer<string>.Default.Equals(label, a.label) && EqualityComparer<DateTime>.Default.Equals(startedAt, a.startedAt) && EqualityComparer<DateTime>.Default.Equals(endedAt, a.endedAt) && EqualityComparer<string>.Default.Equals(reason, a.reason);
		}

		/// <summary>
		/// The out parameters a to f receive key, token, label, start, end and reason, matching the
		/// constructor's parameter order.
		/// </summary>
		public void Deconstruct(out string a, out Guid b, out string c, out DateTime d, out DateTime e, out string f)
		{
			a = GetKey();
			b = GetToken();
			c = GetLabel();
			d = GetStartedAt();
			e = GetEndedAt();
			f = GetReason();
		}
	}
}
