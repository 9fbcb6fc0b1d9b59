/*
 * Stores and reads block-list data in a local SQLite database through `_sqliteConnection`: pardons
 * for an address, continuous blocks, global block-list entries, activity-marker IPs and bulk
 * clearing. Public methods take `syncLock`, and most query under a scope from `OpenScope`. Times
 * are converted with `ToDatabaseTime` before they are compared with stored columns. The global
 * block list lives in the `AccountTableDefs` table: `ReplaceGlobalBlockList` inserts rows with the
 * flag column false, `ExpireGlobalBlockListEntries` recomputes that flag from each row's
 * timestamp, and `GetActiveGlobalBlockListEntries` reads the rows flagged true. Static helpers
 * build filter expression trees by wrapping nodes, and nested static classes hold table and column
 * definitions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Dapper;
using Obvilin.Core.Common.LocalDatabase;
using Microsoft.Data.Sqlite;

internal sealed partial class BlockDatabase: LocalDatabase
{
	/// <summary>
	/// Looks up the order column of link-table rows whose target equals the formatted address. If a
	/// first row with a timestamp exists, it stamps the current time into the match column of the
	/// address's open observation rows. Returns true only when at least one row was updated, and
	/// false when no link row or timestamp is found.
	/// </summary>
	public bool TryApplyPardon(IPAddress a)
	{
		// The scope is passed to the select below, so the lookup runs inside it; the scope name
		// includes the address.
		using ( var b = OpenScope(string.Format(StringTable.GetPropertyName(-1584617917), a), false, false) )
		lock ( syncLock )
		{
			b.Checkpoint();

			var  f      = IpAddressConverter2.FormatAddress(a);
			// One instant is used both as the window test and as the value written, so every
			// updated row gets the same stamp.
			long  g = ToDatabaseTime(DateTime.UtcNow);
			var  h   =  LinkTableSchema.GetTable().Select(LinkTableSchema.GetOrderColumn())
			                     .Where(LinkTableSchema.GetTargetColumn().Eq(f));
			long? i = h.Execute(_sqliteConnection, false, null, false, b)
			           .Parse<PardonLatestValues>().FirstOrDefault()?.timestamp;

			if ( i.HasValue )
			{
				var j  =  ObservationTableDefs.CreateUpdater(_sqliteConnection);
				// Matches rows for this address whose match column is still null and whose window
				// strictly contains now. For example, with start 100, end 200 and now 150 the row
				// is updated; with now 200 it is not, because the end test is strictly
				// greater-than.
				j.SetCondition(ObservationTableDefs.GetNamespaceColumn().Eq(f)&ObservationTableDefs.GetMatchColumn().Eq(null)&ObservationTableDefs.GetStartColumn().Lt(g)&ObservationTableDefs.GetEndColumn().Gt(g));
				j.SetUpdateValues(ObservationTableDefs.GetMatchColumn().Value(g));
				// The returned count is the number of rows changed, and it decides the result.
				int k = j.Update(false);
				return k>0;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Returns every continuous-block row whose id is greater than `a`, or whose parent-id column
	/// is greater than `b` converted to database time. Because the two tests are ORed, a row
	/// passing either one is included. Each row is expanded by `ToContinuousBlockTuple`.
	/// </summary>
	public (
		ContinuousBlockValues values, DateTime latestCompleteWindowGeneratedTimestamp,
		DateTime blockEndTimestamp, DateTime? endedTimestamp,
		IReadOnlyList<long> blockIDs
	)[] GetContinuousBlocksSince(
		long a, DateTime b)
	{
		using ( var c = OpenScope(StringTable.GetPropertyName(-1584621209), true, false) )
		lock ( syncLock )
		{
			var               e =  ToDatabaseTime(b);
			var               f =  ContinuousBlockTable.GetTable().SelectAllFields().Where(ContinuousBlockTable.GetIdColumn().Gt(a)|ContinuousBlockTable.GetParentIdColumn().Gt(e));
			return            f.Execute(_sqliteConnection, false, null, false, c).Parse<ContinuousBlockValues>().Select(ToContinuousBlockTuple).ToArray();
		}
	}

	/// <summary>
	/// Drops rows whose timestamp column is more than 30 days before the clock's now, then inserts
	/// every entry of `a` with the flag cleared. Only the dictionary's values are used; keys are
	/// ignored. Rows newer than the cutoff that are absent from `a` are not removed here. Unlike
	/// the readers, this runs under the lock without opening a scope.
	/// </summary>
	public void ReplaceGlobalBlockList(
		IReadOnlyDictionary<Guid, GlobalBlockListEntryValues> a,
		Clock b)
	{
		lock ( syncLock )
		{
			// The cutoff is now minus 30 days; for example, now = 31 January gives a cutoff of 1
			// January, and rows stamped before it are deleted.
			long  c = ToDatabaseTime(b.GetUtcNow()-TimeSpan.FromDays(30));
			{
				var  d  =  AccountTableDefs.GetTable();
				var  e  =  AccountTableDefs.GetCountColumn();
				// The count column is the one that receives each entry's `timestamp` at insert, so
				// the age test compares entry timestamps, which must be in `ToDatabaseTime` units.
				d.DeleteWhere(_sqliteConnection, e.Lt(c));
			}

			{
				using ( var e = AccountTableDefs.CreateInserter(_sqliteConnection) )
				foreach ( var f in a.Values )
				{
					e.Set(
						AccountTableDefs.GetKeyColumn().Value(f.entryID),
						AccountTableDefs.GetValueColumn().Value(f.ip),
						AccountTableDefs.GetCreatedColumn().Value(f.numberOfCustomers),
						AccountTableDefs.GetUpdatedColumn().Value(f.numberOfServers),
						AccountTableDefs.GetExpiresColumn().Value(f.numberOfBlocks),
						AccountTableDefs.GetSizeColumn().Value(f.score),
						AccountTableDefs.GetHashColumn().Value(f.dnsHostname),
						AccountTableDefs.GetPathColumn().Value(f.countryCode),
						AccountTableDefs.GetCountColumn().Value(f.timestamp),
						AccountTableDefs.GetFlagColumn().Value(false));
					e.Insert(AccountTableDefs.GetSecondaryIndex(), false, false);
				}
			}
			return;
		}
	}

	/// <summary>
	/// Recomputes the flag on every row from its timestamp, then returns the rows now flagged
	/// active. The cutoff is now minus `a` days. For example, with `a` = 7 and now = the 10th, the
	/// cutoff is the 3rd: rows before it are cleared and rows at or after it are set. A negative
	/// `a` moves the cutoff into the future.
	/// </summary>
	public IReadOnlyList<GlobalBlockListEntryValues> ExpireGlobalBlockListEntries(
		int a, Clock b)
	{
		using ( var c = OpenScope(StringTable.GetPropertyName(-1584621268), true, false) )
		lock ( syncLock )
		{
			var  d  =   b.GetUtcNow();
			long e  =   ToDatabaseTime(d.AddDays(-a));

			using ( var f = AccountTableDefs.CreateUpdater(_sqliteConnection) )
			{
				f.SetCondition(AccountTableDefs.GetCountColumn().Lt(e));
				f.SetUpdateValues(AccountTableDefs.GetFlagColumn().Value(false));
				// Rows strictly older than the cutoff are cleared first; the second update covers
				// the rest, so together the two updates leave no row with a stale flag.
				f.Update(false);
				using ( var g = AccountTableDefs.CreateUpdater(_sqliteConnection) )
				{
					// GtEq makes a row stamped exactly at the cutoff active.
					g.SetCondition(AccountTableDefs.GetCountColumn().GtEq(e));
					g.SetUpdateValues(AccountTableDefs.GetFlagColumn().Value(true));
					g.Update(false);

					var  h  =  AccountTableDefs.GetTable();
					var  i  =  AccountTableDefs.GetFlagColumn();
					var  j  =  h.SelectAllFields().Where(i.Eq(true));
					return j.Execute(_sqliteConnection, false, null, false, c).Parse<GlobalBlockListEntryValues>().ToArray();
				}
			}
		}
	}

	/// <summary>
	/// Reads the flag as last written by `ReplaceGlobalBlockList` (false) or by
	/// `ExpireGlobalBlockListEntries`; it does no time check of its own.
	/// </summary>
	public IReadOnlyList<GlobalBlockListEntryValues> GetActiveGlobalBlockListEntries()
	{
		using ( var a = OpenScope(StringTable.GetPropertyName(-1584621305), true, false) )
		lock ( syncLock )
		{
			var  q  =   AccountTableDefs.GetFlagColumn();
			var  r  =   AccountTableDefs.GetTable().SelectAllFields().Where(q.Eq(true));
			return      r.Execute(_sqliteConnection, false, null, false, a).Parse<GlobalBlockListEntryValues>().ToArray();
		}
	}

	/// <summary>
	/// Returns every global block-list row regardless of its flag.
	/// </summary>
	public IReadOnlyList<GlobalBlockListEntryValues> GetAllGlobalBlockListEntries()
	{
		using ( var a = OpenScope(StringTable.GetPropertyName(-1584621322), true, false) )
		lock ( syncLock )
		{
			return AccountTableDefs.GetTable().SelectAllFields().Execute(_sqliteConnection, false, null, false, a).Parse<GlobalBlockListEntryValues>().ToArray();
		}
	}

	/// <summary>
	/// A one-way switch that nothing in this class resets; `ClearAllTables` needs it to have been
	/// called first.
	/// </summary>
	public void EnableClearing()
	{
		lock ( syncLock )
		{
			isClearingEnabled = true;
		}
	}

	/// <summary>
	/// Empties only the config table and the expired-IP table; the global block-list rows are not
	/// touched. The guard check runs inside the lock, so it sees the flag as set by
	/// `EnableClearing`.
	/// </summary>
	public void ClearAllTables()
	{
		lock ( syncLock )
		{
			EnsureClearingEnabled();
			{
				var q = ConfigTableSchema.GetTable();
				q.DeleteAbsolutelyAllRows(_sqliteConnection);
			}
			{
				var q = ExpiredIpTable.GetTable();
				q.DeleteAbsolutelyAllRows(_sqliteConnection);
			}
		}
	}
	/// <summary>
	/// Throws `InvalidOperationException` when clearing has not been enabled; it is called only
	/// under `syncLock`.
	/// </summary>
	private void EnsureClearingEnabled()
	{
		if ( !isClearingEnabled )
		{
			throw new InvalidOperationException(StringTable.GetPropertyName(-1584621357));
		}
	}

	/// <summary>
	/// Deletes rows from the same `AccountTableDefs` table used for the global block list, namely
	/// those whose timestamp column is strictly earlier than `a`.
	/// </summary>
	public void DeleteObservationsBefore(DateTime a)
	{
		lock ( syncLock )
		{
			long b  =  ToDatabaseTime(a);
			AccountTableDefs.GetTable().DeleteWhere(_sqliteConnection, AccountTableDefs.GetCountColumn().Lt(b));
		}
	}

	/// <summary>
	/// Runs `b` under the lock inside a scope named by a fixed prefix plus `a`. A null `a` gives
	/// the prefix alone and passes true as the scope's second argument. Exceptions from `b`
	/// propagate, and the scope is still disposed by the using block.
	/// </summary>
	public void RunInTransaction(string a, Action b)
	{
		using ( var c = OpenScope(StringTable.GetPropertyName(-1584621420)+a, a==null, false) )
		lock ( syncLock )
		{
			c.Checkpoint();
			b();
		}
	}
	
	/// <summary>
	/// Collects the IP of each row whose updated column is earlier than the clock's now. Duplicate
	/// IPs collapse in the set.
	/// </summary>
	public ImmutableHashSet<string> GetActivityMarkerIps(
		Clock a)
	{
		using ( var b = OpenScope(StringTable.GetPropertyName(-1584621448), false, false) )
		lock ( syncLock )
		{
			b.Checkpoint();
			long  c  =   ToDatabaseTime(a.GetUtcNow());
			var   q  =   TableDefinitions.GetTable();
			var   h  =   q.SelectAllFields().Where(TableDefinitions.GetUpdatedColumn().Lt(c));
			var   i  =   h.Execute(_sqliteConnection, false, null, false, b).Parse<JustIP>().ToArray();
			// When no row matches, the shared empty set is returned without building one.
			if ( i.Length>0 )
			{
				var  d  =   ImmutableHashSet<string>.Empty.ToBuilder();
				foreach ( var f in i )
				{
					d.Add(f.ip);
				}
				return d.ToImmutable();
			}
			else
			{
				return ImmutableHashSet<string>.Empty;
			}
		}
	}

	internal static (bool success, ILocalDatabaseOperation<LocalDatabase>[] operations) MakeOperationTuple(bool a, ILocalDatabaseOperation<LocalDatabase>[] b)
	{
		return (a, b);
	}
	/// <summary>
	/// Like `MakeOperationTuple`, but the success flag is always true.
	/// </summary>
	internal static (bool success, ILocalDatabaseOperation<LocalDatabase>[] operations) MakeSucceededTuple(ILocalDatabaseOperation<LocalDatabase>[] a)
	{
		return (true, a);
	}

	/// <summary>
	/// Returns the owner of the cached entry for key `a`, or null when the key is absent.
	/// </summary>
	private NamePair GetCachedEntry(long a)
	{
		if ( cacheEntries.TryGetValue(a, out CacheEntry b) )
		{
			return b.GetOwner();
		}
		else
		{
			return null;
		}
	}

	private static FilterRoot CreateRootNode(ExpressionNode a)
	{
		return new FilterRoot(a);
	}
	/// <summary>
	/// Wraps `a` in a combined expression whose value is the filter text; a null text becomes an
	/// empty string.
	/// </summary>
	private static ExpressionNode AddNameFilter(ExpressionNode a, ref FilterOptions b)
	{
		a  =   new CombinedSqlExpression(StringTable.GetPropertyName(-1584637862), a, new ValueExpressionNode(b.Text??string.Empty));
		return a;
	}
	/// <summary>
	/// Each enabled flag adds one wrapper in the order first, second, third, so with all three set
	/// the third flag's wrapper is outermost.
	/// </summary>
	private static ExpressionNode AddFlagFilters(ExpressionNode a, ref FilterOptions b)
	{
		if ( b.FilterFirstFlag )
		{
			a  =   new DecoratedFilter(StringTable.GetPropertyName(-1584637682), a);
		}
		if ( b.FilterSecondFlag )
		{
			a  =   new DecoratedFilter(StringTable.GetPropertyName(-1584637725), a);
		}
		if ( b.FilterThirdFlag )
		{
			a  =   new DecoratedFilter(StringTable.GetPropertyName(-1584643692), a);
		}
		return a;
	}
	/// <summary>
	/// Both patterns reuse the same `Text` value; when both are enabled, the second pattern wraps
	/// the first.
	/// </summary>
	private static ExpressionNode AddPatternFilters(ExpressionNode a, ref FilterOptions b)
	{
		if ( b.UseFirstPattern )
		{
			a  =   new CombinedSqlExpression(StringTable.GetPropertyName(-1584637740), a, new ValueExpressionNode(b.Text??string.Empty));
		}
		if ( b.UseSecondPattern )
		{
			a  =   new CombinedSqlExpression(StringTable.GetPropertyName(-1584637804), a, new ValueExpressionNode(b.Text??string.Empty));
		}
		return a;
	}
	private static ExpressionNode AddSubjectFilter(ExpressionNode a, ref FilterOptions b)
	{
		a  =   new CombinedSqlExpression(StringTable.GetPropertyName(-1584637944), a, new ValueExpressionNode(b.Text??string.Empty));
		return a;
	}

	/// <summary>
	/// Produces the same wrapper as `AddFlagFilters` with only `FilterSecondFlag` set, since it
	/// uses the same constructor and string.
	/// </summary>
	private static ExpressionNode AddWildcardFilter(ExpressionNode a)
	{
		a  =   new DecoratedFilter(StringTable.GetPropertyName(-1584637725), a);
		return a;
	}

	private static ExpressionNode AddLabelFilter(ExpressionNode a, ref FilterOptions b)
	{
		a  =   new CombinedSqlExpression(StringTable.GetPropertyName(-1584636987), a, new ValueExpressionNode(b.Text??string.Empty));
		return a;
	}

	private IEnumerable<long> GetRecommendedBlockIds(CulledBlockValues a)
	{
		return ParseIdList(a.recommendedBlockIDs);
	}

	/// <summary>
	/// Writes the item count and a separator, then each item dumped and followed by a separator,
	/// then the summed `MeasureBytes` and a closing string. Returns the text and that sum. For
	/// example, two items measuring 10 and 20 give size 30; an empty list gives count 0 and size 0.
	/// </summary>
	internal static (string sql, int size) SerializeValues<T>(IReadOnlyList<T>a) where T:IValuesType
	{
		var sb = new System.Text.StringBuilder();
		sb.Append(a.Count);
		sb.Append(StringTable.GetPropertyName(-1584578143));
		int sum = 0;
		var writer = new ObjectDumper.DumpContext(sb);
		foreach ( var item in a )
		{
			int n = item.MeasureBytes();
			sum += n;
			ObjectDumper.DumpValue(item, sb, writer, null);
			sb.Append(StringTable.GetPropertyName(-1584589555));
		}
		sb.Append(sum);
		sb.Append(StringTable.GetPropertyName(-1584621484));
		return (sb.ToString(), sum);
	}

	/// <summary>
	/// Accepts only 0 through 254 (255 fails the `&lt; 0xFF` test), then keeps the value only if it
	/// is a defined `GeoIPMode` member; otherwise returns null. For example, -1 or 300 return null.
	/// </summary>
	internal static GeoIPMode? ToOptionalStatusKind(long a)
	{
		if ( a >= 0 && a < 0xFF )
		{
			byte b = (byte)a;
			GeoIPMode c = (GeoIPMode)b;
			return Enum.IsDefined(typeof(GeoIPMode), c)?c:(GeoIPMode?)null;
		}
		return null;
	}
	/// <summary>
	/// Same range and definedness checks as `ToOptionalStatusKind`, applied to `IpOverrideMode`.
	/// </summary>
	internal static IpOverrideMode? ToOptionalReasonKind(long a)
	{
		if ( a >= 0 && a < 0xFF )
		{
			byte b = (byte)a;
			IpOverrideMode c = (IpOverrideMode)b;
			return Enum.IsDefined(typeof(IpOverrideMode), c)?c:(IpOverrideMode?)null;
		}
		return null;
	}

	/// <summary>
	/// Returns `a` itself when the metadata key already maps to `b`. Otherwise it copies the
	/// metadata, sets the key, and builds a new `CacheItem` with every other field unchanged, so
	/// the original dictionary is never modified.
	/// </summary>
	internal static CacheItem WithMetadataValue(CacheItem a, string b)
	{
		if ( a.Metadata.TryGetValue(StringTable.GetPropertyName(-1584621525), out var c) && c==b )
		{
			return a;
		}
		else
		{
			var d = new Dictionary<string, string>(a.Metadata);
			d[StringTable.GetPropertyName(-1584621525)] = b;
			return new CacheItem(a.Key, d, a.Value, a.Created, a.Updated, a.Expires);
		}
	}

	/// <summary>
	/// Converts the stored times back to `DateTime`, keeps a null `endedTimestamp` as null, and
	/// parses the recommended id list; `GetContinuousBlocksSince` applies it to each row.
	/// </summary>
	private (ContinuousBlockValues values, DateTime latestCompleteWindowGeneratedTimestamp,
		DateTime blockEndTimestamp, DateTime? endedTimestamp, IReadOnlyList<long> blockIDs) ToContinuousBlockTuple(
		ContinuousBlockValues a)
	{
		var   c  =   a;
		var   d  =   FromDatabaseTime(a.firstGeneratedTimestamp);
		var   e  =   FromDatabaseTime(a.blockEndTimestamp);
		var   f  =   a.endedTimestamp.HasValue ? FromDatabaseTime(a.endedTimestamp.Value) : (DateTime?)null;
		var   g  =   ParseIdList(a.recommendedBlockIDs);
		return (values:c, d, e, f, g);
	}

	/// <summary>
	/// Renders as the operand's value, then one of two opening strings chosen by `isDisjunction`,
	/// then the children's values joined by a separator, then a closing string.
	/// </summary>
	private sealed class ListFilterNode: RecordDescriber
	{
		private readonly bool isDisjunction;
		private readonly IReadOnlyList<ExpressionNode>children;
		private readonly ExpressionNode operand;

		public ListFilterNode(bool isDisjunction, IReadOnlyList<ExpressionNode>children, ExpressionNode operand)
		{
			this.isDisjunction = isDisjunction;
			this.children = children;
			this.operand = operand;
		}

		public bool GetIsDisjunction()
		{
			return isDisjunction;
		}
	
		public IReadOnlyList<ExpressionNode>GetChildren()
		{
			return children;
		}
	
		public ExpressionNode GetOperand()
		{
			return operand;
		}

		public override string ResolveName(ref ExpressionContext a)
		{
			// Children are resolved in list order before the operand, all sharing the same context
			// by reference, so any state they leave in the context is seen in that order.
			var  texts  =   new string[GetChildren().Count];
			int  aa  =   0;
			foreach ( var child in GetChildren() )
			{
				texts[aa]   =   child.ResolveValue(ref a);
				aa++;
			}
			{
				var  f   =   GetOperand().ResolveValue(ref a);
				var  g   =   string.Join(StringTable.GetPropertyName(-1584589555), texts);
					if (!GetIsDisjunction())
					{
						return $"{f}{StringTable.GetPropertyName(-1584577873)}{g}{StringTable.GetPropertyName(-1584575277)}";
					}
					else
					{
						return $"{f}{StringTable.GetPropertyName(-1584641331)}{g}{StringTable.GetPropertyName(-1584575277)}";
					}
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class BlockListTableSchema
	{
		/// <summary>
		/// Column definitions are added to the table in the static constructor in the order
		/// declared here.
		/// </summary>
		internal static readonly SqliteTableColumnDef<string> BlockIpColumn =
			new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587520), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> ActivityIpColumn =
			new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587787), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> HostnameColumn =
			new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<long> CreatedColumn =
			new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), false, null);
		internal static readonly SqliteTableColumnDef<long>UpdatedColumn =
			new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587540), StringTable.GetPropertyName(-1584589950), false, null);
		internal static readonly SqliteTableColumnDef<long?> EndedColumn =
			new SqliteTableColumnDef<long?>(StringTable.GetPropertyName(-1584587550), StringTable.GetPropertyName(-1584589950), true, null);
		internal static readonly SqliteTableColumnDef<string> CountryColumn =
			new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587380), StringTable.GetPropertyName(-1584590073), false, null);
		internal static readonly SqliteTableColumnDef<string> NoteColumn =
			new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587706), StringTable.GetPropertyName(-1584590073), true, null);
		internal static readonly SqliteTableColumnDef<long> TimestampColumn =
			new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587477), StringTable.GetPropertyName(-1584589950), false, null);

		internal static SqliteTableIndexDef IpIndex;
		internal static SqliteTableIndexDef ActivityIndex;
		internal static SqliteTableIndexDef TimestampIndex;

		internal static readonly SqliteTableDef Table;

		/// <summary>
		/// The three index fields are assigned inside the `Configure` callback, so they stay null
		/// until that callback runs.
		/// </summary>
		static BlockListTableSchema()
		{
			var t = new SqliteTableDef(StringTable.GetPropertyName(-1584591094), StringTable.GetPropertyName(-1584592523));
			t.Add(BlockIpColumn);
			t.Add(ActivityIpColumn);
			t.Add(HostnameColumn);
			t.Add(CreatedColumn);
			t.Add(UpdatedColumn);
			t.Add(EndedColumn);
			t.Add(CountryColumn);
			t.Add(NoteColumn);
			t.Add(TimestampColumn);
			Table = t.Configure(c => {
				IpIndex = c.AddIndex(false, a => a.AddColumn(BlockIpColumn, true));
				ActivityIndex = c.AddIndex(false, a => a.AddColumn(ActivityIpColumn, true));
				TimestampIndex = c.AddIndex(false, a => a.AddColumn(TimestampColumn, true));
			});
		}
	}

	private static class BlockSigningKeyTable
	{
		/// <summary>
		/// Static initializers run in textual order, so `Table` must stay above `IdColumn`, whose
		/// initializer reads it through `GetTable()`; moving it below would make `GetTable()`
		/// return null there.
		/// </summary>
		static readonly SqliteTableDef Table = BlobRecordTableSchema.table;
		static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
		/// <summary>
		/// Each column aliases a `BlobRecordTableSchema` column under a different name, for example
		/// `KeyColumn` is the name column and `TimeColumn` is the length column.
		/// </summary>
		static readonly SqliteTableColumnDef<string> KeyColumn = BlobRecordTableSchema.nameColumn;
		static readonly SqliteTableColumnDef<byte[]> DataColumn = BlobRecordTableSchema.dataColumn;
		static readonly SqliteTableColumnDef<byte[]> HashColumn = BlobRecordTableSchema.signatureColumn;
		static readonly SqliteTableColumnDef<string> NameColumn = BlobRecordTableSchema.typeColumn;
		static readonly SqliteTableColumnDef<string> ValueColumn = BlobRecordTableSchema.sourceColumn;
		static readonly SqliteTableColumnDef<long> TimeColumn = BlobRecordTableSchema.lengthColumn;
		static readonly SqliteTableColumnDef<long?> EndColumn = BlobRecordTableSchema.expiresColumn;
		static readonly SqliteTableColumnDef<long> FlagColumn = BlobRecordTableSchema.modifiedColumn;

		public static SqliteTableDef GetTable()
		{
			return Table;
		}
		public static SqliteTableColumnDef<long> GetIdColumn()
		{
			return IdColumn;
		}
		public static SqliteTableColumnDef<string> GetKeyColumn()
		{
			return KeyColumn;
		}
		public static SqliteTableColumnDef<byte[]> GetDataColumn()
		{
			return DataColumn;
		}
		public static SqliteTableColumnDef<byte[]> GetHashColumn()
		{
			return HashColumn;
		}
		public static SqliteTableColumnDef<string> GetNameColumn()
		{
			return NameColumn;
		}
		public static SqliteTableColumnDef<string> GetValueColumn()
		{
			return ValueColumn;
		}
		public static SqliteTableColumnDef<long> GetTimeColumn()
		{
			return TimeColumn;
		}
		public static SqliteTableColumnDef<long?> GetEndColumn()
		{
			return EndColumn;
		}
		public static SqliteTableColumnDef<long> GetFlagColumn()
		{
			return FlagColumn;
		}
		public static SqliteTableDef.IInserter GetInserter5(SqliteConnection connection)
		{
			return GetTable().GetInserter(connection);
		}
		public static SqliteTableDef.IUpdater GetUpdater5(SqliteConnection connection)
		{
			return GetTable().GetUpdater(connection);
		}
	}

	public partial struct DistributedBlockKey:IEquatable<DistributedBlockKey>
	{
		Guid Identifier;
		long PrimaryId;
		long SecondaryId;

		/// <summary>
		/// Stores the three key parts as given, with no checks.
		/// </summary>
		public DistributedBlockKey(Guid identifier, long primaryId, long secondaryId)
		{
			Identifier = identifier;
			PrimaryId = primaryId;
			SecondaryId = secondaryId;
		}
	}
}
