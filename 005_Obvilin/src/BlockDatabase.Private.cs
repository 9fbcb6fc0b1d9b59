/*
 * Holds private SQLite table schemas and schema-upgrade steps for BlockDatabase. Static holder
 * classes build column, table and index definitions once, in static constructors or field
 * initializers, and hand them out through getters; several of them only re-expose definitions held
 * in other classes. Each upgrade step derives from DatabaseOperation: the caller invokes the
 * untyped Perform, which downcasts the database and forwards to the step's typed override, and
 * that override creates a table, creates an index, or adds a column only when it is absent.
 * SortedQueryPart builds a sort term's text from an expression and a sort direction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Obvilin.Core.Common.LocalDatabase;

internal sealed partial class BlockDatabase : Obvilin.Core.Common.LocalDatabase.LocalDatabase
{
  private static partial class RecommendedBlockTable
  {
    public static SqliteTableColumnDef<string> GetKeyColumn()
    {
      return keyColumn;
    }

    public static SqliteTableColumnDef<string> GetHashColumn()
    {
      return hashColumn;
    }

    public static SqliteTableColumnDef<string> GetNameColumn()
    {
      return nameColumn;
    }

    public static SqliteTableColumnDef<long> GetHeightColumn()
    {
      return heightColumn;
    }

    public static SqliteTableColumnDef<byte[]> GetDataColumn()
    {
      return dataColumn;
    }

    public static SqliteTableColumnDef<long> GetTimestampColumn()
    {
      return timestampColumn;
    }

    public static SqliteTableColumnDef<long?> GetParentIdColumn()
    {
      return parentIdColumn;
    }

    public static SqliteTableColumnDef<string> GetLabelColumn()
    {
      return labelColumn;
    }

    public static SqliteTableColumnDef<long?> GetSizeColumn()
    {
      return sizeColumn;
    }

    public static SqliteTableColumnDef<long?> GetWeightColumn()
    {
      return weightColumn;
    }

    public static SqliteTableIndexDef GetPrimaryIndex()
    {
      return primaryIndex;
    }

    public static SqliteTableIndexDef GetSecondaryIndex()
    {
      return secondaryIndex;
    }

    /// <summary>
    /// Each call asks the table for a new inserter tied to the given connection, so an inserter
    /// must be used with the connection it was created for.
    /// </summary>
    public static SqliteTableDef.IInserter GetInserter2(SqliteConnection connection)
    {
      return GetTable().GetInserter(connection);
    }

    /// <summary>
    /// Each call asks the table for a new updater tied to the given connection.
    /// </summary>
    public static SqliteTableDef.IUpdater GetUpdater2(SqliteConnection connection)
    {
      return GetTable().GetUpdater(connection);
    }
  }

  /// <summary>
  /// Implements the operation interface twice so a step can be run through either the
  /// BlockDatabase-typed or the base-typed entry point.
  /// </summary>
  private abstract class DatabaseOperation : ILocalDatabaseOperation<BlockDatabase>, ILocalDatabaseOperation<Obvilin.Core.Common.LocalDatabase.LocalDatabase>
  {
    public abstract string OperationName { get; }

    public abstract Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter);

    /// <summary>
    /// A caller holding only the base database type lands here; any database that is not a
    /// BlockDatabase yields false without touching the connection, so a step never runs against the
    /// wrong schema.
    /// </summary>
    public async Task<bool> Perform(Obvilin.Core.Common.LocalDatabase.LocalDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      if (db is BlockDatabase blockDatabase)
        return await Perform(blockDatabase, connection, progressReporter);
      return false;
    }

    /// <summary>
    /// Runs each index's create statement through Dapper, in array order; an empty array does
    /// nothing, and an exception stops the loop, so later indexes are left uncreated.
    /// </summary>
    public void CreateIndexes(SqliteConnection connection, SqliteTableIndexDef[] indexes)
    {
      foreach (SqliteTableIndexDef sqliteTableIndexDef in indexes)
      {
        string sql = sqliteTableIndexDef.ToCreateSQL(true);
        connection.Execute(sql);
      }
    }
  }

  private sealed class CreateImpulseIndexOperation : DatabaseOperation
  {
    public override string OperationName => StringTable.GetPropertyName(-1584638479);

    /// <summary>
    /// This override has no await, so it finishes synchronously; because the method is async, an
    /// exception from the SQL call is stored in the returned task instead of being thrown at the
    /// call site.
    /// </summary>
    public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      // Goes through the shared CreateIndexes helper with a one-element array holding only the
      // tertiary index.
      CreateIndexes(connection, new SqliteTableIndexDef[] { ExpiredIpTable.GetTertiaryIndex() });
      return true;
    }
  }

  private sealed class CreateRecordIndexOperation : DatabaseOperation
  {
    public override string OperationName => StringTable.GetPropertyName(-1584641754);

    public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      // Builds and runs the index statement inline, the same work CreateIndexes does for a single
      // index.
      string sql = RecordTableDefinitions.GetIndex().ToCreateSQL(true);
      connection.Execute(sql);
      return true;
    }
  }

  private static class RecordTableDefinitions
  {
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above idColumn: idColumn
    /// calls GetTable(), and if it came first GetTable() would return null and the initializer
    /// would throw NullReferenceException.
    /// </summary>
    private static readonly SqliteTableDef table = RecordTableColumns.Table;

    private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;

    private static readonly SqliteTableColumnDef<long> blockNumberColumn = RecordTableColumns.BlockNumberColumn;

    private static readonly SqliteTableColumnDef<long> timestampColumn = RecordTableColumns.TimestampColumn;

    private static readonly SqliteTableColumnDef<long> heightColumn = RecordTableColumns.HeightColumn;

    private static readonly SqliteTableColumnDef<string> hashColumn = RecordTableColumns.HashColumn;

    private static readonly SqliteTableColumnDef<long> valueColumn = RecordTableColumns.ValueColumn;

    private static readonly SqliteTableColumnDef<bool> flagColumn = RecordTableColumns.FlagColumn;

    private static readonly SqliteTableIndexDef indexDef = RecordTableColumns.Index;

    public static SqliteTableDef GetTable()
    {
      return table;
    }

    public static SqliteTableColumnDef<long> GetIdColumn()
    {
      return idColumn;
    }

    public static SqliteTableColumnDef<long> GetBlockNumberColumn()
    {
      return blockNumberColumn;
    }

    public static SqliteTableColumnDef<long> GetTimestampColumn()
    {
      return timestampColumn;
    }

    public static SqliteTableColumnDef<long> GetHeightColumn()
    {
      return heightColumn;
    }

    public static SqliteTableColumnDef<string> GetHashColumn()
    {
      return hashColumn;
    }

    public static SqliteTableColumnDef<long> GetValueColumn()
    {
      return valueColumn;
    }

    public static SqliteTableColumnDef<bool> GetFlagColumn()
    {
      return flagColumn;
    }

    public static SqliteTableIndexDef GetIndex()
    {
      return indexDef;
    }

    /// <summary>
    /// Each call returns a new inserter for the record table tied to the given connection.
    /// </summary>
    public static SqliteTableDef.IInserter GetInserter3(SqliteConnection connection)
    {
      return GetTable().GetInserter(connection);
    }

    /// <summary>
    /// Each call returns a new updater for the record table tied to the given connection.
    /// </summary>
    public static SqliteTableDef.IUpdater GetUpdater3(SqliteConnection connection)
    {
      return GetTable().GetUpdater(connection);
    }
  }

  private sealed class AddMissingColumnOperation : DatabaseOperation
  {
    public override string OperationName => StringTable.GetPropertyName(-1584639298);

    /// <summary>
    /// Safe to run more than once: the column list read from the live table is checked first, and
    /// the column is added only when no existing column name matches.
    /// </summary>
    public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      // Item1 of each tuple from GetColumns is the column name; the comparison is plain string
      // equality against the definition's ColumnName.
      if (!ObservationTableSchema.GetTable().GetColumns(connection).Any(column => column.Item1 == ObservationTableSchema.GetEarliestImpulseColumn().ColumnName))
        ObservationTableSchema.GetTable().AlterTableAddTableColumn(connection, ObservationTableSchema.GetEarliestImpulseColumn(), (string)null);
      return true;
    }
  }

  private sealed class AddNullableColumnOperation : DatabaseOperation
  {
    public override string OperationName => StringTable.GetPropertyName(-1584639750);

    public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      // Same check-then-add pattern as the step above, so rerunning it leaves an existing column
      // untouched.
      if (!ObservationTableAccessor.GetTable().GetColumns(connection).Any(column => column.Item1 == ObservationTableAccessor.GetPinnedColumn().ColumnName))
        ObservationTableAccessor.GetTable().AlterTableAddTableColumn(connection, ObservationTableAccessor.GetPinnedColumn(), new long?(1L));
      return true;
    }
  }

  /// <summary>
  /// EditorBrowsable Never hides this class from IntelliSense listings; it has no effect at run
  /// time.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private static class PrimaryTableDefinitions
  {
    internal static readonly SqliteTableColumnDef<string> NameColumn;

    internal static readonly SqliteTableColumnDef<long> CountColumn;

    /// <summary>
    /// Not readonly because it is assigned inside the Configure lambda, and C# allows a static
    /// readonly field to be assigned only directly in the static constructor, not in a lambda.
    /// </summary>
    internal static SqliteTableIndexDef Index;

    internal static readonly SqliteTableDef Table;

    static PrimaryTableDefinitions()
    {
      // The third argument is false for these non-nullable column types; BlockTableSet passes true
      // only for its long? parent-id column.
      NameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
      CountColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587396), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
      SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591771), StringTable.GetPropertyName(-1584592523));
      table.Add<string>(NameColumn);
      table.Add<long>(CountColumn);
      // Configure receives the new table through its callback, which registers the index on the
      // name column; the table Configure returns becomes Table.
      Table = table.Configure(_ =>
      {
        Index = _.AddIndex(true, index => index.AddColumn(NameColumn, true));
      });
    }
  }

  private sealed class SortedQueryPart : RecordDescriber
  {
    private readonly ExpressionNode source;

    private readonly SortDirection direction;

    public SortedQueryPart(ExpressionNode source, SortDirection direction)
    {
      this.source = source;
      this.direction = direction;
    }

    public ExpressionNode GetSource()
    {
      return source;
    }

    public SortDirection GetDirection()
    {
      return direction;
    }

    /// <summary>
    /// The context is passed by ref, so anything ResolveValue changes in it is visible to this
    /// method's caller.
    /// </summary>
    public override string ResolveName(ref ExpressionContext context)
    {
      // Joins the resolved source, a fixed separator, an extra piece only for Descending, and a
      // fixed ending; for any other direction the middle piece is string.Empty, so only three
      // pieces remain.
      return GetSource().ResolveValue(ref context) + StringTable.GetPropertyName(-1584641315) + (GetDirection() == SortDirection.Descending ? StringTable.GetPropertyName(-1584641288) : string.Empty) + StringTable.GetPropertyName(-1584575227);
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private static class BlockTableSet
  {
    internal static readonly SqliteTableColumnDef<string> KeyColumn;

    internal static readonly SqliteTableColumnDef<byte[]> DataColumn;

    internal static readonly SqliteTableColumnDef<byte[]> HashColumn;

    internal static readonly SqliteTableColumnDef<string> LabelColumn;

    internal static readonly SqliteTableColumnDef<string> TypeColumn;

    internal static readonly SqliteTableColumnDef<long> HeightColumn;

    internal static readonly SqliteTableColumnDef<long?> ParentIdColumn;

    internal static readonly SqliteTableColumnDef<long> SizeColumn;

    internal static readonly SqliteTableDef Table;

    /// <summary>
    /// Builds eight columns and a table with no index; unlike the other holders, the table is
    /// stored directly without a Configure call.
    /// </summary>
    static BlockTableSet()
    {
      KeyColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584587644), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
      DataColumn = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588338), StringTable.GetPropertyName(-1584590056), new bool?(false), null);
      HashColumn = new SqliteTableColumnDef<byte[]>(StringTable.GetPropertyName(-1584588559), StringTable.GetPropertyName(-1584590056), new bool?(false), null);
      LabelColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588293), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
      TypeColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588474), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
      HeightColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584588607), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
      // The only nullable column in this set: its type is long? and its third argument is true,
      // unlike the false passed for every other column here.
      ParentIdColumn = new SqliteTableColumnDef<long?>(StringTable.GetPropertyName(-1584588585), StringTable.GetPropertyName(-1584589950), new bool?(true), null);
      SizeColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587477), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
      // The second constructor argument is the same string-table entry passed to
      // PrimaryTableDefinitions and SecondaryTableDefinitions.
      SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591005), StringTable.GetPropertyName(-1584592523));
      table.Add<string>(KeyColumn);
      table.Add<byte[]>(DataColumn);
      table.Add<byte[]>(HashColumn);
      table.Add<string>(LabelColumn);
      table.Add<string>(TypeColumn);
      table.Add<long>(HeightColumn);
      table.Add<long?>(ParentIdColumn);
      table.Add<long>(SizeColumn);
      Table = table;
    }
  }

  private sealed class EnsureTableOperation : DatabaseOperation
  {
    public override string OperationName => StringTable.GetPropertyName(-1584638438);

    /// <summary>
    /// Creates entryTable only if it is missing, so the step can be repeated; like the other steps
    /// it always reports true when no exception occurs.
    /// </summary>
    public override async Task<bool> Perform(BlockDatabase db, SqliteConnection connection, Action<string> progressReporter)
    {
      entryTable.CreateTableIfNotExists(connection);
      return true;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private static class SecondaryTableDefinitions
  {
    internal static readonly SqliteTableColumnDef<string> NameColumn;

    internal static readonly SqliteTableColumnDef<long> IdColumn;

    internal static readonly SqliteTableColumnDef<long> CountColumn;

    internal static SqliteTableIndexDef Index;

    internal static readonly SqliteTableDef Table;

    static SecondaryTableDefinitions()
    {
      // Uses the same name and type entries as NameColumn in PrimaryTableDefinitions.
      NameColumn = new SqliteTableColumnDef<string>(StringTable.GetPropertyName(-1584588712), StringTable.GetPropertyName(-1584590073), new bool?(false), null);
      // Reading KeyValueTableDefinitions.Table here runs that class's static initialization first.
      // This is the only column in the class that passes another table's id column as its last
      // argument, where the others pass null.
      IdColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584640433), StringTable.GetPropertyName(-1584589950), new bool?(false), KeyValueTableDefinitions.Table.IDColumn);
      CountColumn = new SqliteTableColumnDef<long>(StringTable.GetPropertyName(-1584587362), StringTable.GetPropertyName(-1584589950), new bool?(false), null);
      SqliteTableDef table = new SqliteTableDef(StringTable.GetPropertyName(-1584591755), StringTable.GetPropertyName(-1584592523));
      table.Add<string>(NameColumn);
      table.Add<long>(IdColumn);
      table.Add<long>(CountColumn);
      Table = table.Configure(_ =>
      {
        // The index lists NameColumn before IdColumn, so it is keyed on name first and id second;
        // swapping the two AddColumn calls changes the column order of the index.
        Index = _.AddIndex(true, index =>
        {
          index.AddColumn(NameColumn, true);
          index.AddColumn(IdColumn, true);
        });
      });
    }
  }

  private static partial class BlockImpulseTableDefinitions
  {
    /// <summary>
    /// Must stay above idColumn for the same reason as in RecordTableDefinitions: idColumn reads
    /// GetTable() while static fields are being initialized in textual order.
    /// </summary>
    private static readonly SqliteTableDef table = KeyValueTableDefinitions.Table;

    private static readonly SqliteTableColumnDef<long> idColumn = GetTable().IDColumn;

    /// <summary>
    /// The two text getters below re-expose the key and value columns of KeyValueTableDefinitions
    /// under these names.
    /// </summary>
    private static readonly SqliteTableColumnDef<string> textColumn = KeyValueTableDefinitions.KeyColumn;

    private static readonly SqliteTableColumnDef<string> otherTextColumn = KeyValueTableDefinitions.ValueColumn;

    public static SqliteTableDef GetTable()
    {
      return table;
    }

    public static SqliteTableColumnDef<long> GetIdColumn()
    {
      return idColumn;
    }

    public static SqliteTableColumnDef<string> GetTextColumn()
    {
      return textColumn;
    }

    public static SqliteTableColumnDef<string> GetOtherTextColumn()
    {
      return otherTextColumn;
    }
  }
}
