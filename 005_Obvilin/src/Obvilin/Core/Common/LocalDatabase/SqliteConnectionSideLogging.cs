/*
 * Attaches extra data to Sqlite connections and transactions through ConditionalWeakTable
 * instances, so each entry lives only as long as the object it is keyed on. A transaction can be
 * given a short tag, and a connection can carry one remembered transaction and one logging
 * callback. GetCurrentTransaction first reads the connection's own non-public transaction through
 * a cached reflection accessor. It falls back to the remembered one only when that is null. A
 * remembered transaction stays until SetNoTransaction removes it or the connection is collected,
 * so callers pair SetTransaction with SetNoTransaction.
 */
using System;
using System.Data.Common;
using System.Reflection;
using Microsoft.Data.Sqlite;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Collections.Concurrent;

namespace Obvilin.Core.Common.LocalDatabase
{
    internal static class SqliteConnectionSideLogging
    {
        static Func<SqliteConnection, SqliteTransaction> _directTransactionAccessor;
        static readonly ConditionalWeakTable<SqliteTransaction, TransactionTagID> _transactionTags = new ConditionalWeakTable<SqliteTransaction, TransactionTagID>();
        static readonly ConditionalWeakTable<SqliteConnection, SqliteTransaction> _currentTransaction = new ConditionalWeakTable<SqliteConnection, SqliteTransaction>();
        static object _directTransactionAccessor_L = new object();
        static readonly ConditionalWeakTable<SqliteConnection, SideLogger> _sideLoggers = new ConditionalWeakTable<SqliteConnection, SideLogger>();
        private class SideLogger
        {
            readonly Action<string> _logger;
            public SideLogger(Action<string> logger)
            {
                _logger = logger;
            }
            public void Log(string str)
            {
                _logger(str);
            }
        }

        public class TransactionTagID
        {
            /// <summary>
            /// The first dash-separated group of a new GUID's text, which is eight hex characters:
            /// short enough for log lines, but it carries less randomness than the full GUID.
            /// </summary>
            public string TransactionID { get; } = Guid.NewGuid().ToString().Split('-')[0];

            public DateTime FirstTaggedAt { get; } = DateTime.UtcNow;

            public override string ToString()
            {
                return $"{TransactionID} (First tagged at {FirstTaggedAt})";
            }
        }

        /// <summary>
        /// Returns the stored tag if the transaction already has one, and otherwise creates and
        /// stores a new one. When read is true the call only looks up, so an untagged transaction
        /// yields null. A null transaction also yields null.
        /// </summary>
        public static TransactionTagID TagTransaction(this SqliteTransaction trans, bool read = false)
        {
            if (trans == null)
            {
                return null;
            }
            if (_transactionTags.TryGetValue(trans, out var tag))
            {
                return tag;
            }
            if (read)
            {
                return null;
            }
            var tagNew = new TransactionTagID();
            _transactionTags.Add(trans, tagNew);
            return tagNew;
        }

        /// <summary>
        /// Stores trans only when nothing is recorded for the connection yet. A second call before
        /// SetNoTransaction keeps the first transaction and ignores the new one.
        /// </summary>
        public static void SetTransaction(this SqliteConnection conn, SqliteTransaction trans)
        {
            if (!_currentTransaction.TryGetValue(conn, out _))
            {
                _currentTransaction.Add(conn, trans);
            }
        }

        public static void SetNoTransaction(this SqliteConnection conn)
        {
            _currentTransaction.Remove(conn);
        }

        internal static SqliteTransaction GetDirectTransactionFromConnection(SqliteConnection conn)
        {
            // Reflection lookup of the non-public "Transaction" property runs once and is
            // cached. If the library renames that property, propInfo is null and the first call
            // throws.
            return LazyInitializer.EnsureInitialized(ref _directTransactionAccessor, ref _directTransactionAccessor_L, () =>
            {
                var connType = typeof(SqliteConnection);
                var propInfo = connType.GetProperty("Transaction", BindingFlags.Instance | BindingFlags.NonPublic);
                return cx => (SqliteTransaction)propInfo.GetValue(cx);
            })(conn);
        }

        public static SqliteTransaction GetCurrentTransaction(this SqliteConnection conn)
        {
            var dt = GetDirectTransactionFromConnection(conn);
            if (dt != null)
            {
                return dt;
            }
            if (_currentTransaction.TryGetValue(conn, out var trans))
            {
                return trans;
            }
            return null;
        }

        /// <summary>
        /// Returns both sources with neither preferred, so callers can see when the connection's
        /// own transaction and the remembered one differ or one of them is missing.
        /// </summary>
        public static (SqliteTransaction dt, SqliteTransaction sl) GetCurrentTransactionDetailed(this SqliteConnection conn)
        {
            var dt = GetDirectTransactionFromConnection(conn);
            SqliteTransaction sl = null;
            if (_currentTransaction.TryGetValue(conn, out var trans))
            {
                sl = trans;
            }
            return (dt, sl);
        }

        /// <summary>
        /// The first logger registered for a connection wins, and later calls for that connection
        /// are ignored.
        /// </summary>
        public static void SetLogger(this SqliteConnection conn, Action<string> logger)
        {
            if (!_sideLoggers.TryGetValue(conn, out _))
            {
                _sideLoggers.Add(conn, new SideLogger(logger));
            }
        }

        /// <summary>
        /// Does nothing when no logger has been set for the connection.
        /// </summary>
        public static void SideLog(this SqliteConnection conn, string log)
        {
            if (_sideLoggers.TryGetValue(conn, out var logger))
            {
                logger.Log(log);
            }
        }
    }
}
