#nullable enable
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Utf8Json;

internal sealed partial class BlockDatabase : LocalDatabase
{
	/// <summary>
	/// Value record for an account row. Equality and hashing compare all seven fields, including
	/// the optional note, so two records that differ only in modification time are not equal.
	/// </summary>
	public struct AccountRecord2 : IEquatable<AccountRecord2>
	{
		private string title;

		private Guid token;

		private string owner;

		private DateTime createdAt;

		private DateTime modifiedAt;

		private string source;

		private string? remark;

		public AccountRecord2(string title, Guid token, string owner, DateTime createdAt, DateTime modifiedAt, string source, string? remark)
		{
			this.title = title;
			this.token = token;
			this.owner = owner;
			this.createdAt = createdAt;
			this.modifiedAt = modifiedAt;
			this.source = source;
			this.remark = remark;
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public Guid GetToken()
		{
			return token;
		}

		public void SetToken(Guid value)
		{
			token = value;
		}

		public string GetOwner()
		{
			return owner;
		}

		public void SetOwner(string value)
		{
			owner = value;
		}

		public DateTime GetCreatedAt()
		{
			return createdAt;
		}

		public void SetCreatedAt(DateTime value)
		{
			createdAt = value;
		}

		public DateTime GetModifiedAt()
		{
			return modifiedAt;
		}

		public void SetModifiedAt(DateTime value)
		{
			modifiedAt = value;
		}

		public string GetSource()
		{
			return source;
		}

		public void SetSource(string value)
		{
			source = value;
		}

		public string? Note
		{
			get
			{
				return remark;
			}
			set
			{
				remark = value;
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(StringTable.GetPropertyName(-1584641026));
			sb.Append(StringTable.GetPropertyName(-1584578740));
			// AppendFields always returns true, so a space always comes before the closing brace.
			if (AppendFields(sb))
				sb.Append(' ');
			sb.Append('}');
			return sb.ToString();
		}

		private bool AppendFields(StringBuilder builder)
		{
			builder.Append(StringTable.GetPropertyName(-1584641984));
			builder.Append(GetTitle());
			builder.Append(StringTable.GetPropertyName(-1584642007));
			builder.Append(GetToken().ToString());
			builder.Append(StringTable.GetPropertyName(-1584641995));
			builder.Append(GetOwner());
			builder.Append(StringTable.GetPropertyName(-1584642048));
			builder.Append(GetCreatedAt().ToString());
			builder.Append(StringTable.GetPropertyName(-1584641043));
			builder.Append(GetModifiedAt().ToString());
			builder.Append(StringTable.GetPropertyName(-1584657995));
			builder.Append(GetSource());
			builder.Append(StringTable.GetPropertyName(-1584641067));
			// A null note appends nothing, so it prints the same as an empty note.
			builder.Append(Note);
			return true;
		}

		public override bool Equals(object? obj)
		{
			return obj is AccountRecord2 && Equals((AccountRecord2)obj);
		}

		public bool Equals(AccountRecord2 obj)
		{
			// Strings compare ordinally and case-sensitively, and DateTime compares ticks without
			// regard to Kind.
			return EqualityComparer<string>.Default.Equals(title, obj.title) && EqualityComparer<Guid>.Default.Equals(token, obj.token) && EqualityComparer<string>.Default.Equals(owner, obj.owner) && EqualityComparer<DateTime>.Default.Equals(createdAt, obj.createdAt) && EqualityComparer<DateTime>.Default.Equals(modifiedAt, obj.modifiedAt) && EqualityComparer<string>.Default.Equals(source, obj.source) && EqualityComparer<string?>.Default.Equals(remark, obj.remark);
		}

		public static bool operator !=(AccountRecord2 a, AccountRecord2 b)
		{
			return !(a == b);
		}

		public static bool operator ==(AccountRecord2 a, AccountRecord2 b)
		{
			return a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Field hashes are combined with a fixed multiplier in unchecked arithmetic, so
			// overflow wraps instead of throwing. A null note hashes to zero under the default
			// comparer.
			return (((((((EqualityComparer<string>.Default.GetHashCode(title) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(token)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(owner)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(createdAt)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(modifiedAt)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(source)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(remark!)));
		}

		public void Deconstruct(out string title, out Guid token, out string owner, out DateTime createdAt, out DateTime modifiedAt, out string source, out string? note)
		{
			title = GetTitle();
			token = GetToken();
			owner = GetOwner();
			createdAt = GetCreatedAt();
			modifiedAt = GetModifiedAt();
			source = GetSource();
			note = Note;
		}
	}

	/// <summary>
	/// Value record for a stored block row.
	/// </summary>
	public struct BlockRecord3 : IEquatable<BlockRecord3>
	{
		private Guid id;

		private Guid accountId;

		private Guid profileId;

		private byte[] payload;

		private long size;

		public BlockRecord3(Guid id, Guid accountId, Guid profileId, byte[] payload, long size)
		{
			this.id = id;
			this.accountId = accountId;
			this.profileId = profileId;
			this.payload = payload;
			this.size = size;
		}

		public Guid GetId()
		{
			return id;
		}

		public void SetId(Guid value)
		{
			id = value;
		}

		public Guid GetAccountId()
		{
			return accountId;
		}

		public void SetAccountId(Guid value)
		{
			accountId = value;
		}

		public Guid GetProfileId()
		{
			return profileId;
		}

		public void SetProfileId(Guid value)
		{
			profileId = value;
		}

		public byte[] GetPayload()
		{
			return payload;
		}

		public void SetPayload(byte[] value)
		{
			payload = value;
		}

		public long GetSize()
		{
			return size;
		}

		public void SetSize(long value)
		{
			size = value;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(StringTable.GetPropertyName(-1584640169));
			sb.Append(StringTable.GetPropertyName(-1584578740));
			if (AppendFields(sb))
				sb.Append(' ');
			sb.Append('}');
			return sb.ToString();
		}

		private bool AppendFields(StringBuilder builder)
		{
			builder.Append(StringTable.GetPropertyName(-1584638925));
			builder.Append(GetId().ToString());
			builder.Append(StringTable.GetPropertyName(-1584545492));
			builder.Append(GetAccountId().ToString());
			builder.Append(StringTable.GetPropertyName(-1584640201));
			builder.Append(GetProfileId().ToString());
			builder.Append(StringTable.GetPropertyName(-1584637970));
			// Appends the array's type name, not its bytes.
			builder.Append((object)GetPayload());
			builder.Append(StringTable.GetPropertyName(-1584545400));
			builder.Append(GetSize().ToString());
			return true;
		}

		public override bool Equals(object? obj)
		{
			return obj is BlockRecord3 && Equals((BlockRecord3)obj);
		}

		public bool Equals(BlockRecord3 obj)
		{
			// The payload array is compared by reference, so two records holding equal bytes in
			// different arrays are not equal; the hash below follows the same rule.
			return EqualityComparer<Guid>.Default.Equals(id, obj.id) && EqualityComparer<Guid>.Default.Equals(accountId, obj.accountId) && EqualityComparer<Guid>.Default.Equals(profileId, obj.profileId) && EqualityComparer<byte[]>.Default.Equals(payload, obj.payload) && EqualityComparer<long>.Default.Equals(size, obj.size);
		}

		public static bool operator !=(BlockRecord3 a, BlockRecord3 b)
		{
			return !(a == b);
		}

		public static bool operator ==(BlockRecord3 a, BlockRecord3 b)
		{
			return a.Equals(b);
		}

		public override int GetHashCode()
		{
			return (((((EqualityComparer<Guid>.Default.GetHashCode(id) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(accountId)) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(profileId)) * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(payload)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(size)));
		}

		public void Deconstruct(out Guid id, out Guid accountId, out Guid profileId, out byte[] payload, out long size)
		{
			id = GetId();
			accountId = GetAccountId();
			profileId = GetProfileId();
			payload = GetPayload();
			size = GetSize();
		}
	}

	/// <summary>
	/// Upgrade step that creates both tables only where they are missing, so it can run on new and
	/// existing databases alike.
	/// </summary>
	private sealed class CreateTablesOperation2 : DatabaseOperation
	{
		public CreateTablesOperation2()
		{
		}

		public override string OperationName
		{
			get
			{
				return StringTable.GetPropertyName(-1584641678);
			}
		}

		/// <summary>
		/// Runs synchronously despite the async signature and always reports success; a failure
		/// shows up as an exception from the table calls.
		/// </summary>
		public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string>? logAction)
		{
			// The block table is created before the config table; both calls leave existing tables
			// untouched.
			BlockTableOperations.GetTable().CreateTableIfNotExists(connection);
			ConfigTableSchema.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	/// <summary>
	/// Accessors over the shared block table definition. The id column comes from the table itself
	/// and the rest are taken from the shared definitions, so changing a column there changes it
	/// here.
	/// </summary>
	private static class AccountTableDefs
	{
		private static readonly SqliteTableDef table = BlockTableDefs.Table;

		/// <summary>
		/// Static fields are initialized in textual order, so the table field above must stay ahead
		/// of this line or GetTable would still return null here.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;

		private static readonly SqliteTableColumnDef<string> keyColumn = BlockTableDefs.KeyColumn;

		private static readonly SqliteTableColumnDef<string> valueColumn = BlockTableDefs.ValueColumn;

		private static readonly SqliteTableColumnDef<long> createdColumn = BlockTableDefs.CreatedColumn;

		private static readonly SqliteTableColumnDef<long> updatedColumn = BlockTableDefs.UpdatedColumn;

		private static readonly SqliteTableColumnDef<long> expiresColumn = BlockTableDefs.ExpiresColumn;

		private static readonly SqliteTableColumnDef<long> sizeColumn = BlockTableDefs.SizeColumn;

		private static readonly SqliteTableColumnDef<string> hashColumn = BlockTableDefs.HashColumn;

		private static readonly SqliteTableColumnDef<string> pathColumn = BlockTableDefs.PathColumn;

		private static readonly SqliteTableColumnDef<long> countColumn = BlockTableDefs.CountColumn;

		private static readonly SqliteTableColumnDef<bool> flagColumn = BlockTableDefs.FlagColumn;

		private static readonly SqliteTableIndexDef primaryIndex = BlockTableDefs.PrimaryIndex;

		private static readonly SqliteTableIndexDef secondaryIndex = BlockTableDefs.SecondaryIndex;

		public static SqliteTableDef GetTable()
		{
			return table;
		}

		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}

		public static SqliteTableColumnDef<string> GetKeyColumn()
		{
			return keyColumn;
		}

		public static SqliteTableColumnDef<string> GetValueColumn()
		{
			return valueColumn;
		}

		public static SqliteTableColumnDef<long> GetCreatedColumn()
		{
			return createdColumn;
		}

		public static SqliteTableColumnDef<long> GetUpdatedColumn()
		{
			return updatedColumn;
		}

		public static SqliteTableColumnDef<long> GetExpiresColumn()
		{
			return expiresColumn;
		}

		public static SqliteTableColumnDef<long> GetSizeColumn()
		{
			return sizeColumn;
		}

		public static SqliteTableColumnDef<string> GetHashColumn()
		{
			return hashColumn;
		}

		public static SqliteTableColumnDef<string> GetPathColumn()
		{
			return pathColumn;
		}

		public static SqliteTableColumnDef<long> GetCountColumn()
		{
			return countColumn;
		}

		public static SqliteTableColumnDef<bool> GetFlagColumn()
		{
			return flagColumn;
		}

		public static SqliteTableIndexDef GetPrimaryIndex()
		{
			return primaryIndex;
		}

		public static SqliteTableIndexDef GetSecondaryIndex()
		{
			return secondaryIndex;
		}

		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}

		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}
	}

	/// <summary>
	/// Base for expression nodes that turn a context into a string value; the context is passed by
	/// reference so a node may change it.
	/// </summary>
	private abstract class ExpressionNode
	{
		public abstract string ResolveValue(ref ExpressionContext value);
	}

	/// <summary>
	/// Maps stored observation field ids to the detector's config items for one observation table,
	/// so serialized observation rows can be turned back into typed fields.
	/// </summary>
	private sealed class ObservationSnapshot
	{
		private readonly Dictionary<string, ConfigItem> observationsByName;

		private readonly long tableId;

		private readonly Detector source;

		private readonly ImmutableHashSet<ConfigItem> entries;

		private ObservationSnapshot(Dictionary<string, ConfigItem> observationsByName, long tableId, Detector source)
		{
			this.observationsByName = observationsByName;
			this.tableId = tableId;
			this.source = source;
			// The set of entries is built once from the dictionary values, so later changes to the
			// dictionary do not reach it.
			entries = ImmutableHashSet.CreateRange<ConfigItem>(observationsByName.Values);
		}

		public long GetTableId()
		{
			return tableId;
		}

		public static ObservationSnapshot? Create(Detector detector, BlockDatabase database)
		{
			IReadOnlyList<ConfigItem> items = detector.GetItems();
			long? foundTableId = database.FindObservationTypeId(detector.GetNames());
			ObservationSnapshot? result;
			// With no observation table recorded for this detector name, no snapshot exists and
			// callers get null instead of an empty one.
			if (foundTableId == null)
			{
				result = null;
			}
			else
			{
				// Observation fields are keyed by identifier, so two stored fields sharing an
				// identifier make ToDictionary throw and the whole snapshot fails.
				Dictionary<string, ObservationFieldValues> fields = database.LoadObservationFields(foundTableId.Value).ToDictionary((ObservationFieldValues item) => item.identifier);
				var dictionary = new Dictionary<string, ConfigItem>();
				// Config items with no stored field of the same identifier are dropped here, so
				// their values are ignored later in Resolve.
				foreach (ConfigItem item in items)
				{
					ObservationFieldValues observationFieldValues;
					if (fields.TryGetValue(item.GetIdentifier(), out observationFieldValues))
					{
						// Entries are re-keyed by the stored field id in invariant-culture text,
						// because the serialized observations name their fields by that id rather
						// than by the item identifier. A field id of 42 is looked up under the key
						// "42" on every machine.
						dictionary[observationFieldValues.id.ToString(CultureInfo.InvariantCulture)] = item;
					}
				}

				result = new ObservationSnapshot(dictionary, foundTableId.Value, detector);
			}
			return result;
		}

		/// <summary>
		/// Parses one serialized observation as a flat JSON object of field id to text value. A
		/// JSON null yields null; keys with null values or ids unknown to this snapshot are
		/// skipped.
		/// </summary>
		public ExtraFieldCollection? Resolve(string obs)
		{
			Dictionary<string, string?>? dictionary = JsonSerializer.Deserialize<Dictionary<string, string?>>(obs);
			ExtraFieldCollection? result;
			if (dictionary == null)
			{
				result = null;
			}
			else
			{
				// The result always covers every entry of the snapshot, even when the JSON object
				// is empty.
				ObservationSet set = new ObservationSet(entries);
				foreach (KeyValuePair<string, string?> pair in dictionary)
				{
					(string key, string? text) = pair;
					ConfigItem item;
					if (text != null && observationsByName.TryGetValue(key, out item))
					{
						// A converter that cannot parse the text returns null, and that field is
						// left out without failing the rest of the observation.
						ExtraField field = item.GetConverter().ParseValue(text);
						if (field != null)
						{
							set.Add(field);
						}
					}
				}

				result = set;
			}
			return result;
		}
	}

	/// <summary>
	/// Value record for an observation key covering one time window from start to end; all four
	/// fields take part in equality and hashing.
	/// </summary>
	public struct ObservationKey2 : IEquatable<ObservationKey2>
	{
		private string namespaceName;

		private string key;

		private DateTime start;

		private DateTime end;

		public ObservationKey2(string namespaceName, string key, DateTime start, DateTime end)
		{
			this.namespaceName = namespaceName;
			this.key = key;
			this.start = start;
			this.end = end;
		}

		public string GetNamespaceName()
		{
			return namespaceName;
		}

		public void SetNamespaceName(string value)
		{
			namespaceName = value;
		}

		public string GetKey()
		{
			return key;
		}

		public void SetKey(string value)
		{
			key = value;
		}

		public DateTime GetStart()
		{
			return start;
		}

		public void SetStart(DateTime value)
		{
			start = value;
		}

		public DateTime GetEnd()
		{
			return end;
		}

		public void SetEnd(DateTime value)
		{
			end = value;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(StringTable.GetPropertyName(-1584640257));
			sb.Append(StringTable.GetPropertyName(-1584578740));
			if (AppendFields(sb))
				sb.Append(' ');
			sb.Append('}');
			return sb.ToString();
		}

		private bool AppendFields(StringBuilder builder)
		{
			builder.Append(StringTable.GetPropertyName(-1584636427));
			builder.Append(GetNamespaceName());
			builder.Append(StringTable.GetPropertyName(-1584641995));
			builder.Append(GetKey());
			builder.Append(StringTable.GetPropertyName(-1584642048));
			builder.Append(GetStart().ToString());
			builder.Append(StringTable.GetPropertyName(-1584641043));
			builder.Append(GetEnd().ToString());
			return true;
		}

		public override bool Equals(object? obj)
		{
			return obj is ObservationKey2 && Equals((ObservationKey2)obj);
		}

		public bool Equals(ObservationKey2 obj)
		{
			return EqualityComparer<string>.Default.Equals(namespaceName, obj.namespaceName) && EqualityComparer<string>.Default.Equals(key, obj.key) && EqualityComparer<DateTime>.Default.Equals(start, obj.start) && EqualityComparer<DateTime>.Default.Equals(end, obj.end);
		}

		public static bool operator !=(ObservationKey2 a, ObservationKey2 b)
		{
			return !(a == b);
		}

		public static bool operator ==(ObservationKey2 a, ObservationKey2 b)
		{
			return a.Equals(b);
		}

		public override int GetHashCode()
		{
			return (((EqualityComparer<string>.Default.GetHashCode(namespaceName) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(key)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(start)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(end));
		}

		public void Deconstruct(out string namespaceName, out string key, out DateTime start, out DateTime end)
		{
			namespaceName = GetNamespaceName();
			key = GetKey();
			start = GetStart();
			end = GetEnd();
		}
	}

	/// <summary>
	/// Column and index accessors for the observation table. The accessor names differ from the
	/// underlying entry table names, for example the key column is the path column and the match
	/// column is the nullable parent id.
	/// </summary>
	private static class ObservationTableDefs
	{
		private static readonly SqliteTableDef table = EntryTable.Table;

		/// <summary>
		/// Depends on the table field above being initialized first, for the same reason as in the
		/// account definitions.
		/// </summary>
		private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;

		private static readonly SqliteTableColumnDef<string> keyColumn = EntryTable.PathColumn;

		private static readonly SqliteTableColumnDef<string> sourceColumn = EntryTable.ScopeColumn;

		private static readonly SqliteTableColumnDef<string> namespaceColumn = EntryTable.NameColumn;

		private static readonly SqliteTableColumnDef<long> startColumn = EntryTable.StartColumn;

		private static readonly SqliteTableColumnDef<long> endColumn = EntryTable.EndColumn;

		/// <summary>
		/// Nullable, so an observation row may have no match.
		/// </summary>
		private static readonly SqliteTableColumnDef<long?> matchColumn = EntryTable.ParentIdColumn;

		private static readonly SqliteTableColumnDef<string> valueColumn = EntryTable.HashColumn;

		private static readonly SqliteTableColumnDef<long> countColumn = EntryTable.OrderColumn;

		private static readonly SqliteTableIndexDef primaryIndex = EntryTable.PathIndex;

		private static readonly SqliteTableIndexDef nameIndex = EntryTable.ScopeIndex;

		private static readonly SqliteTableIndexDef rangeIndex = EntryTable.OrderIndex;

		public static SqliteTableDef GetTable()
		{
			return table;
		}

		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return idColumn;
		}

		public static SqliteTableColumnDef<string> GetKeyColumn()
		{
			return keyColumn;
		}

		public static SqliteTableColumnDef<string> GetSourceColumn()
		{
			return sourceColumn;
		}

		public static SqliteTableColumnDef<string> GetNamespaceColumn()
		{
			return namespaceColumn;
		}

		public static SqliteTableColumnDef<long> GetStartColumn()
		{
			return startColumn;
		}

		public static SqliteTableColumnDef<long> GetEndColumn()
		{
			return endColumn;
		}

		public static SqliteTableColumnDef<long?> GetMatchColumn()
		{
			return matchColumn;
		}

		public static SqliteTableColumnDef<string> GetValueColumn()
		{
			return valueColumn;
		}

		public static SqliteTableColumnDef<long> GetCountColumn()
		{
			return countColumn;
		}

		public static SqliteTableIndexDef GetPrimaryIndex()
		{
			return primaryIndex;
		}

		public static SqliteTableIndexDef GetNameIndex()
		{
			return nameIndex;
		}

		public static SqliteTableIndexDef GetRangeIndex()
		{
			return rangeIndex;
		}

		public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}

		public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}
	}

	/// <summary>
	/// Upgrade step that adds the account id column to the account table when a database predates
	/// it.
	/// </summary>
	private sealed class AddColumnOperation2 : DatabaseOperation
	{
		public AddColumnOperation2()
		{
		}

		public override string OperationName
		{
			get
			{
				return StringTable.GetPropertyName(-1584639285);
			}
		}

		public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string>? logAction)
		{
			// Columns are matched by name against the first tuple item, so this step can run again
			// on an upgraded database without adding the column twice.
			if (!AccountTableOperations.GetTable().GetColumns(connection).Any(column => column.Item1 == AccountTableOperations.GetAccountIdColumn().ColumnName))
			{
				// The new column is added with a null default, so rows written before the upgrade
				// read it as null.
				AccountTableOperations.GetTable().AlterTableAddTableColumn(connection, AccountTableOperations.GetAccountIdColumn(), (long?)null);
			}
			return true;
		}
	}

	private sealed partial class ReloadOperation : DatabaseOperation
	{
		public ReloadOperation()
		{
		}

		public override string OperationName
		{
			get
			{
				return StringTable.GetPropertyName(-1584639363);
			}
		}
	}
}
