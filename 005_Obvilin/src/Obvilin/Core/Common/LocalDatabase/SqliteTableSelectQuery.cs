/*
 * Builds and runs a single-table SQLite SELECT from an immutable description made of the table,
 * its columns, an optional condition, an ordering, a row limit and any extra named subquery
 * columns. Each Where, OrderBy and Limit call validates its argument against the table. It then
 * returns a new instance through a copy constructor that replaces one part, so a partly built
 * query can be reused. Execute turns the description into SQL text, binds the parameters the
 * condition context collected, attaches the connection's registered transaction and returns an
 * open reader. It can also hand the command and reader to a disposal anchor. Any wraps Execute to
 * test whether a row exists.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase
{
    public class SqliteTableSelectQuery
    {
        readonly SqliteTableDef     _table;
        readonly SqliteTableColumnDef[]
                                    _columns;
        readonly SqliteTableFieldCondition?
                                    _condition;
        readonly SqliteTableFieldOrder?
                                    _order;
        readonly int?               _limit;
        readonly ImmutableList<SqliteTableQueryExtensions.AdHocNamedSubQuery>
                                    _adHocNamedSubQueries;

        const bool autoExplain = false;

        /// <summary>
        /// Every column is checked against the table before anything is stored, because Execute
        /// later emits bare column names after FROM of this one table.
        /// </summary>
        public SqliteTableSelectQuery(
            SqliteTableDef table,
            params SqliteTableColumnDef[] columns)
        {
            // Ensure all specified columns are associated with the specified table

            foreach (SqliteTableColumnDef c in columns)
                if (!table.IsColumnAssociated(c))
                    throw new ArgumentException(
                        $"The column '{c.ColumnName}' is not associated with the supplied table (\"{table}\")",
                        nameof(columns));

            _table = table;
            _columns = columns;
            _adHocNamedSubQueries = ImmutableList<SqliteTableQueryExtensions.AdHocNamedSubQuery>.Empty;
        }

        /// <summary>
        /// Each copy constructor keeps every part of prev and replaces just one, so calling Where a
        /// second time replaces the first condition instead of combining with it.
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

        /// <summary>
        /// Unlike the other parts, subqueries accumulate: each one is appended to a new immutable
        /// list, and prev keeps its own list unchanged.
        /// </summary>
        public SqliteTableSelectQuery(SqliteTableSelectQuery prev, SqliteTableQueryExtensions.AdHocNamedSubQuery adHocNamedSubQuery)
        {
            _table = prev._table;
            _columns = prev._columns;
            _condition = prev._condition;
            _order = prev._order;
            _limit = prev._limit;
            _adHocNamedSubQueries = prev._adHocNamedSubQueries.Add(adHocNamedSubQuery);
        }

        /// <summary>
        /// A null limit is accepted here and leaves out the LIMIT clause; the public Limit method
        /// only ever passes values of at least 1.
        /// </summary>
        public SqliteTableSelectQuery(SqliteTableSelectQuery prev, int? limit)
        {
            _table = prev._table;
            _columns = prev._columns;
            _condition = prev._condition;
            _order = prev._order;
            _limit = limit;
            _adHocNamedSubQueries = prev._adHocNamedSubQueries;
        }



        static readonly System.Collections.Generic.HashSet<String>
                                    _previouslyExplained = new System.Collections.Generic.HashSet<String>();

        /// <summary>
        /// Fails fast if the condition refers to fields off this table, putting the condition's SQL
        /// in the message; a fresh non-update context is used just to render that text.
        /// </summary>
        public SqliteTableSelectQuery Where(SqliteTableFieldCondition condition)
        {
            if (!condition.Validate(_table))
                throw new ArgumentException(
                    $"The condition '{condition.ProduceSQL(new SqliteTableFieldConditionContext(isUpdateQuery: false)) }' involves fields not all of which are on the supplied table (\"{_table}\")",
                    nameof(condition));

            return new SqliteTableSelectQuery(this, condition);
        }

        /// <summary>
        /// Validation runs even when conditional is false, so a bad ordering throws either way;
        /// with conditional false the query comes back unchanged, letting a caller chain an
        /// ordering that applies only in some cases.
        /// </summary>
        public SqliteTableSelectQuery OrderBy(SqliteTableFieldOrder order, bool conditional = true)
        {
            if (!order.Validate(_table))
                throw new ArgumentException(
                    $"The ordering '{order.ProduceSQL(new SqliteTableFieldConditionContext(isUpdateQuery: false)) }' involves fields not all of which are on the supplied table (\"{_table}\")",
                    nameof(order));

            return !conditional
                ? this
                : new SqliteTableSelectQuery(this, order);
        }

        public SqliteTableSelectQuery Limit(int limit)
        {
            // Zero and negative limits are rejected, so 1 is the smallest LIMIT this produces.
            if (limit<1)
                throw new ArgumentOutOfRangeException(nameof(limit), "The limit must be at least 1.");

            return new SqliteTableSelectQuery(this, limit);
        }

        /// <summary>
        /// Runs the full query but reads only HasRows; the anchor disposes both the command and the
        /// reader when the using block ends.
        /// </summary>
        public bool Any(SqliteConnection conn)
        {
            using (var a = new OneTimeDisposalAnchor())
            using (var reader = Execute(conn, disposalAnchor: a))
                return reader.HasRows;
        }


        // Performs the query SQL command and returns the reader
        // Caller must eventually call reader.Dispose(), or better still, wrap the returned value in using (<here>) {...}

        public SqliteDataReader Execute(SqliteConnection conn, bool suppressSideLog = false, QueryOptions.TimingScope? subInfo = null, bool distinctOnlyColumn = false, IDisposalAnchor? disposalAnchor = null)
        {
            var swTotal = ElapsedTimer.StartNew();

            QueryOptions.TimingScope? swQuery = subInfo?.StartChild("select_query");
            QueryOptions.TimingScope? swBuild = swQuery?.StartChild("build_statement");

            // DISTINCT can wrap only one column, so a query with more than one column is refused
            // before any SQL is built.
            if (distinctOnlyColumn && _columns.Length != 1)
                throw new ArgumentException("You may only specify distinctOnlyColumn if querying a single column.");

            string columns = distinctOnlyColumn
                ? $"DISTINCT {_columns[0].ColumnName}"
                : string.Join(", ", _columns.Select(c => c.ColumnName));

            // For example, columns Id and Name on table T with one subquery S named Cnt give
            // "SELECT Id, Name, S AS Cnt FROM T". The WHERE, ORDER BY and LIMIT clauses are then
            // appended in that order, which SQLite requires.
            string sql =
                $"SELECT {columns}{(_adHocNamedSubQueries.IsEmpty ? string.Empty : ", " + string.Join(", ", _adHocNamedSubQueries.Select(q => $"{q.SubQuery} AS {q.AsName}")))} FROM {_table.TableName}";

            swBuild?.Dispose();

            SqliteTableFieldConditionContext? ctx = null;
            if (_condition != null)
            {
                QueryOptions.TimingScope? swConditionBuild = swQuery?.StartChild("build_condition");

                // The context collects the parameter values that the condition's SQL refers to;
                // they are bound to the command further down.
                ctx = new SqliteTableFieldConditionContext(isUpdateQuery: false);
                string condition = _condition.ProduceSQL(ctx);

                sql += $" WHERE {condition}";

                swConditionBuild?.Dispose();
            }

            if (_order != null)
            {
                // Ordering is rendered with the condition's context, which is null when there is
                // no condition.
                string order = _order.ProduceSQL(ctx);
                sql += $" ORDER BY {order}";
            }

            if (_limit != null)
                sql += $" LIMIT {_limit.Value}";


            QueryOptions.TimingScope? swCommand = subInfo?.StartChild("create_query_command");

            // The command goes to the anchor at once, so it is disposed with the anchor even if
            // executing it fails.
            var cmd = conn.CreateCommand();
            disposalAnchor?.Add(cmd);
            cmd.CommandText = sql;

            // Microsoft.Data.Sqlite refuses to run a command on a connection with a pending
            // transaction unless the command is enlisted in it, so the transaction registered for
            // this connection is attached here.
            SqliteTransaction? currentTransaction = SqliteConnectionSideLogging.GetCurrentTransaction(conn);
            if (currentTransaction != null)
                cmd.Transaction = currentTransaction;

            if (_condition != null && ctx != null)
            {
                // Null values are bound as DBNull, and parameters the context marks as GUID blobs
                // are forced to the Blob type.
                foreach ((string? name, object? value) in ctx.Parameters)
                {
                    var parameter = cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                    if (value != null && ctx.IsParameterGuidBlob(name))
                        parameter.SqliteType = SqliteType.Blob;
                }
            }

            swCommand?.Dispose();


            var swExecute = ElapsedTimer.StartNew();
            QueryOptions.TimingScope? subLog = subInfo?.StartChild("execute_reader");
            try
            {
                var result = cmd.ExecuteReader();
                subLog?.Dispose();

                // Unless the caller suppresses it, the side log gets the SQL, the time spent
                // executing alone and the time since Execute began.
                if (!suppressSideLog)
                {
                    TimeSpan timeSpecific = swExecute.Elapsed();
                    TimeSpan timeTotal = swTotal.Elapsed();
                    SqliteConnectionSideLogging.SideLog(conn, $"Executed query:\t{sql}\t{timeSpecific}\t{timeTotal}");
                }


                swQuery?.Dispose();

                // With an anchor, the reader's lifetime belongs to the anchor; without one, the
                // caller must dispose the returned reader.
                if (disposalAnchor != null)
                    disposalAnchor.Add(result);

                return result;
            }
            catch (SqliteException ex) when (ex.Message.Contains("You must add a parameter for "))
            {
                string cmdParams = string.Join(", ", cmd.Parameters.OfType<SqliteParameter>().Select(p => $"({p.ParameterName}: {p.SqliteType} = {ObjectDumper.DumpObjectToString(p.Value)})"));
                throw new Exception($"SQLite failure.  Called command '{sql}' with {cmd.Parameters.Count} parameters - {cmdParams}.", ex);
            }
        }




        /// <summary>
        /// Gathers the disposables Execute hands over and disposes them together in one call; Any
        /// uses it to clean up the command and the reader.
        /// </summary>
        class OneTimeDisposalAnchor : IDisposable, IDisposalAnchor
        {
            readonly System.Reactive.Disposables.CompositeDisposable
                                        _compositeDisposable = new System.Reactive.Disposables.CompositeDisposable();

            public void Add(IDisposable disposable)
            {
                _compositeDisposable.Add(disposable);
            }

            public void Dispose()
            {
                _compositeDisposable.Dispose();
            }
        }

        [KeepNames]
        class ExplainQueryPlanRow
        {
            public long id { get; set; }
            public long parent { get; set; }
            public string? detail { get; set; }
        }
    }
}
