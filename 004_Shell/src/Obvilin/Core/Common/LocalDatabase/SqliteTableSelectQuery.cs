/*
 * Builds a SQLite SELECT statement from a table definition and runs it, returning a data reader. A
 * query object never changes. Where, OrderBy and Limit check their argument against the table and
 * return a new copy through the copying constructors, so a base query can be shared and extended.
 * Execute puts together the column list, any named sub-queries, WHERE, ORDER BY and LIMIT, in that
 * order. It then binds the parameters gathered while the condition SQL was produced, joins the
 * connection's current transaction and side-logs the statement. Any runs the query and releases
 * the command and reader through a private disposal anchor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Obvilin.Service.Shared;

namespace Obvilin.Core.Common.LocalDatabase;

public class SqliteTableSelectQuery
{
	private readonly SqliteTableDef _table;
	private readonly SqliteTableColumnDef[] _columns;
	private readonly SqliteTableFieldCondition? _condition;
	private readonly SqliteTableFieldOrder? _order;
	private readonly int? _limit;
	/// <summary>
	/// Extra select-list entries written as "subquery AS name" after the table columns; only the
	/// copying constructor that takes one appends to this list, and the others pass it on
	/// unchanged.
	/// </summary>
	private readonly ImmutableList<SqliteTableQueryExtensions.AdHocNamedSubQuery> _adHocNamedSubQueries;

	/// <summary>
	/// Throws ArgumentException at the first column the table does not report as associated, so
	/// every selected column belongs to the given table.
	/// </summary>
	public SqliteTableSelectQuery(SqliteTableDef table, params SqliteTableColumnDef[] columns)
	{
		foreach (var c in columns)
		{
			if (!table.IsColumnAssociated(c))
				throw new ArgumentException($"{c.ColumnName} is not in table {table}", nameof(columns));
		}

		_table = table;
		_columns = columns;
		_adHocNamedSubQueries = ImmutableList<SqliteTableQueryExtensions.AdHocNamedSubQuery>.Empty;
	}
	
	/// <summary>
	/// Each copying constructor copies every field of prev and replaces one, so calling Where,
	/// OrderBy or Limit twice keeps only the last value instead of combining the two.
	/// </summary>
	public SqliteTableSelectQuery(SqliteTableSelectQuery prev, SqliteTableFieldCondition condition)
	{
		_table = prev._table;
		_columns = prev._columns;
		_condition = condition;
		_order = prev._order;
		_limit = prev._limit;
		_adHocNamedSubQueries = prev._adHocNamedSubQueries;
	}

	public SqliteTableSelectQuery(SqliteTableSelectQuery prev, SqliteTableFieldOrder order)
	{
		_table = prev._table;
		_columns = prev._columns;
		_condition = prev._condition;
		_order = order;
		_limit = prev._limit;
		_adHocNamedSubQueries = prev._adHocNamedSubQueries;
	}
	
	public SqliteTableSelectQuery(SqliteTableSelectQuery prev, SqliteTableQueryExtensions.AdHocNamedSubQuery adHocNamedSubQuery)
	{
		_table = prev._table;
		_columns = prev._columns;
		_condition = prev._condition;
		_order = prev._order;
		_limit = prev._limit;
		// ImmutableList.Add returns a new list, so prev keeps its own sub-queries untouched.
		_adHocNamedSubQueries = prev._adHocNamedSubQueries.Add(adHocNamedSubQuery);
	}

	public SqliteTableSelectQuery(SqliteTableSelectQuery prev, int? limit)
	{
		_table = prev._table;
		_columns = prev._columns;
		_condition = prev._condition;
		_order = prev._order;
		_limit = limit;
		_adHocNamedSubQueries = prev._adHocNamedSubQueries;
	}

	const Boolean autoExplain = false;
	static HashSet<string> _previouslyExplained = new();

	public SqliteTableSelectQuery Where(SqliteTableFieldCondition condition)
	{
		// Validation happens before the copy is made; the error message renders the condition with
		// a fresh context only for display.
		if (!condition.Validate(_table))
			throw new ArgumentException($"condition {condition.ProduceSQL(new(false))} is not associated with table {_table}", nameof(condition));
		return new SqliteTableSelectQuery(this, condition);
	}

	public SqliteTableSelectQuery OrderBy(SqliteTableFieldOrder order, Boolean conditional = true)
	{
		if (!order.Validate(_table))
			throw new ArgumentException($"condition {order.ProduceSQL(new(false))} is not associated with table {_table}", nameof(order));
		// With conditional false the order is still validated, but the query comes back without
		// it, so callers can switch ordering on or off inline.
		if(!conditional)
			return this;
		return new SqliteTableSelectQuery(this, order);
	}

	public SqliteTableSelectQuery Limit(int limit)
	{
		// Zero and negative values throw; Limit(5), for example, makes Execute append " LIMIT 5".
		if(limit<1)
			throw new ArgumentOutOfRangeException(nameof(limit), "must be at least 1");
		return new SqliteTableSelectQuery(this, limit);
	}

	/// <summary>
	/// True when the query yields at least one row; the anchor disposes both the command and the
	/// reader when the method returns.
	/// </summary>
	public Boolean Any(SqliteConnection conn)
	{
		using var disposalAnchor = new OneTimeDisposalAnchor();
		using var reader = Execute(conn, false, null, false, disposalAnchor);
		return reader.HasRows;
	}

	/// <summary>
	/// Returns an open reader positioned before the first row. Without a disposalAnchor the caller
	/// owns both the command and the reader; with one, both are added to it. For example, columns
	/// Id and Name on table T with a limit of 5 give "SELECT Id, Name FROM T LIMIT 5"; with
	/// distinctOnlyColumn and only Id the result is "SELECT DISTINCT Id FROM T".
	/// </summary>
	public SqliteDataReader Execute(SqliteConnection conn, Boolean suppressSideLog = false, TimingTree.TimingScope? subInfo = null, Boolean distinctOnlyColumn = false, IDisposalAnchor? disposalAnchor = null)
	{
		var stopwatch = System.Diagnostics.Stopwatch.StartNew();
		var stopwatchOverall = subInfo?.AddChild("StopwatchOverall");
		var stopwatchSelectBuilder = stopwatchOverall?.AddChild("StopwatchSelectBuilder");

		if (distinctOnlyColumn && _columns.Length != 1)
			throw new ArgumentException("distinctOnlyColumn = true can only be used for queries with precisely one column");
		
		var colSQL = distinctOnlyColumn ? "DISTINCT " + _columns[0].ColumnName : string.Join(", ", _columns.Select(c => c.ColumnName));

		var sql = $"SELECT {colSQL}" + (_adHocNamedSubQueries.IsEmpty ? string.Empty : ", " + string.Join(", ", _adHocNamedSubQueries.Select(q => $"{q.SubQuery} AS {q.AsName}"))) + $" FROM {_table.TableName}";

		stopwatchSelectBuilder?.Freeze();

		// Conditions
		SqliteTableFieldConditionContext? cctx = null;
		if (_condition != null)
		{
			var stopwatchGetConditionWithContext = stopwatchOverall?.AddChild("StopwatchGetConditionWithContext");
			// The context collects parameter names and values while the condition is rendered, so
			// it must exist before ProduceSQL and is read only afterwards, when binding.
			cctx = new SqliteTableFieldConditionContext(false);
			var conditionSQL = _condition.ProduceSQL(cctx);
			sql += " WHERE " + conditionSQL;
			stopwatchGetConditionWithContext?.Freeze();
		}

		// Ordering
		if (_order != null)
		{
			// The order receives the condition's context, or null when the query has no condition.
			var orderSQL = _order.ProduceSQL(cctx);
			sql += " ORDER BY " + orderSQL;
		}

		// Limit
		if (_limit != null)
		{
			sql += " LIMIT " + _limit;
		}

		var stopwatchBeforeCreateCommand = subInfo?.AddChild("StopwatchBeforeCreateCommand");

		var cmd = conn.CreateCommand();
		if(disposalAnchor!=null)
			disposalAnchor.Add(cmd);

		cmd.CommandText = sql;
		// A command on a connection with an open transaction has to be enlisted in it, so the
		// transaction recorded by side logging is attached here.
		var currentTransaction = SqliteConnectionSideLogging.GetCurrentTransaction(conn);
		if (currentTransaction != null)
		{
			cmd.Transaction = currentTransaction;
		}

		if (_condition != null && cctx != null)
		{
			// add parameters
			foreach (var (paramName, paramValue) in cctx.Parameters)
			{
				// Null values are bound as DBNull, and non-null parameters the context marks as
				// Guid blobs are typed Blob so they bind as bytes.
				var param = cmd.Parameters.AddWithValue(paramName, paramValue ?? DBNull.Value);
				if (paramValue != null && cctx.IsParameterGuidBlob(paramName))
					param.SqliteType = SqliteType.Blob;
			}
		}

		stopwatchBeforeCreateCommand?.Freeze();

		var executeStart = System.Diagnostics.Stopwatch.StartNew();
		try
		{
			var stopwatchBeforeExec = subInfo?.AddChild("StopwatchBeforeExec");
			var reader = cmd.ExecuteReader();
			stopwatchBeforeExec?.Freeze();
			
			// The side log records the full SQL, the time since just before execution and the time
			// since Execute began.
			if (!suppressSideLog)
			{
				var elapsedCommandBuilder = executeStart.Elapsed;
				var elapsedOverall = stopwatch.Elapsed;
				SqliteConnectionSideLogging.SideLog(conn, $"About to do SELECT ({sql}), building command took {elapsedCommandBuilder}, overall took {elapsedOverall}");
			}

			stopwatchOverall?.Freeze();

			// The reader joins the anchor only after ExecuteReader has succeeded.
			if(disposalAnchor!=null)
				disposalAnchor.Add(reader);

			return reader;
		}
		catch (SqliteException e) when(e.Message.Contains("too many SQL variables"))
		{
			// Only SQLite's variable-limit error is rewrapped, listing the SQL and every bound
			// parameter with its type and value; any other error propagates unchanged.
			var parms = string.Join(", ", cmd.Parameters.OfType<SqliteParameter>().Select(p => $"\"{p.ParameterName}\"[{p.SqliteType}] = {DebugFormatter.DbDataReaderGetValueText(p.Value)}"));
			throw new Exception($"SELECT ended up using more SQLite variables than allowed. Try reducing the number of parameters using market set conditions. SQL: {sql}, parameter count: {cmd.Parameters.Count}, parameters: {parms}", e);
		}
	}
	
//https://sqlite.org/eqp.html
	[KeepNames]
	private class ExplainQueryPlanRow
	{
		public long id { get; set; }
		public long parent { get; set; }
		public string? detail { get; set; }
	}

	/// <summary>
	/// Collects disposables and releases them all at once; Any uses it so the command and the
	/// reader are freed together.
	/// </summary>
	private class OneTimeDisposalAnchor : IDisposable, IDisposalAnchor
	{
		private readonly CompositeDisposable _compositeDisposable = new();

		public void Add(IDisposable disposable)
		{
			_compositeDisposable.Add(disposable);
		}

		public void Dispose()
		{
			_compositeDisposable.Dispose();
		}
	}
}
