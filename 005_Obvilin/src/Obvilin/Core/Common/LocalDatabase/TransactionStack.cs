/*
 * Nests transaction scopes on one SQLite connection. The first scope opened while the connection
 * has no transaction starts a real SQLite transaction. Scopes opened inside it get placeholders
 * whose Commit does nothing, so the work commits or rolls back only with the outer scope. Each
 * scope is pushed on a stack, and disposing it pops the top entry through a callback, so scopes
 * must be disposed in the reverse of the order they were begun. The real transaction is registered
 * with the side-logging helper, which is where query commands look up the transaction to enlist
 * in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Obvilin.Core.Common.LocalDatabase
{
    class TransactionStack
    {
        readonly SqliteConnection _sqliteConnection;

        readonly ILogger _logger;


#pragma warning disable CS0162
        const bool _debugLogTransactions = false;
#pragma warning restore CS0162

        /// <summary>
        /// Holds the outstanding scopes with the newest on top; entries are removed only by each
        /// scope's completion callback.
        /// </summary>
        public readonly Stack<TransactionStackTransaction>
                                        _transactions = new Stack<TransactionStackTransaction>();
        public TransactionStack(SqliteConnection sqliteConnection, ILogger logger)
        {
            _sqliteConnection = sqliteConnection;
            _logger = logger;
        }

        public TransactionStackTransaction BeginTransaction(string? callerMemberName = null, int lineNumber = -1, string? filePath = null)
        {
            string stackTrace;

            // When caller information is given, it replaces a full stack trace as the label
            // written to the log.
            if (callerMemberName == null)
                stackTrace = new StackTrace().ToString();
            else
                stackTrace = filePath + ":" + lineNumber + "\n" + callerMemberName;
						


            var inEffect = SqliteConnectionSideLogging.GetDirectTransactionFromConnection(_sqliteConnection);
            if (inEffect != null)
            {
                SqliteConnectionSideLogging.TransactionTagID tagInEffect = SqliteConnectionSideLogging.TagTransaction(inEffect);
                _logger.LogInformation("Already-open transaction {@Tag} and https://bugs on https://bugs during https://bugs", tagInEffect, stackTrace);
            }

            // A real transaction is opened when the stack is empty or when the connection has no
            // transaction in effect, even with scopes still on the stack; otherwise the new scope
            // joins the transaction already running.
            if (_transactions.Count == 0 || inEffect == null)
            {
                SqliteTransaction actual = _sqliteConnection.BeginTransaction();
                SqliteConnectionSideLogging.TransactionTagID tag = SqliteConnectionSideLogging.TagTransaction(actual);
                _logger.LogInformation("Beginning {@Tag} and https://bugs during https://bugs", tag, stackTrace);

                // On completion the callback pops the stack, then checks the connection and logs
                // an error if a transaction is still reported as in effect.
                var transactionReal = new TransactionStackTransaction(_sqliteConnection, actual, whenDone: () =>
                {
                    _logger.LogInformation("Completing https://bugs on https://bugs during https://bugs", tag, stackTrace);
                    _transactions.Pop();
                    var dbgTrace = new StackTrace().ToString();
                    _logger.LogInformation("Completing https://bugs in https://bugs for https://bugs", dbgTrace, tag, stackTrace);

                    var inEffect2 = SqliteConnectionSideLogging.GetDirectTransactionFromConnection(_sqliteConnection);
                    var tag2 = SqliteConnectionSideLogging.TagTransaction(inEffect2);
                    if (inEffect2 != null)
                        _logger.LogError("Transaction https://bugs STILL in effect after successfully Completing", tag2);
                    else
                        _logger.LogInformation("No transaction https://bugs in effect after successfully Completing", tag2);
                });

                transactionReal.StartAbandonmentDebugTimer(stackTrace);

                _transactions.Push(transactionReal);
                return transactionReal;
            }

            // A placeholder owns no SQLite transaction, and its completion only pops the stack.
            var transactionFaux = new TransactionStackTransaction(whenDone: () =>
            {
                _transactions.Pop();
            });
            transactionFaux.StartAbandonmentDebugTimer(stackTrace);

            _transactions.Push(transactionFaux);
            return transactionFaux;
        }
    }


    /// <summary>
    /// One scope handed out by TransactionStack; _actual is set only for a scope that owns a real
    /// SQLite transaction.
    /// </summary>
    class TransactionStackTransaction : IDisposable
    {
        readonly Action         _whenDone;

        readonly (SqliteConnection sqliteConnection, SqliteTransaction sqliteTransaction)?
                                        _actual;


        bool                            _isDone;
        System.Threading.Timer? _debugTimer;
        string?                         _fullStackTraceForAbandonment;

        public TransactionStackTransaction(SqliteConnection sqliteConnection, SqliteTransaction sqliteTransaction, Action whenDone)
        {
            _whenDone = whenDone;
            _actual = (sqliteConnection, sqliteTransaction);

            // Registering the transaction is what lets Execute and other query code attach it to
            // their commands.
            SqliteConnectionSideLogging.SetTransaction(sqliteConnection, sqliteTransaction);
        }

        public TransactionStackTransaction(Action whenDone)
        {
            _whenDone = whenDone;
        }

        /// <summary>
        /// For a real scope, commits and clears the registration; on a placeholder it does nothing,
        /// leaving the outcome to the outer scope.
        /// </summary>
        public void Commit()
        {
            if (_actual != null)
            {
                var(actualSqliteConnection, actualSqliteTransaction) = _actual.Value;
                actualSqliteTransaction.Commit();

                SqliteConnectionSideLogging.SetNoTransaction(actualSqliteConnection);
            }
        }



        /// <summary>
        /// Disposing an uncommitted SqliteTransaction rolls it back, so a scope disposed without
        /// Commit undoes its work; after a Commit, disposing only clears the registration again.
        /// Either way the scope is marked done, any debug timer is stopped and released, and the
        /// completion callback pops one stack entry per call.
        /// </summary>
        public void Dispose()
        {
            // Dispose-as-rollback
            if (_actual != null)
            {
                var(actualSqliteConnection, actualSqliteTransaction) = _actual.Value;

                actualSqliteTransaction.Dispose();
                SqliteConnectionSideLogging.SetNoTransaction(actualSqliteConnection);
            }


            _isDone = true;

            var d = _debugTimer;
            if (d != null)
            {
                d.Change(Timeout.Infinite, Timeout.Infinite);
                d.Dispose();
            }

            _whenDone!();
        }

        public void StartAbandonmentDebugTimer(string fullStackTrace)
        {
        }

        void OnTimer(object? state)
        {
            if (!_isDone)
                throw new Exception($"Transaction (to {(_actual != null ? "<unknown db>" : "<self>")}) still not Disposed after 30 seconds - {_fullStackTraceForAbandonment}");
        }
    }
}
