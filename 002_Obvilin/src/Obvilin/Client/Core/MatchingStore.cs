/*
 * Keeps a per-detector SQLite cache of rule matches and successes seen per IP address. It also
 * records which rules have finished backfill, which rule is currently triggered for which IP, and
 * a small key/value state table. One lazily opened connection, forced open by the constructor,
 * creates the schema the first time the file is missing. CachedRuleMatchesTables holds one
 * metadata row per IP, rule and match hash and leads, by a naming rule, to a per-rule-and-hash
 * table of individual matches; CachedSuccessTables is mirrored in memory and holds the latest
 * success per IP. Writers take batches ordered latest first, insert them in a transaction and then
 * move the metadata's latest timestamp forward, while readers use that metadata to tell whether
 * any data exists and to drop matches older than the last success; invalidation, pardon and expiry
 * methods delete across these tables and report affected IPs through a change tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Obvilin.ClientCommon;
using Obvilin.Client;

using System.Diagnostics;
using System.Data;
using System.Data.SQLite;
using Obvilin.ClientCommon.Core;
using System.Collections;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Collections.Immutable;


namespace Obvilin.Client.Core
{
    /// <summary>
    /// Each instance owns one SQLite connection plus in-memory caches: known table names, per-IP
    /// success metadata and shared state. These are filled once at construction and afterwards
    /// changed only by this class's own methods, so every write to the matching tables is expected
    /// to go through an instance.
    /// </summary>
    public class MatchingStore
    {
        public const bool UsesSQLite = true;

        /// <summary>
        /// Used to name the database file, through DetectorType and RuleCriteriaFields.
        /// GenerateBaseTablesScript also receives it, but builds its scripts from constants alone.
        /// </summary>
        private readonly IDetectorInfoAdapterGeneric _detectorInfoAdapter;

        private const Boolean ignoreExecutionPlan = true;
        /// <summary>
        /// ExecuteWithActualExecutionPlan returns this string as the plan text for every query, so
        /// DataTableAndExecutionPlan.Xplan always holds it.
        /// </summary>
        private const String ignoredExecutionPlan = "_";

        /// <summary>
        /// Metadata table with one row per (IP, RuleID, MatchHash). Its row tells readers that a
        /// per-rule match table holds data for that IP and stores the latest timestamp and
        /// observation id written there.
        /// </summary>
        private const String _tableCachedRuleMatchesTablesName = "CachedRuleMatchesTables";
        /// <summary>
        /// Columns declared INTEGER PRIMARY KEY are read back with Field&lt;Int64&gt; elsewhere in
        /// this class, while INT columns are read with Field&lt;Int32&gt;. Field&lt;T&gt; casts, so
        /// any change to a column type must be matched in those reads.
        /// </summary>
        private const String _tableCachedRuleMatchesTables_fieldID = "ID";            // INTEGER
        private const String _tableCachedRuleMatchesTables_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedRuleMatchesTables_fieldIPAddress = "IP";   // string
        private const String _tableCachedRuleMatchesTables_fieldIPAddress_type = "TEXT NOT NULL";
        private const String _tableCachedRuleMatchesTables_fieldRuleID = "RuleID";  // Guid
        private const String _tableCachedRuleMatchesTables_fieldRuleID_type = "TEXT NOT NULL";
        private const String _tableCachedRuleMatchesTables_fieldMatchHash = "MatchHash";  // string
        private const String _tableCachedRuleMatchesTables_fieldMatchHash_type = "TEXT NOT NULL";
        /// <summary>
        /// With the connection string's Ticks format, DATETIME values are stored as tick counts.
        /// The &gt;=, &lt; and &lt;= comparisons in the queries below therefore compare in time
        /// order.
        /// </summary>
        private const String _tableCachedRuleMatchesTables_fieldLatestTimestamp = "LatestUTCTimestamp";  // DateTime
        private const String _tableCachedRuleMatchesTables_fieldLatestTimestamp_type = "DATETIME NOT NULL";
        private const String _tableCachedRuleMatchesTables_fieldLatestObservationID = "LatestObservationID";  // int
        private const String _tableCachedRuleMatchesTables_fieldLatestObservationID_type = "INT NOT NULL";

        /// <summary>
        /// Expands to "CREATE TABLE CachedRuleMatchesTables (ID INTEGER PRIMARY KEY, IP TEXT NOT
        /// NULL, RuleID TEXT NOT NULL, MatchHash TEXT NOT NULL, LatestUTCTimestamp DATETIME NOT
        /// NULL, LatestObservationID INT NOT NULL);". No column is unique, so the code must check
        /// for an existing row before inserting.
        /// </summary>
        private const String _tableCachedRuleMatchesTables_Create =
          "CREATE TABLE " + _tableCachedRuleMatchesTablesName + " (" +
            _tableCachedRuleMatchesTables_fieldID + " " + _tableCachedRuleMatchesTables_fieldID_type +
            ", " + _tableCachedRuleMatchesTables_fieldIPAddress + " " + _tableCachedRuleMatchesTables_fieldIPAddress_type +
            ", " + _tableCachedRuleMatchesTables_fieldRuleID + " " + _tableCachedRuleMatchesTables_fieldRuleID_type +
            ", " + _tableCachedRuleMatchesTables_fieldMatchHash + " " + _tableCachedRuleMatchesTables_fieldMatchHash_type +
            ", " + _tableCachedRuleMatchesTables_fieldLatestTimestamp + " " + _tableCachedRuleMatchesTables_fieldLatestTimestamp_type +
            ", " + _tableCachedRuleMatchesTables_fieldLatestObservationID + " " + _tableCachedRuleMatchesTables_fieldLatestObservationID_type + ");";

        /// <summary>
        /// Composite index on (IP, RuleID, MatchHash). It serves the three-column lookups used when
        /// reading and writing matches. Because IP is the leading column, it can also serve the
        /// IP-only lookup in RemoveMatchesForIPAddresses.
        /// </summary>
        private const String _tableCachedRuleMatchesTables_CreateIndex =
          "CREATE INDEX IX_" + _tableCachedRuleMatchesTablesName + "_" + _tableCachedRuleMatchesTables_fieldIPAddress +
          "_" + _tableCachedRuleMatchesTables_fieldRuleID +
          "_" + _tableCachedRuleMatchesTables_fieldMatchHash + " ON " + _tableCachedRuleMatchesTablesName +
          " (" + _tableCachedRuleMatchesTables_fieldIPAddress +
            ", " + _tableCachedRuleMatchesTables_fieldRuleID +
            ", " + _tableCachedRuleMatchesTables_fieldMatchHash + ");";

        private static readonly String _tableCachedRuleMatchesTables_UpdateMatchHashTimestampObsIDWhereRuleIDIPAddress =
            "UPDATE CachedRuleMatchesTables SET " + TableFieldSetClauses(
                _tableCachedRuleMatchesTables_fieldMatchHash,
                _tableCachedRuleMatchesTables_fieldLatestTimestamp,
                _tableCachedRuleMatchesTables_fieldLatestObservationID) + "  WHERE " + TableFieldWhereClauses(
                _tableCachedRuleMatchesTables_fieldRuleID,
                _tableCachedRuleMatchesTables_fieldIPAddress,
                _tableCachedRuleMatchesTables_fieldMatchHash) +
            ";";

        private static readonly String _tableCachedRuleMatchesTables_Insert =
            "INSERT INTO " + _tableCachedRuleMatchesTablesName + " (" + TableFieldNames(
                _tableCachedRuleMatchesTables_fieldIPAddress,
                _tableCachedRuleMatchesTables_fieldRuleID,
                _tableCachedRuleMatchesTables_fieldMatchHash,
                _tableCachedRuleMatchesTables_fieldLatestTimestamp,
                _tableCachedRuleMatchesTables_fieldLatestObservationID) + ") VALUES (" + TableFieldParameterNames(
                _tableCachedRuleMatchesTables_fieldIPAddress,
                _tableCachedRuleMatchesTables_fieldRuleID,
                _tableCachedRuleMatchesTables_fieldMatchHash,
                _tableCachedRuleMatchesTables_fieldLatestTimestamp,
                _tableCachedRuleMatchesTables_fieldLatestObservationID) + ");";

        /// <summary>
        /// The column order ID, IP, RuleID, MatchHash, LatestUTCTimestamp, LatestObservationID is
        /// fixed here. Callers append " WHERE ..." clauses and read the columns by name through
        /// DataRow.Field.
        /// </summary>
        private static readonly String _tableCachedRuleMatchesTables_SelectPrefix =
            "SELECT " + TableFieldNames(
                _tableCachedRuleMatchesTables_fieldID,
                _tableCachedRuleMatchesTables_fieldIPAddress,
                _tableCachedRuleMatchesTables_fieldRuleID,
                _tableCachedRuleMatchesTables_fieldMatchHash,
                _tableCachedRuleMatchesTables_fieldLatestTimestamp,
                _tableCachedRuleMatchesTables_fieldLatestObservationID) +
            " FROM  " + _tableCachedRuleMatchesTablesName;


        /// <summary>
        /// Columns of each per-rule-and-hash match table, named by
        /// MakeTableCachedRuleMatchesRuleName. These tables have no rule or hash column, since the
        /// table name carries both. The IP is stored in its IPInterning.ToString85 form, not as the
        /// plain string used in the metadata tables.
        /// </summary>
        private const String _tableCachedRuleMatchesRule_fieldID = "ID";            // INTEGER
        private const String _tableCachedRuleMatchesRule_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedRuleMatchesRule_fieldTimestamp = "UTCTimestamp";  // DateTime
        private const String _tableCachedRuleMatchesRule_fieldTimestamp_type = "DATETIME NOT NULL";
        private const String _tableCachedRuleMatchesRule_fieldObservationID = "ObservationID";  // int
        private const String _tableCachedRuleMatchesRule_fieldObservationID_type = "INT NOT NULL";
        private const String _tableCachedRuleMatchesRule_fieldIPAddressAscii85 = "IPAddressAscii85";   // string
        private const String _tableCachedRuleMatchesRule_fieldIPAddressAscii85_type = "TEXT NOT NULL";

        private static readonly String[] _tableCachedRuleMatchesRule_fieldsForInsert =
            {
                _tableCachedRuleMatchesRule_fieldTimestamp,
                _tableCachedRuleMatchesRule_fieldObservationID,
                _tableCachedRuleMatchesRule_fieldIPAddressAscii85
            };


        /// <summary>
        /// One shared table for all success observations. Rows for different IPs are told apart
        /// only by IPAddressAscii85, and ClearOutOldMatchedAndSuccessesBefore trims the table by
        /// timestamp.
        /// </summary>
        private const String _tableCachedSuccessName = "CachedSuccess";
        private const String _tableCachedSuccess_fieldID = "ID";            // INTEGER
        private const String _tableCachedSuccess_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedSuccess_fieldTimestamp = "UTCTimestamp";  // DateTime
        private const String _tableCachedSuccess_fieldTimestamp_type = "DATETIME NOT NULL";
        private const String _tableCachedSuccess_fieldObservationID = "ObservationID";  // int
        private const String _tableCachedSuccess_fieldObservationID_type = "INT NOT NULL";
        private const String _tableCachedSuccess_fieldIPAddressAscii85 = "IPAddressAscii85";   // string
        private const String _tableCachedSuccess_fieldIPAddressAscii85_type = "TEXT NOT NULL";

        /// <summary>
        /// Same column layout as the per-rule match tables, but this table gets no index. Deletes
        /// by timestamp therefore scan the whole table.
        /// </summary>
        private const String _tableCachedSuccess_Create =
          "CREATE TABLE " + _tableCachedSuccessName + " (" +
            _tableCachedSuccess_fieldID + " " + _tableCachedSuccess_fieldID_type +
            ", " + _tableCachedSuccess_fieldTimestamp + " " + _tableCachedSuccess_fieldTimestamp_type +
            ", " + _tableCachedSuccess_fieldObservationID + " " + _tableCachedSuccess_fieldObservationID_type +
            ", " + _tableCachedSuccess_fieldIPAddressAscii85 + " " + _tableCachedSuccess_fieldIPAddressAscii85_type + ");";

        /// <summary>
        /// Used with TableInsertStatement in AddCachedSuccesses. The parameter names there must be
        /// "@" plus each of these names.
        /// </summary>
        private static readonly string[] _tableCachedSuccess_fieldsForInsert =
        {
            _tableCachedSuccess_fieldTimestamp,
            _tableCachedSuccess_fieldObservationID,
            _tableCachedSuccess_fieldIPAddressAscii85
        };


        /// <summary>
        /// Holds one row per IP that has ever had a success, with the latest success timestamp and
        /// observation id. The constructor loads it into _ipsWithCachedSuccessTable, keyed by the
        /// IP column, and AddCachedSuccesses keeps the two in step.
        /// </summary>
        private const String _tableCachedSuccessTablesName = "CachedSuccessTables";
        private const String _tableCachedSuccessTables_fieldID = "ID";            // INTEGER
        private const String _tableCachedSuccessTables_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedSuccessTables_fieldIPAddress = "IP";   // string
        private const String _tableCachedSuccessTables_fieldIPAddress_type = "TEXT NOT NULL";
        private const String _tableCachedSuccessTables_fieldLatestTimestamp = "LatestUTCTimestamp";  // DateTime
        private const String _tableCachedSuccessTables_fieldLatestTimestamp_type = "DATETIME NOT NULL";
        private const String _tableCachedSuccessTables_fieldLatestObservationID = "LatestObservationID";  // int
        private const String _tableCachedSuccessTables_fieldLatestObservationID_type = "INT NOT NULL";

        private const String _tableCachedSuccessTables_Create =
          "CREATE TABLE " + _tableCachedSuccessTablesName + " (" +
            _tableCachedSuccessTables_fieldID + " " + _tableCachedSuccessTables_fieldID_type +
            ", " + _tableCachedSuccessTables_fieldIPAddress + " " + _tableCachedSuccessTables_fieldIPAddress_type +
            ", " + _tableCachedSuccessTables_fieldLatestTimestamp + " " + _tableCachedSuccessTables_fieldLatestTimestamp_type +
            ", " + _tableCachedSuccessTables_fieldLatestObservationID + " " + _tableCachedSuccessTables_fieldLatestObservationID_type +
          ");";


        private static readonly String _tableCachedSuccessTables_UpdateLatestWhereIP =
            "UPDATE CachedSuccessTables SET " + TableFieldSetClauses(
                _tableCachedSuccessTables_fieldLatestTimestamp,
                _tableCachedSuccessTables_fieldLatestObservationID) + "  WHERE " + TableFieldWhereClauses(
                _tableCachedSuccessTables_fieldIPAddress) +
            ";";

        private static readonly String _tableCachedSuccessTables_Insert =
            "INSERT INTO " + _tableCachedSuccessTablesName + " (" + TableFieldNames(
                _tableCachedSuccessTables_fieldIPAddress,
                _tableCachedSuccessTables_fieldLatestTimestamp,
                _tableCachedSuccessTables_fieldLatestObservationID) + ") VALUES (" + TableFieldParameterNames(
                _tableCachedSuccessTables_fieldIPAddress,
                _tableCachedSuccessTables_fieldLatestTimestamp,
                _tableCachedSuccessTables_fieldLatestObservationID) + ");";

        /// <summary>
        /// InitTablesKnowledge reads this select by ordinal, where 1 = IP, 2 = LatestUTCTimestamp
        /// and 3 = LatestObservationID. Reordering these fields would break that reader.
        /// </summary>
        private static readonly String _tableCachedSuccessTables_SelectPrefix =
            "SELECT " + TableFieldNames(
                _tableCachedSuccessTables_fieldID,
                _tableCachedSuccessTables_fieldIPAddress,
                _tableCachedSuccessTables_fieldLatestTimestamp,
                _tableCachedSuccessTables_fieldLatestObservationID) +
            " FROM  " + _tableCachedSuccessTablesName;


        /// <summary>
        /// Process-wide registry that links a SQL trigger to .NET code. A trigger calls
        /// sp_note_changed(name, value), NoteChangedFunction forwards the call to Notify, and
        /// Notify runs whatever callback is registered under that name. Registration, firing and
        /// cleanup are paired through RegisteredListener.
        /// </summary>
        public static class NoteChangedCentral
        {
            /// <summary>
            /// Guards _noteChangedListener, because registration, removal and lookup may happen on
            /// different threads.
            /// </summary>
            private static readonly object _noteChangedListener_L = new object();
            private static Dictionary<String, Action<String>> _noteChangedListener =
                new Dictionary<string, Action<string>>();

            /// <summary>
            /// Registering a name that already exists replaces the earlier callback rather than
            /// adding a second one.
            /// </summary>
            public static void RegisterListener(String listenerName, Action<String> when)
            {
                lock (_noteChangedListener_L)
                {
                    _noteChangedListener[listenerName] = when;
                }
            }
            /// <summary>
            /// Creates a uniquely named AFTER DELETE trigger on tableName that reports
            /// old.columnName for each deleted row into a fresh HashSet. The caller must run its
            /// DELETE on the same connection after this call, because sp_note_changed is bound per
            /// connection in BindFunctions. It must then call GetResults to drop the trigger and
            /// collect the values.
            /// </summary>
            public static RegisteredListener RegisterListenerAndSetUpTriggerHashSet(SQLiteConnection db, String tableName, String columnName)
            {
                // "nc" plus a hyphen-free Guid gives a name that starts with a letter and contains
                // only hex digits. It is therefore a valid unquoted SQL identifier and will not
                // clash with another listener.
                var name = "nc" + System.Guid.NewGuid().ToString().Replace("-", "");
                var results = new HashSet<String>();
                RegisterListener(name, (value) => results.Add(value));
                // For tableName CachedSuccess and columnName IPAddressAscii85, the trigger body
                // runs "SELECT sp_note_changed('nc…', old.IPAddressAscii85);" once per deleted
                // row. The HashSet then ends up with each distinct deleted value once.
                var createTriggerCommandText =
                  "CREATE TRIGGER " + name + "\r\n" +
                  "  AFTER DELETE ON " + tableName + "\r\n" +
                  "  FOR EACH ROW\r\n" +
                  "BEGIN\r\n" +
                  "  SELECT sp_note_changed('" + name + "', old." + columnName + ");\r\n" +
                  "END;";
                var createTriggerCommand = db.CreateCommand();
                createTriggerCommand.CommandText = createTriggerCommandText;
                createTriggerCommand.ExecuteNonQuery();
                return new RegisteredListener(name, results);
            }
            public static void UnregisterListener(String listenerName)
            {
                lock (_noteChangedListener_L)
                {
                    _noteChangedListener.Remove(listenerName);
                }
            }
            /// <summary>
            /// The callback is looked up under the lock but called outside it. A callback can
            /// therefore register or unregister listeners without deadlocking. An unknown name, for
            /// example one whose listener has already been removed, is silently ignored.
            /// </summary>
            public static void Notify(String listenerName, String value)
            {
                Action<String> when = null;
                lock (_noteChangedListener_L)
                {
                    _noteChangedListener.TryGetValue(listenerName, out when);
                }
                if (when != null)
                {
                    when(value);
                }
            }
            /// <summary>
            /// Handle returned to the caller that set up the trigger. It keeps the listener name,
            /// which is also the trigger name, and the set that the callback fills.
            /// </summary>
            public class RegisteredListener
            {
                private String _listenerName;
                private HashSet<String> _results;
                public RegisteredListener(String listenerName, HashSet<String> results)
                {
                    _listenerName = listenerName;
                    _results = results;
                }
                /// <summary>
                /// Unregisters the callback first and then drops the trigger. After this call no
                /// further deletes on the table reach the set. The returned set is the same
                /// instance the callback was adding to, not a copy.
                /// </summary>
                public HashSet<String> GetResults(SQLiteConnection db)
                {
                    MatchingStore.NoteChangedCentral.UnregisterListener(_listenerName);
                    var dropTriggerCommandText =
                        "DROP TRIGGER IF EXISTS " + _listenerName + ";";
                    var dropTriggerCommand = db.CreateCommand();
                    dropTriggerCommand.CommandText = dropTriggerCommandText;
                    dropTriggerCommand.ExecuteNonQuery();
                    return _results;
                }
            }
        }

        /// <summary>
        /// Scalar SQL function registered as sp_note_changed with two arguments. It only passes the
        /// call on to NoteChangedCentral.Notify.
        /// </summary>
        public class NoteChangedFunction : SQLiteFunctionEx
        {
            public override object Invoke(object[] args)
            {
                // The "as" casts turn non-text SQL values into null. A numeric column handed to
                // the trigger would therefore arrive in the callback as null.
                var listenerName = args[0] as String;
                var changed = args[1] as String;
            
                NoteChangedCentral.Notify(listenerName, changed);

                // The return value becomes the SELECT result inside the trigger body, which
                // nothing reads.
                return null;
            }
        }

        /// <summary>
        /// Immutable pair of a success's UTC timestamp and observation id. AddCachedSuccesses takes
        /// a list of these.
        /// </summary>
        public class CachedSuccess
        {
            private DateTime _timestampUTC;
            private int _observationID;

            public DateTime TimestampUTC { get { return _timestampUTC; } }
            public int ObservationID { get { return _observationID; } }

            public CachedSuccess(DateTime timestampUTC, int observationID)
            {
                _timestampUTC = timestampUTC;
                _observationID = observationID;
            }
        }

        /// <summary>
        /// Immutable pair of a rule match's UTC timestamp and observation id. It is used both as
        /// input to AddCachedRuleMatches and as the result rows of the GetCachedRuleMatches
        /// methods.
        /// </summary>
        public class CachedRuleMatches
        {
            private DateTime _timestampUTC;
            private int _observationID;

            public DateTime TimestampUTC { get { return _timestampUTC; } }
            public int ObservationID { get { return _observationID; } }

            public CachedRuleMatches(DateTime timestampUTC, int observationID)
            {
                _timestampUTC = timestampUTC;
                _observationID = observationID;
            }
        }


        /// <summary>
        /// _logCommands is not consulted by LogCommandText. Only _logCommandsIncludingBatch affects
        /// it, and only for calls marked isBatch.
        /// </summary>
        private const Boolean _logCommands = true;
        private const Boolean _logCommandsIncludingBatch = false;

        /// <summary>
        /// Holds rule ids whose backfill has completed. StoreRuleIDsCompletedBackfill may insert
        /// the same id more than once, since RuleID is not unique. The readers and deleters handle
        /// that: GetRuleIDsNeedingBackfill treats any row as "done", and the deletes remove all
        /// rows for an id.
        /// </summary>
        private const String _tableCachedRulesName = "CachedRules";
        private const String _tableCachedRules_fieldID = "ID";            // INTEGER
        private const String _tableCachedRules_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedRules_fieldRuleID = "RuleID";  // Guid
        private const String _tableCachedRules_fieldRuleID_type = "TEXT NOT NULL";

        private const String _tableCachedRules_Create =
          "CREATE TABLE " + _tableCachedRulesName + " (" +
            _tableCachedRules_fieldID + " " + _tableCachedRules_fieldID_type +
            ", " + _tableCachedRules_fieldRuleID + " " + _tableCachedRules_fieldRuleID_type + ");";

        private static readonly String _tableCachedRules_Insert =
            "INSERT INTO " + _tableCachedRulesName + " (" + TableFieldNames(
                _tableCachedRules_fieldRuleID) + ") VALUES (" + TableFieldParameterNames(
                _tableCachedRules_fieldRuleID) + ");";

        /// <summary>
        /// Callers append " WHERE RuleID IN (...)"; see GetRuleIDsNeedingBackfill.
        /// </summary>
        private static readonly String _tableCachedRules_SelectPrefix =
            "SELECT " + TableFieldNames(
                _tableCachedRules_fieldID,
                _tableCachedRules_fieldRuleID) +
            " FROM  " + _tableCachedRulesName;



        /// <summary>
        /// One row per currently triggered rule for an IP, with an expiry time. UpdateRuleTriggered
        /// deletes every row for the IP before it inserts, so rows written through it leave at most
        /// one entry per IP.
        /// </summary>
        private const String _tableCachedRuleTriggeredName = "CachedRuleTriggered";
        private const String _tableCachedRuleTriggered_fieldID = "ID";            // INTEGER
        private const String _tableCachedRuleTriggered_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableCachedRuleTriggered_fieldRuleID = "RuleID";  // Guid
        private const String _tableCachedRuleTriggered_fieldRuleID_type = "TEXT NOT NULL";
        private const String _tableCachedRuleTriggered_fieldMatchHash = "MatchHash";  // string
        private const String _tableCachedRuleTriggered_fieldMatchHash_type = "TEXT NOT NULL";
        private const String _tableCachedRuleTriggered_fieldIPAddress = "IP";   // string
        private const String _tableCachedRuleTriggered_fieldIPAddress_type = "TEXT NOT NULL";
        private const String _tableCachedRuleTriggered_fieldTimestamp = "UTCTimestamp";  // DateTime
        private const String _tableCachedRuleTriggered_fieldTimestamp_type = "DATETIME NOT NULL";
        private const String _tableCachedRuleTriggered_fieldExpirationTimestamp = "ExpirationUTCTimestamp";  // DateTime
        private const String _tableCachedRuleTriggered_fieldExpirationTimestamp_type = "DATETIME NOT NULL";
        /// <summary>
        /// Holds the JSON written by ObservationInfoModel.ToOptimizedJSON and read back by
        /// TryParseOptimizedJSON.
        /// </summary>
        private const String _tableCachedRuleTriggered_fieldObservationInfo = "ObservationInfo";
        private const String _tableCachedRuleTriggered_fieldObservationInfo_type = "TEXT NOT NULL";

        private const String _tableCachedRuleTriggered_Create =
          "CREATE TABLE " + _tableCachedRuleTriggeredName + " (" +
            _tableCachedRuleTriggered_fieldID + " " + _tableCachedRuleTriggered_fieldID_type +
            ", " + _tableCachedRuleTriggered_fieldRuleID + " " + _tableCachedRuleTriggered_fieldRuleID_type +
            ", " + _tableCachedRuleTriggered_fieldMatchHash + " " + _tableCachedRuleTriggered_fieldMatchHash_type +
            ", " + _tableCachedRuleTriggered_fieldIPAddress + " " + _tableCachedRuleTriggered_fieldIPAddress_type +
            ", " + _tableCachedRuleTriggered_fieldTimestamp + " " + _tableCachedRuleTriggered_fieldTimestamp_type +
            ", " + _tableCachedRuleTriggered_fieldExpirationTimestamp + " " + _tableCachedRuleTriggered_fieldExpirationTimestamp_type +
            ", " + _tableCachedRuleTriggered_fieldObservationInfo + " " + _tableCachedRuleTriggered_fieldObservationInfo_type + ")";

        private static readonly String _tableCachedRuleTriggered_Insert =
            "INSERT INTO " + _tableCachedRuleTriggeredName + " (" + TableFieldNames(
                _tableCachedRuleTriggered_fieldRuleID,
                _tableCachedRuleTriggered_fieldMatchHash,
                _tableCachedRuleTriggered_fieldIPAddress,
                _tableCachedRuleTriggered_fieldTimestamp,
                _tableCachedRuleTriggered_fieldExpirationTimestamp,
                _tableCachedRuleTriggered_fieldObservationInfo) + ") VALUES (" + TableFieldParameterNames(
                _tableCachedRuleTriggered_fieldRuleID,
                _tableCachedRuleTriggered_fieldMatchHash,
                _tableCachedRuleTriggered_fieldIPAddress,
                _tableCachedRuleTriggered_fieldTimestamp,
                _tableCachedRuleTriggered_fieldExpirationTimestamp,
                _tableCachedRuleTriggered_fieldObservationInfo) + ");";

        /// <summary>
        /// The column order includes ID first. GetAllRuleTriggered reads ID with Field&lt;Int64&gt;
        /// and the other columns by name.
        /// </summary>
        private static readonly String _tableCachedRuleTriggered_SelectPrefix =
            "SELECT " + TableFieldNames(
                _tableCachedRuleTriggered_fieldID,
                _tableCachedRuleTriggered_fieldRuleID,
                _tableCachedRuleTriggered_fieldMatchHash,
                _tableCachedRuleTriggered_fieldIPAddress,
                _tableCachedRuleTriggered_fieldTimestamp,
                _tableCachedRuleTriggered_fieldExpirationTimestamp,
                _tableCachedRuleTriggered_fieldObservationInfo) +
            " FROM  " + _tableCachedRuleTriggeredName;



        /// <summary>
        /// Simple key/value store. Keys are not unique in the schema. Default rows are inserted
        /// once, when the database file is created.
        /// </summary>
        private const String _tableSharedStateName = "SharedState";
        private const String _tableSharedState_fieldID = "ID";            // INTEGER
        private const String _tableSharedState_fieldID_type = "INTEGER PRIMARY KEY";
        private const String _tableSharedState_fieldKey = "StateKey";
        private const String _tableSharedState_fieldKey_type = "TEXT NOT NULL";
        private const String _tableSharedState_fieldValue = "StateValue";
        private const String _tableSharedState_fieldValue_type = "TEXT NOT NULL";

        private const String _tableSharedState_Create =
            "CREATE TABLE " + _tableSharedStateName + " (" +
            _tableSharedState_fieldID + " " + _tableSharedState_fieldID_type +
            ", " + _tableSharedState_fieldKey + " " + _tableSharedState_fieldKey_type +
            ", " + _tableSharedState_fieldValue + " " + _tableSharedState_fieldValue_type + ");";

        private static readonly String _tableSharedState_Insert =
            "INSERT INTO " + _tableSharedStateName + " (" + TableFieldNames(
                _tableSharedState_fieldKey,
                _tableSharedState_fieldValue) + ") VALUES (" + TableFieldParameterNames(
                _tableSharedState_fieldKey,
                _tableSharedState_fieldValue) + ");";

        /// <summary>
        /// UPDATE only, with no insert fallback. A key is stored in the file only if
        /// GetSharedStateInsertDefaultValues inserted it when the database was created.
        /// </summary>
        private static readonly String _tableSharedState_Update =
            "UPDATE SharedState SET " + TableFieldSetClauses(
                _tableSharedState_fieldValue) + "  WHERE " + TableFieldWhereClauses(
                _tableSharedState_fieldKey) +
            ";";

        private static readonly String _tableSharedState_SelectPrefix =
            "SELECT " + TableFieldNames(
                _tableSharedState_fieldKey,
                _tableSharedState_fieldValue) +
            " FROM  " + _tableSharedStateName;


        /// <summary>
        /// Database files go in this subfolder under the base path passed to the constructor.
        /// </summary>
        private const string dbFolderName = "matching-db";
        private const string _ext = "sqlite";

        private readonly String _databaseName;
        private readonly string _connectionString;
        /// <summary>
        /// Created on first access, which the constructor forces. The same connection is shared by
        /// every method and is never disposed by this class.
        /// </summary>
        private readonly Lazy<SQLiteConnection> _connection;
        private readonly string _basePathWithoutDBFolder;
        private readonly string _basePathWithDBFolder;
        /// <summary>
        /// In-memory copy of CachedSuccessTables: IP string to (latest timestamp, latest
        /// observation id). AddCachedSuccesses uses it to decide between inserting and updating the
        /// metadata row. GetCachedRuleMatchesOrderedTimestampDescending checks it before querying
        /// for a last success.
        /// </summary>
        private readonly Dictionary<string, Tuple<DateTime, int>> _ipsWithCachedSuccessTable =
            new Dictionary<string, Tuple<DateTime, int>>();
        /// <summary>
        /// Loaded once by InitTablesKnowledge. GetSharedState reads only from here, and
        /// SetSharedState writes here before writing to the database.
        /// </summary>
        private Dictionary<string, string> _sharedStateCache = null;

        private Dictionary<string, string> _cachedExecutionPlans = null;

        /// <summary>
        /// Names of all tables in the file, loaded at start-up and then changed by TableCreated and
        /// TableNoLongerExists. The HashSet uses the default comparer, so names must match exactly,
        /// case included.
        /// </summary>
        private HashSet<String> _existingTableNames;


        /// <summary>
        /// Builds a short fingerprint of the detector's extra-field layout so that each distinct
        /// layout gets its own database file. For fields (Boolean "a", String "b") the input string
        /// is "b=a;s=b;". Field types not listed in the switch give "?". The string is passed to
        /// MD.GetMD5Hash and cut to its first 8 characters. Order matters, so the same fields
        /// listed in another order give another file.
        /// </summary>
        private static string GenerateThumbprint(IEnumerable<DetectorExtraFieldInfo> extraFields)
        {
            var thumbprintStr = "";
            foreach (var f in extraFields)
            {
                String typecode = "?";
                switch (f.Type)
                {
                    case DetectorExtraFieldType.Boolean: typecode = "b"; break;
                    case DetectorExtraFieldType.String: typecode = "s"; break;
                    case DetectorExtraFieldType.Int32: typecode = "i"; break;
                    case DetectorExtraFieldType.Double: typecode = "d"; break;
                    case DetectorExtraFieldType.MultiString: typecode = "ms"; break;
                    case DetectorExtraFieldType.MultiInt: typecode = "mi"; break;
                }
                thumbprintStr += typecode + "=" + f.Name + ";";
            }
            // Substring(0, 8) requires the helper to return at least 8 characters.
            return MD.GetMD5Hash(thumbprintStr).Substring(0, 8);
        }


        /// <summary>
        /// The constructor does the I/O: it makes the folder, picks the file name and opens the
        /// connection through InitTablesKnowledge. That may create the file and its schema, so a
        /// constructed instance already has a working connection and loaded caches.
        /// </summary>
        public MatchingStore(
            IDetectorInfoAdapterGeneric detectorInfoAdapter,
            string basePathWithoutDBFolder)
        {
            _detectorInfoAdapter = detectorInfoAdapter;
            _basePathWithoutDBFolder = basePathWithoutDBFolder;

            _basePathWithDBFolder = Path.Combine(_basePathWithoutDBFolder, dbFolderName);
            // The subfolder is created only when the base folder already exists. If the base
            // folder is missing, nothing is created here, and opening the connection later will
            // depend on the path being usable.
            if (Directory.Exists(_basePathWithoutDBFolder) && !Directory.Exists(_basePathWithDBFolder))
            {
                Directory.CreateDirectory(_basePathWithDBFolder);
            }

            // The path has the form <base>/matching-db/<DetectorType>_<8-char thumbprint>.sqlite,
            // built by GetFilename.
            _databaseName = GetFilename(_basePathWithDBFolder, detectorInfoAdapter);

            // DateTimeKind Utc and the Ticks format apply to every DATETIME column. Values are
            // written as tick counts and read back as UTC DateTime, which all timestamp
            // comparisons in SQL depend on.
            _connectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = _databaseName,
                DateTimeKind = DateTimeKind.Utc,
                DateTimeFormat = SQLiteDateFormats.Ticks,
                // look here for details of busy timeout behavior:
                // https://www.sqlite.org/cvstrac/wiki?p=DatabaseIsLocked
                DefaultTimeout = 10000 // 10 seconds
            }.ToString();
            // MakeConnection runs once, on the first access of _connection.Value, and its result
            // is reused after that.
            _connection = new Lazy<SQLiteConnection>(MakeConnection);

            // Calling this here forces the lazy connection open. Schema creation, default
            // shared-state rows and the in-memory caches are therefore all in place before any
            // public method runs.
            InitTablesKnowledge();
        }


        /// <summary>
        /// Must run after the connection exists and before any public method is called. It fills
        /// _ipsWithCachedSuccessTable, switches the journal to WAL with NORMAL sync, records which
        /// tables exist, and loads shared state. Dictionary.Add throws if CachedSuccessTables holds
        /// two rows for the same IP.
        /// </summary>
        private void InitTablesKnowledge()
        {
            var db = GetOrCreateDatabase();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedSuccessTables_SelectPrefix;
                LogCommandText(cmd);
                using (var dtr = cmd.ExecuteReader())
                {
                    while (dtr.Read())
                    {
                        // Ordinals 1 to 3 follow the column order in
                        // _tableCachedSuccessTables_SelectPrefix (ID, IP, LatestUTCTimestamp,
                        // LatestObservationID).
                        var ip = dtr.GetString(1);
                        var latestTimestamp = dtr.GetDateTime(2);
                        var latestObservationID = dtr.GetInt32(3);
                        _ipsWithCachedSuccessTable.Add(ip, new Tuple<DateTime, int>(latestTimestamp, latestObservationID));
                    }
                }
            }
            using (var cmd = db.CreateCommand())
            {
                // Write-ahead logging lets readers and the writer run at the same time on this
                // file. The setting is stored in the database file, so running it on every start
                // just restates it.
                cmd.CommandText = "PRAGMA journal_mode=WAL";
                LogCommandText(cmd);
                cmd.ExecuteNonQuery();
            }
            using (var cmd = db.CreateCommand())
            {
                // NORMAL sync applies to this connection only, which is why it is set on each open
                // rather than only when the file is created.
                cmd.CommandText = "PRAGMA synchronous = NORMAL";
                LogCommandText(cmd);
                cmd.ExecuteNonQuery();
            }
            // Must run before any call to TableExists. AddCachedRuleMatches and the invalidation
            // code use it to decide whether to create or drop per-rule tables.
            LoadTableExistence(db);
            _sharedStateCache = GetAllSharedState();
        }

        /// <summary>
        /// The triggers created by NoteChangedCentral call sp_note_changed, so it must be bound on
        /// every new connection. MakeConnection binds it on both the open-existing and create-new
        /// paths.
        /// </summary>
        private void BindFunctions(SQLiteConnection conn)
        {
            conn.BindFunction(new SQLiteFunctionAttribute("sp_note_changed", 2, FunctionType.Scalar), new NoteChangedFunction());

        }

        /// <summary>
        /// Opens the configured file, creating it with the base schema and default shared state if
        /// it does not exist. The existence check comes before Open, because opening creates an
        /// empty file and would hide the "new database" case.
        /// </summary>
        private SQLiteConnection MakeConnection()
        {
            var filename = this._databaseName;
            var connstr = this._connectionString;
            SQLiteConnection result = null;

            if (File.Exists(filename))
            {
                result = new SQLiteConnection(connstr);
                result.Open();
                BindFunctions(result);
            }
            else
            {
                wLog2.Log(String.Format("Creating matching store, connection string: {0}", connstr), LogLevel.Info);
                result = new SQLiteConnection(connstr);
                result.Open();
                BindFunctions(result);
                // Runs each CREATE statement from GenerateBaseTablesScript in order, one command
                // per statement. A failure is logged and rethrown, which leaves a partly built
                // file and fails the Lazy initialisation.
                foreach (var tableScript in GenerateBaseTablesScript(_detectorInfoAdapter))
                {
                    wLog2.Log(String.Format("- running table script: {0}", tableScript), LogLevel.Info);
                    try
                    {
                        using (var cmd = result.CreateCommand())
                        {
                            cmd.CommandText = tableScript;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        wLog2.Log(String.Format("- exception! {0}", ex), LogLevel.Info);
                        throw;
                    }
                }

                wLog2.Log("- inserting default values", LogLevel.Info);
                // Seeds SharedState with each default key, currently HasBackfilledSuccess = "No".
                // SetSharedState relies on these rows existing, because it only issues UPDATEs.
                var sharedStateInitialData = GetSharedStateInsertDefaultValues();
                try
                {
                using (var cmd = result.CreateCommand())
                {
                    cmd.CommandText = _tableSharedState_Insert;
                    var pStateKey = new SQLiteParameter("@StateKey");
                    cmd.Parameters.Add(pStateKey);
                    var pStateValue = new SQLiteParameter("@StateValue");
                    cmd.Parameters.Add(pStateValue);

                    // The command is prepared once and run once per key pair, with only the
                    // parameter values changing between runs.
                    cmd.Prepare();
                    foreach (var stateKeyValue in sharedStateInitialData)
                    {
                        var stateKey = stateKeyValue.Key;
                        var stateValue = stateKeyValue.Value;
                        pStateKey.Value = stateKey;
                        pStateValue.Value = stateValue;
                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }

                }
                }
                catch (Exception ex)
                {
                    wLog2.Log(String.Format("- exception! {0}", ex), LogLevel.Info);
                    throw;
                }
                wLog2.Log("done creating matching store", LogLevel.Info);
            }
            return result;
        }



        /// <summary>
        /// Appends success observations for one IP and keeps the IP's metadata row and in-memory
        /// entry at the latest timestamp. The list must be ordered latest first. Only the first and
        /// last elements are compared, so [T3, T1, T2] passes the check. An empty list returns
        /// without writing anything.
        /// </summary>
        public void AddCachedSuccesses(
            string ip,
            IList<MatchingStore.CachedSuccess> cachedSuccessesLaterToEarlier)
        {
            var db = GetOrCreateDatabase();
            if (cachedSuccessesLaterToEarlier.Count == 0)
            {
                return;
            }

            // With a descending list, element 0 must not be earlier than the last element. For
            // example, [10:05, 10:01] passes, while [10:01, 10:05] throws ArgumentException.
            if (cachedSuccessesLaterToEarlier.Count > 1)
            {
                var a = cachedSuccessesLaterToEarlier[0].TimestampUTC;
                var b = cachedSuccessesLaterToEarlier.Last().TimestampUTC;
                if (a < b)
                {
                    throw new ArgumentException("cachedSuccesses expected to be sorted in timestamp descending order", "cachedSuccessesLaterToEarlier");
                }
            }

            var addedMetaTable = false;
            // First() is the latest entry under the required descending order, so a newly created
            // metadata row starts at the batch's newest timestamp.
            var minOne = cachedSuccessesLaterToEarlier.First();
            Tuple<DateTime, int> tableChoiceMetaData = null;
            // The in-memory map is the only check for an existing CachedSuccessTables row. That
            // row is inserted outside the transaction below, so it stays even if the batch insert
            // fails.
            if (!_ipsWithCachedSuccessTable.TryGetValue(ip, out tableChoiceMetaData))
            {
                addedMetaTable = true;
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = _tableCachedSuccessTables_Insert;
                    var pIPAddress = new SQLiteParameter("@IP");
                    cmd.Parameters.Add(pIPAddress);
                    var pTimestamp = new SQLiteParameter("@LatestUTCTimestamp");
                    cmd.Parameters.Add(pTimestamp);
                    var pObservationID = new SQLiteParameter("@LatestObservationID");
                    cmd.Parameters.Add(pObservationID);

                    pIPAddress.Value = ip;
                    pTimestamp.Value = minOne.TimestampUTC;
                    pObservationID.Value = minOne.ObservationID;

                    LogCommandText(cmd);
                    cmd.ExecuteNonQuery();
                    // The in-memory copy is updated together with the database row so that later
                    // calls take the update path rather than inserting a duplicate metadata row.
                    _ipsWithCachedSuccessTable[ip] = new Tuple<DateTime, int>(minOne.TimestampUTC, minOne.ObservationID);
                }
                // Null here together with addedMetaTable = true means the update step at the end
                // is skipped. The row just inserted already holds the batch's latest values.
                tableChoiceMetaData = null;
            }

            // Rows in CachedSuccess are keyed by the ToString85 form of the IP, while
            // CachedSuccessTables uses the plain string. Both forms must be derived from the same
            // ip argument.
            var ip85 = IPInterning.ToString85(IPInterning.TryParse(ip));

            DateTime? latestTimestampUTC = null;
            int? latestObservationID = null;
            // All inserts happen in one transaction, so the batch is stored in full or not at all.
            // It also avoids a separate commit per row in SQLite.
            using (var trans = db.BeginTransaction())
            {
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = TableInsertStatement(
                        _tableCachedSuccessName,
                        _tableCachedSuccess_fieldsForInsert);

                    var pTimestampUTC = new SQLiteParameter("@UTCTimestamp");
                    cmd.Parameters.Add(pTimestampUTC);
                    var pObservationID = new SQLiteParameter("@ObservationID");
                    cmd.Parameters.Add(pObservationID);
                    var pIPAddressAscii85 = new SQLiteParameter("@IPAddressAscii85");
                    cmd.Parameters.Add(pIPAddressAscii85);

                    // Prepared once, then executed once per row with new parameter values.
                    // isBatch: true keeps these per-row commands out of the log unless
                    // _logCommandsIncludingBatch is set.
                    cmd.Prepare();
                    var sw = Stopwatch.StartNew();
                    foreach (var row in cachedSuccessesLaterToEarlier)
                    {
                        pTimestampUTC.Value = row.TimestampUTC;
                        pObservationID.Value = row.ObservationID;
                        pIPAddressAscii85.Value = ip85;
                        var isBatch = true;
                        LogCommandText(cmd, isBatch: isBatch);
                        cmd.ExecuteNonQuery();
                        // After the loop these hold the latest entry of the batch.
                        if (latestTimestampUTC == null || row.TimestampUTC > latestTimestampUTC.Value)
                        {
                            latestTimestampUTC = row.TimestampUTC;
                            latestObservationID = row.ObservationID;
                        }
                    }
                    // Committed before the metadata update below, which runs in its own implicit
                    // transaction. A failure there leaves the rows stored but the metadata
                    // timestamp unchanged.
                    trans.Commit();
                    var runtime = sw.Elapsed;
                    // The per-success time divides by Count, which is at least 1 here because
                    // empty lists returned early.
                    wLog2.Log("inserted " + cachedSuccessesLaterToEarlier.Count + " cached successes in " + runtime + " [" + TimeSpan.FromTicks(runtime.Ticks / cachedSuccessesLaterToEarlier.Count) + " per success]", LogLevel.Debug);
                }
            }
            // update metatable!
            if (latestTimestampUTC != null)
            {
                if (!addedMetaTable)
                {
                    // The metadata moves forward only. For example, stored 10:00 with batch latest
                    // 10:05 updates to 10:05 and its observation id; a batch whose latest is 09:50
                    // leaves 10:00 in place.
                    if (latestTimestampUTC.Value > tableChoiceMetaData.Item1)
                    {
                        // run update scripts!
                        using (var cmd = db.CreateCommand())
                        {
                            cmd.CommandText = _tableCachedSuccessTables_UpdateLatestWhereIP;
                            var pIPAddress = new SQLiteParameter("@IP");
                            cmd.Parameters.Add(pIPAddress);
                            var pTimestamp = new SQLiteParameter("@LatestUTCTimestamp");
                            cmd.Parameters.Add(pTimestamp);
                            var pObservationID = new SQLiteParameter("@LatestObservationID");
                            cmd.Parameters.Add(pObservationID);

                            pIPAddress.Value = ip;
                            pTimestamp.Value = latestTimestampUTC.Value;
                            pObservationID.Value = latestObservationID.Value;

                            LogCommandText(cmd);
                            cmd.ExecuteNonQuery();
                            _ipsWithCachedSuccessTable[ip] = new Tuple<DateTime, int>(
                                latestTimestampUTC.Value, latestObservationID.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a loaded result table with an execution-plan string. Given
        /// ExecuteWithActualExecutionPlan, Xplan always holds ignoredExecutionPlan.
        /// </summary>
        private struct DataTableAndExecutionPlan
        {
            private readonly DataTable _dt;
            private readonly String _xplan;
            public DataTableAndExecutionPlan(DataTable dt, String xplan)
            {
                _dt = dt;
                _xplan = xplan;
            }
            public DataTable Results { get { return _dt; } }
            public String Xplan { get { return _xplan; } }
        }

        /// <summary>
        /// Runs a SELECT and loads every row into a DataTable before returning. Results are fully
        /// materialised, and the reader is consumed inside DataTable.Load. The elapsed time covers
        /// execution and loading and is logged after the rows are read.
        /// </summary>
        private DataTableAndExecutionPlan GetAllRows(SQLiteCommand selectCommand)
        {
            var dt = new DataTable();

            var sw = Stopwatch.StartNew();
            var xplan = ExecuteWithActualExecutionPlan(selectCommand, (cmd) => dt.Load(cmd.ExecuteReader()));   // replaced by "_"
            sw.Stop();
            LogCommandText(selectCommand, elapsed: sw.Elapsed);
            return new DataTableAndExecutionPlan(dt, xplan);
        }

        /// <summary>
        /// Year and month key for grouped observation ids, written in the short "yyyy-M" form.
        /// </summary>
        public class ObservationInfoYearMonthModel
        {
            /// <summary>
            /// Anchored only at the start, so "2023-07" gives (2023, 7) and "2023-123" matches with
            /// month "12". Digits after that are ignored. No range check is made, so "2023-99"
            /// yields month 99.
            /// </summary>
            private static readonly Regex _parse = new Regex(@"^(?<year>[0-9]{4})-(?<month>[0-9]{1,2})", RegexOptions.Compiled);

            /// <summary>
            /// Returns null rather than throwing when the text does not start with four digits, a
            /// dash and one or two digits. TryParseOptimizedJSON uses this to skip bad keys.
            /// </summary>
            public static ObservationInfoYearMonthModel TryParseShortModel(String yyyyMM)
            {
                var match = _parse.Match(yyyyMM);
                if (match.Success)
                {
                    int year = Int32.Parse(match.Groups["year"].Value);
                    int month = Int32.Parse(match.Groups["month"].Value);
                    return new ObservationInfoYearMonthModel(year, month);
                }
                else
                {
                    return null;
                }
            }

            public ObservationInfoYearMonthModel(Int32 year, Int32 month)
            {
                this.Year = year;
                this.Month = month;
            }
            /// <summary>
            /// No zero padding: (2023, 7) becomes "2023-7", which TryParseShortModel reads back as
            /// the same year and month.
            /// </summary>
            public String ToShortModel()
            {
                return Year + "-" + Month;
            }
            public Int32 Year { get; set; }
            public Int32 Month { get; set; }
        }

        /// <summary>
        /// Observation ids grouped by year and month. It is stored in
        /// CachedRuleTriggered.ObservationInfo as a JSON object such as {"2023-7":[1,2]}.
        /// </summary>
        public class ObservationInfoModel
        {
            public ObservationInfoModel(Dictionary<ObservationInfoYearMonthModel, Int32[]> grouped)
            {
                this.ObservationsGroupedByYearMonth = grouped;
            }

            /// <summary>
            /// Deserialises a JSON object whose keys are year-month strings and whose values are
            /// integer arrays. Keys that TryParseShortModel rejects are dropped rather than failing
            /// the whole parse.
            /// </summary>
            public static ObservationInfoModel TryParseOptimizedJSON(String json)
            {
                var obj = JsonConvert.DeserializeObject<Dictionary<String, Int32[]>>(json);

                var observationsGroupedByYearMonth = new Dictionary<ObservationInfoYearMonthModel, Int32[]>();
                // ObservationInfoYearMonthModel defines no equality members, so each parsed key is
                // a separate dictionary key even when two JSON keys name the same year and month.
                foreach (var kvp in obj)
                {
                    var parsedKey = ObservationInfoYearMonthModel.TryParseShortModel(kvp.Key);
                    if (parsedKey != null)
                    {
                        observationsGroupedByYearMonth[parsedKey] = kvp.Value;
                    }
                }

                return new ObservationInfoModel(observationsGroupedByYearMonth);
            }
            public String ToOptimizedJSON()
            {
                // ToDictionary throws on duplicate keys. Two entries with the same year and month,
                // which the reference-keyed source dictionary allows, would make this throw once
                // both map to the same short string.
                var obj = ObservationsGroupedByYearMonth.ToDictionary((kvp) => kvp.Key.ToShortModel(), (kvp) => kvp.Value);
                return JsonConvert.SerializeObject(obj);
            }

            public Dictionary<ObservationInfoYearMonthModel, Int32[]> ObservationsGroupedByYearMonth { get; set; }
        }

        /// <summary>
        /// Read-only view of one CachedRuleTriggered row. TriggeredRuleID is that row's ID, and the
        /// IP is already parsed.
        /// </summary>
        public class TriggeredRule
        {
            private readonly Int64 _triggeredRuleID;
            private readonly Guid _ruleID;
            private readonly IPAddress _ipAddress;
            private readonly DateTime _expirationUTCDateTime;
            private readonly ObservationInfoModel _observationInfo;

            public TriggeredRule(
                Int64 triggeredRuleID,
                Guid ruleID,
                IPAddress ipAddress,
                DateTime expirationUTCDateTime,
                ObservationInfoModel observationInfo)
            {
                _triggeredRuleID = triggeredRuleID;
                _ruleID = ruleID;
                _ipAddress = ipAddress;
                _expirationUTCDateTime = expirationUTCDateTime;
                _observationInfo = observationInfo;
            }

            public Int64 TriggeredRuleID { get { return _triggeredRuleID; } }
            public Guid RuleID { get { return _ruleID; } }
            public IPAddress IPAddress { get { return _ipAddress; } }
            public DateTime ExpirationUTCDateTime { get { return _expirationUTCDateTime; } }
            public MatchingStore.ObservationInfoModel ObservationInfo { get { return _observationInfo; } }
        }


        /// <summary>
        /// Keys and allowed values for the SharedState table. Any new key also needs a default row
        /// in GetSharedStateInsertDefaultValues, because SetSharedState only updates.
        /// </summary>
        private static class SharedStateKeys
        {

            public const String HasBackfilledSuccessKey = "HasBackfilledSuccess"; // returns a string; Yes or No, NOT NULL default no
            public const String HasBackfilledSuccessKey_YesValue = "Yes";
            public const String HasBackfilledSuccessKey_NoValue = "No";
        }

        /// <summary>
        /// Returns the matches for one IP, rule and hash that are no earlier than the cutoff,
        /// newest first. The cutoff is optionally raised to the IP's latest success. The method
        /// returns null, not an empty array, when no metadata row exists. It can still return an
        /// empty array when the row exists but no stored match passes the cutoff.
        /// </summary>
        public IList<CachedRuleMatches> GetCachedRuleMatchesOrderedTimestampDescending(
                String ip,
                Guid ruleID, String matchHash,
                DateTime notEarlierThan,
                Boolean ignoreValuesBeforeLastKnownSuccess)
        {
            var db = GetOrCreateDatabase();

            // The table name is derived from ruleID and matchHash alone; see
            // MakeTableCachedRuleMatchesRuleName. The metadata lookup below decides whether that
            // table is queried at all.
            var existingMatchTable = MakeTableCachedRuleMatchesRuleName(ruleID, matchHash);

            Tuple<DateTime, int> tableChoiceMetaData = null;
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix
                  + " WHERE " + TableFieldWhereClauses(
                        _tableCachedRuleMatchesTables_fieldIPAddress,
                        _tableCachedRuleMatchesTables_fieldRuleID,
                        _tableCachedRuleMatchesTables_fieldMatchHash);
                var pIPAddress = new SQLiteParameter("@IP");
                cmd.Parameters.Add(pIPAddress);
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);
                var pMatchHash = new SQLiteParameter("@MatchHash");
                cmd.Parameters.Add(pMatchHash);

                pRuleID.Value = ruleID.ToString();
                pMatchHash.Value = matchHash;
                pIPAddress.Value = ip;

                // Only the first matching metadata row is used. AddCachedRuleMatches checks for an
                // existing row before inserting, so it normally adds one row per (IP, rule, hash).
                var existingRow = GetAllRows(cmd).Results.AsEnumerable().FirstOrDefault();
                if (existingRow != null)
                {
                    var latestTimestamp = existingRow.Field<DateTime>(_tableCachedRuleMatchesTables_fieldLatestTimestamp);
                    var latestObservationID = existingRow.Field<Int32>(_tableCachedRuleMatchesTables_fieldLatestObservationID);
                    tableChoiceMetaData = new Tuple<DateTime, int>(latestTimestamp, latestObservationID);
                }
                else
                {
                    // our result must be empty
                    return null;
                }
            }

            // Null unless the caller asked to ignore values before the last success and the IP has
            // a success metadata row. In that case the cutoff is just notEarlierThan.
            DateTime? lastKnownSuccessUTCTimestamp = null;
            if (ignoreValuesBeforeLastKnownSuccess)
            {
                // The in-memory map saves a query for IPs that have never had a success. The
                // timestamp itself is still read from the database.
                if (_ipsWithCachedSuccessTable.ContainsKey(ip))
                {
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = _tableCachedSuccessTables_SelectPrefix
                            + " WHERE " + TableFieldWhereClauses(_tableCachedSuccessTables_fieldIPAddress);
                        var pIPAddress = new SQLiteParameter("@IP");
                        cmd.Parameters.Add(pIPAddress);
                        pIPAddress.Value = ip;

                        var successRow = GetAllRows(cmd).Results.AsEnumerable().FirstOrDefault();
                        if (successRow != null)
                        {
                            lastKnownSuccessUTCTimestamp = successRow.Field<DateTime>(_tableCachedSuccessTables_fieldLatestTimestamp);
                        }
                    }
                }
            }

            using (var cmd = db.CreateCommand())
            {
                // Expands to "SELECT ObservationID, UTCTimestamp FROM <table> WHERE UTCTimestamp
                // >= @Timestamp  AND IPAddressAscii85 = @IPAddressAscii85 ORDER BY UTCTimestamp
                // DESC". The per-table index on (UTCTimestamp, IPAddressAscii85) supports this
                // filter.
                cmd.CommandText =
                    "SELECT " + TableFieldNames(
                      _tableCachedRuleMatchesRule_fieldObservationID,
                      _tableCachedRuleMatchesRule_fieldTimestamp) +
                    " FROM " + existingMatchTable +
                    " WHERE " + _tableCachedRuleMatchesRule_fieldTimestamp + " >= @Timestamp " +
                    " AND " + TableFieldWhereClauses(_tableCachedRuleMatchesRule_fieldIPAddressAscii85) +
                    " ORDER BY UTCTimestamp DESC";

                var pTimestamp = new SQLiteParameter("@Timestamp");
                cmd.Parameters.Add(pTimestamp);
                var pIPAddressAscii85 = new SQLiteParameter("@IPAddressAscii85");
                cmd.Parameters.Add(pIPAddressAscii85);

                // The effective cutoff is the later of the two times. For example, with
                // notEarlierThan 10:00 and last success 10:30, only matches at or after 10:30 are
                // returned. With a last success at 09:30, 10:00 stays.
                var effectiveNotEarlierThan = notEarlierThan;
                if (lastKnownSuccessUTCTimestamp.HasValue)
                {
                    if (lastKnownSuccessUTCTimestamp.Value > effectiveNotEarlierThan)
                    {
                        effectiveNotEarlierThan = lastKnownSuccessUTCTimestamp.Value;
                    }
                }

                pTimestamp.Value = effectiveNotEarlierThan;
                // Must use the same ToString85 form that AddCachedRuleMatches writes, or no rows
                // will match.
                pIPAddressAscii85.Value = IPInterning.ToString85(IPInterning.TryParse(ip));

                var dt = GetAllRows(cmd);
                // The array keeps the SQL order, newest first, as the method name states.
                var results = dt.Results.AsEnumerable().Select(dr => new CachedRuleMatches(
                        timestampUTC: dr.Field<DateTime>(_tableCachedRuleMatchesRule_fieldTimestamp),
                        observationID: dr.Field<Int32>(_tableCachedRuleMatchesRule_fieldObservationID)
                    )).ToArray();
                return results;
            }
        }

        /// <summary>
        /// Multi-IP form of GetCachedRuleMatchesOrderedTimestampDescending. It returns a dictionary
        /// from IP string to that IP's matches, newest first. The method returns null when none of
        /// the IPs has a metadata row for this rule and hash. IPs with no matching rows are left
        /// out of the dictionary rather than mapped to empty arrays.
        /// </summary>
        public Dictionary<String, CachedRuleMatches[]> GetCachedRuleMatchesMultiIPOrderedTimestampDescending(
                IReadOnlyList<String> ips,
                Guid ruleID, String matchHash,
                DateTime notEarlierThan,
                Boolean ignoreValuesBeforeLastKnownSuccess)
        {
            var db = GetOrCreateDatabase();

            var existingMatchTable = MakeTableCachedRuleMatchesRuleName(ruleID, matchHash);

            Tuple<DateTime, int> tableChoiceMetaData = null;
            using (var cmd = db.CreateCommand())
            {
                // Each IP is embedded as a SQL string literal with single quotes doubled, so O'x
                // becomes 'O''x'. The resulting WHERE clause is "RuleID = @RuleID AND MatchHash =
                // @MatchHash AND IP IN (...)", and @IP is added to the command but does not appear
                // in it.
                cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix
                  + " WHERE " + TableFieldWhereClauses(
                        _tableCachedRuleMatchesTables_fieldRuleID,
                        _tableCachedRuleMatchesTables_fieldMatchHash)
                        + " AND " + _tableCachedRuleMatchesTables_fieldIPAddress + " IN (" + String.Join(", ", ips.Select((i) => ("'" + i.Replace("'", "''") + "'"))) + ")";
                var pIPAddress = new SQLiteParameter("@IP");
                cmd.Parameters.Add(pIPAddress);
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);
                var pMatchHash = new SQLiteParameter("@MatchHash");
                cmd.Parameters.Add(pMatchHash);

                pRuleID.Value = ruleID.ToString();
                pMatchHash.Value = matchHash;

                var dt = GetAllRows(cmd).Results;
                var existingRow = dt.AsEnumerable().FirstOrDefault();
                // A single metadata row for any of the IPs is enough to go on. The per-IP decision
                // comes from the match rows found later.
                if (existingRow != null)
                {
                    var latestTimestamp = existingRow.Field<DateTime>(_tableCachedRuleMatchesTables_fieldLatestTimestamp);
                    var latestObservationID = existingRow.Field<Int32>(_tableCachedRuleMatchesTables_fieldLatestObservationID);
                    tableChoiceMetaData = new Tuple<DateTime, int>(latestTimestamp, latestObservationID);
                }
                else
                {
                    // our result must be empty
                    return null;
                }
            }

            // Maps each IP that has a CachedSuccessTables row to its latest success time. It is
            // filled only when the caller asked to ignore values before the last success, and is
            // applied per IP in memory below.
            var resetOnSuccessStartDatesPerIP = new Dictionary<String, DateTime>();
            if (ignoreValuesBeforeLastKnownSuccess)
            {
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = _tableCachedSuccessTables_SelectPrefix
                        + " WHERE " + _tableCachedSuccessTables_fieldIPAddress + " IN (" + String.Join(", ", ips.Select((String ip) => ("'" + ip.Replace("'", "''") + "'")))
                        + ")";
                    var dt = GetAllRows(cmd).Results;
                    foreach (var dr in dt.AsEnumerable())
                    {
                        var ip = dr.Field<String>(_tableCachedSuccessTables_fieldIPAddress);

                        var timestamp = dr.Field<DateTime>(
                            _tableCachedSuccessTables_fieldLatestTimestamp);
                        resetOnSuccessStartDatesPerIP[ip] = timestamp;
                    }
                }
            }

            // Both maps use ToDictionary, so a repeated IP string in ips, or two IPs giving the
            // same ToString85 value, throws ArgumentException.
            var ip85sForIPs = ips.ToDictionary((ip) => ip, (ip) => IPInterning.ToString85(IPInterning.TryParse(ip)));
            // Reverse lookup used to turn each result group's IPAddressAscii85 back into the
            // caller's IP string.
            var ipsForIP85 = ip85sForIPs.ToDictionary((kvp) => kvp.Value, (kvp) => kvp.Key);

            using (var cmd = db.CreateCommand())
            {
                // SQL filters only by the shared notEarlierThan. The stricter per-IP cutoff from
                // successes cannot be expressed as one parameter, so it is applied after grouping.
                cmd.CommandText =
                    "SELECT " + TableFieldNames(
                      _tableCachedRuleMatchesRule_fieldObservationID,
                      _tableCachedRuleMatchesRule_fieldIPAddressAscii85,
                      _tableCachedRuleMatchesRule_fieldTimestamp) +
                    " FROM " + existingMatchTable +
                    " WHERE " + _tableCachedRuleMatchesRule_fieldTimestamp + " >= @Timestamp " +
                    " AND " + _tableCachedRuleMatchesRule_fieldIPAddressAscii85 +
                    " IN (" + String.Join(", ", ip85sForIPs.Values.Select((String ip85) => ("'" + ip85.Replace("'", "''") + "'"))) + ")" +
                    "  ORDER BY UTCTimestamp DESC";

                var pTimestamp = new SQLiteParameter("@Timestamp");
                cmd.Parameters.Add(pTimestamp);

                var effectiveNotEarlierThan = notEarlierThan;
                pTimestamp.Value = effectiveNotEarlierThan;

                var dt = GetAllRows(cmd);
                // Rows are grouped by IPAddressAscii85. GroupBy keeps the source order inside each
                // group, so each array stays newest first. Each group's cutoff is the later of
                // notEarlierThan and that IP's last success. For example, IP A with a success at
                // 11:00 and cutoff 10:00 keeps only its rows at or after 11:00, while IP B without
                // a success keeps everything from 10:00.
                var latestObservationsIWereToCache =
                    dt.Results.AsEnumerable().Select(dr =>
                        new
                        {
                            ip85 = dr.Field<String>(_tableCachedRuleMatchesRule_fieldIPAddressAscii85),
                            match = new CachedRuleMatches(
                                timestampUTC: dr.Field<DateTime>(_tableCachedRuleMatchesRule_fieldTimestamp),
                                observationID: dr.Field<Int32>(_tableCachedRuleMatchesRule_fieldObservationID))
                        })
                    .GroupBy(r => r.ip85).Select((gr) =>
                    {
                        // Every returned ip85 was part of the IN list built from ip85sForIPs, so
                        // this lookup finds a key.
                        var ipstr = ipsForIP85[gr.Key];
                        var localEffectiveNotEarlierThan = effectiveNotEarlierThan;
                        DateTime earliestTimestampFromResetIP;
                        if (resetOnSuccessStartDatesPerIP.TryGetValue(ipstr, out earliestTimestampFromResetIP))
                        {
                            if (earliestTimestampFromResetIP > localEffectiveNotEarlierThan)
                            {
                                localEffectiveNotEarlierThan = earliestTimestampFromResetIP;
                            }
                        }
                        return new { gr = gr, ipstr = ipstr, localEffectiveNotEarlierThan = localEffectiveNotEarlierThan };
                    }).ToDictionary((grx) => grx.ipstr, (grx) => grx.gr
                        .Select(z => z.match)
                        .Where((crm) => crm.TimestampUTC >= grx.localEffectiveNotEarlierThan)
                        .ToArray());

                return latestObservationsIWereToCache;
            }
        }



        /// <summary>
        /// Reads the names of all tables from sqlite_master, including the per-rule match tables,
        /// and replaces the whole known-table set.
        /// </summary>
        private void LoadTableExistence(SQLiteConnection db)
        {
            var cmdText = "SELECT name FROM sqlite_master WHERE type = 'table'";
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = cmdText;
                var tableNames = GetAllRows(cmd)
                    .Results.AsEnumerable().Select((dr) => dr.Field<String>("name"));
                _existingTableNames = new HashSet<string>(tableNames);
            }
        }

        private void TableCreated(String tableName)
        {
            _existingTableNames.Add(tableName);
        }
        private void TableNoLongerExists(String tableName)
        {
            _existingTableNames.Remove(tableName);
        }
        /// <summary>
        /// Answers from the cached set only; the db argument is not used. A table created or
        /// dropped without going through TableCreated or TableNoLongerExists is reported wrongly.
        /// </summary>
        private Boolean TableExists(SQLiteConnection db, String tableName)
        {
            return _existingTableNames.Contains(tableName);
        }

        /// <summary>
        /// Appends match rows for one IP, rule and hash. The steps run in this order: check the
        /// order of the list, read existing metadata, create the per-rule table and index if
        /// missing, insert metadata if none exists, insert all rows in one transaction, then move
        /// the metadata timestamp forward. The list must be ordered latest first. An empty list
        /// returns before any timing or logging.
        /// </summary>
        public void AddCachedRuleMatches(
            string ip,
            Guid ruleID,
            String matchHash,
            IList<MatchingStore.CachedRuleMatches> cachedRuleMatchesLaterToEarlier)
        {

            // The copy is what the logging closure in the finally block captures.
            var matchHashForClosure = matchHash;
            var db = GetOrCreateDatabase();
            if (cachedRuleMatchesLaterToEarlier.Count == 0)
            {
                return;
            }

            var swWholeThing = Stopwatch.StartNew();
            try
            {

                // Same first-against-last check as AddCachedSuccesses. For example, [10:05, 10:01]
                // passes, while [10:01, 10:05] throws before anything is written.
                if (cachedRuleMatchesLaterToEarlier.Count > 1)
                {
                    var a = cachedRuleMatchesLaterToEarlier[0].TimestampUTC;
                    var b = cachedRuleMatchesLaterToEarlier.Last().TimestampUTC;
                    if (a < b)
                    {
                        throw new ArgumentException("cachedRuleMatches expected to be sorted in timestamp descending order", "cachedRuleMatchesLaterToEarlier");
                    }
                }

                var addedMetaTable = false;
                var minOne = cachedRuleMatchesLaterToEarlier.First();
                // For RuleID 11111111-2222-3333-4444-555555555555 and hash h, the table name is
                // CachedRuleMatches_111111112222_h.
                String existingMatchTable = MakeTableCachedRuleMatchesRuleName(ruleID, matchHashForClosure);
                Tuple<DateTime, int> tableChoiceMetaData = null;
                Boolean matchTableExists = false;
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix
                      + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleMatchesTables_fieldIPAddress,
                            _tableCachedRuleMatchesTables_fieldRuleID,
                            _tableCachedRuleMatchesTables_fieldMatchHash);
                    var pIPAddress = new SQLiteParameter("@IP");
                    cmd.Parameters.Add(pIPAddress);
                    var pRuleID = new SQLiteParameter("@RuleID");
                    cmd.Parameters.Add(pRuleID);
                    var pMatchHash = new SQLiteParameter("@MatchHash");
                    cmd.Parameters.Add(pMatchHash);

                    pRuleID.Value = ruleID.ToString();
                    pMatchHash.Value = matchHash;
                    pIPAddress.Value = ip;

                    var dt = GetAllRows(cmd).Results;
                    var existingRow = dt.AsEnumerable().FirstOrDefault();
                    if (existingRow != null)
                    {
                        var latestTimestamp = existingRow.Field<DateTime>(_tableCachedRuleMatchesTables_fieldLatestTimestamp);
                        var existingLatestObservationID = existingRow.Field<Int32>(_tableCachedRuleMatchesTables_fieldLatestObservationID);
                        tableChoiceMetaData = new Tuple<DateTime, int>(latestTimestamp, existingLatestObservationID);
                    }
                }

                // Table creation is decided by the cached table set, not by a sqlite_master query.
                // The table and its index are created outside the insert transaction below.
                if (!TableExists(db, existingMatchTable))
                {
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = MakeTableCachedRuleMatchesRuleCreateTable(existingMatchTable);
                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                        TableCreated(existingMatchTable);
                    }
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = MakeTableCachedRuleMatchesRuleCreateIndex(existingMatchTable);
                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
                // Missing metadata means this is the first batch for the (IP, rule, hash). The new
                // row starts at the batch's first, and latest, entry, so the update at the end is
                // skipped.
                if (tableChoiceMetaData == null)
                {
                    addedMetaTable = true;
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = _tableCachedRuleMatchesTables_Insert;
                        var pIPAddress = new SQLiteParameter("@IP");
                        cmd.Parameters.Add(pIPAddress);
                        var pRuleID = new SQLiteParameter("@RuleID");
                        cmd.Parameters.Add(pRuleID);
                        var pMatchHash = new SQLiteParameter("@MatchHash");
                        cmd.Parameters.Add(pMatchHash);
                        var pLatestUTCTimestamp = new SQLiteParameter("@LatestUTCTimestamp");
                        cmd.Parameters.Add(pLatestUTCTimestamp);
                        var pLatestObservationID = new SQLiteParameter("@LatestObservationID");
                        cmd.Parameters.Add(pLatestObservationID);

                        pIPAddress.Value = ip;
                        pRuleID.Value = ruleID.ToString();
                        pMatchHash.Value = matchHash;
                        pLatestUTCTimestamp.Value = minOne.TimestampUTC;
                        pLatestObservationID.Value = minOne.ObservationID;

                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (cachedRuleMatchesLaterToEarlier.Count == 0)
                {
                    return;
                }
                // The rows store the ToString85 form. The readers and RemoveMatchesForIPAddresses
                // look them up in the same form.
                var ip85 = IPInterning.ToString85(IPInterning.TryParse(ip));


                DateTime? latestTimestampUTC = null;
                int? latestObservationID = null;
                var swWholeThingLoad = Stopwatch.StartNew();
                // One transaction for the whole batch: either every row is inserted or none. The
                // metadata work before and after runs outside it.
                using (var trans = db.BeginTransaction())
                {
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = MakeTableCachedRuleMatchesRuleInsert(existingMatchTable);

                        var pTimestamp = new SQLiteParameter("@UTCTimestamp");
                        cmd.Parameters.Add(pTimestamp);
                        var pObservationID = new SQLiteParameter("@ObservationID");
                        cmd.Parameters.Add(pObservationID);
                        var pIPAddressAscii85 = new SQLiteParameter("@IPAddressAscii85");
                        cmd.Parameters.Add(pIPAddressAscii85);

                        cmd.Prepare();
                        foreach (var dataRow in cachedRuleMatchesLaterToEarlier)
                        {
                            pTimestamp.Value = dataRow.TimestampUTC;
                            pObservationID.Value = dataRow.ObservationID;
                            pIPAddressAscii85.Value = ip85;
                            // After the loop these hold the latest entry of the batch.
                            if (latestTimestampUTC == null || dataRow.TimestampUTC > latestTimestampUTC.Value)
                            {
                                latestTimestampUTC = dataRow.TimestampUTC;
                                latestObservationID = dataRow.ObservationID;
                            }
                            cmd.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
                var loadRuntime = swWholeThingLoad.Elapsed;
                // Count is at least 1 here, so the per-match division is well defined.
                wLog2.Log("inserted " + cachedRuleMatchesLaterToEarlier.Count + " cached rule matches in " + loadRuntime + " [" + TimeSpan.FromTicks(loadRuntime.Ticks / cachedRuleMatchesLaterToEarlier.Count) + " per rule match]", LogLevel.Debug);

                // update metatable!
                if (latestTimestampUTC != null)
                {
                    if (!addedMetaTable)
                    {
                        // Forward-only move, as in AddCachedSuccesses. Stored 10:00 with batch
                        // latest 10:05 updates the row, while a batch ending at 09:50 leaves it
                        // unchanged.
                        if (latestTimestampUTC.Value > tableChoiceMetaData.Item1)
                        {
                            // run update scripts!
                            using (var cmd = db.CreateCommand())
                            {
                                // This WHERE clause matches on RuleID, IP and MatchHash, and the
                                // SET clause also rewrites MatchHash.
                                cmd.CommandText = _tableCachedRuleMatchesTables_UpdateMatchHashTimestampObsIDWhereRuleIDIPAddress;
                                var pIPAddress = new SQLiteParameter("@IP");
                                cmd.Parameters.Add(pIPAddress);
                                var pRuleID = new SQLiteParameter("@RuleID");
                                cmd.Parameters.Add(pRuleID);
                                var pMatchHash = new SQLiteParameter("@MatchHash");
                                cmd.Parameters.Add(pMatchHash);
                                var pLatestUTCTimestamp = new SQLiteParameter("@LatestUTCTimestamp");
                                cmd.Parameters.Add(pLatestUTCTimestamp);
                                var pLatestObservationID = new SQLiteParameter("@LatestObservationID");
                                cmd.Parameters.Add(pLatestObservationID);

                                pIPAddress.Value = ip;
                                pRuleID.Value = ruleID.ToString();
                                pMatchHash.Value = matchHash;
                                pLatestUTCTimestamp.Value = latestTimestampUTC.Value;
                                pLatestObservationID.Value = latestObservationID.Value;

                                LogCommandText(cmd);
                                var swUpdateSetObservationInfoModel = Stopwatch.StartNew();
                                cmd.ExecuteNonQuery();
                                // Logs the same command a second time, now with the measured
                                // elapsed time of the update.
                                LogCommandText(cmd, swUpdateSetObservationInfoModel.Elapsed);

                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs in finally, so the total time is logged even when the method throws or
                // returns early. IfLogging wraps the formatting so it is only done when Debug
                // logging is on.
                wLog2.IfLogging(() =>
                {
                    wLog2.Log(String.Format("all of AddCachedRuleMatches ip={0} matchHash={1} took {2}", ip, matchHashForClosure, swWholeThing.Elapsed), LogLevel.Debug);
                }, LogLevel.Debug);
            }

        }


        /// <summary>
        /// Runs the supplied action against the command and returns the fixed ignoredExecutionPlan
        /// string, so no plan is actually gathered.
        /// </summary>
        private String ExecuteWithActualExecutionPlan(
            SQLiteCommand selectCommand,
            Action<SQLiteCommand> executer)
        {
            executer(selectCommand);
            return ignoredExecutionPlan;
        }

       /// <summary>
       /// Takes the first 12 hex digits of the hyphen-free Guid plus the raw matchHash. The hash
       /// text therefore ends up in SQL table names unquoted, and two rules sharing those 12 digits
       /// and the same hash map to the same table.
       /// </summary>
       private static String MakeTableCachedRuleMatchesRuleName(Guid ruleID, String matchHash)
        {
            return "CachedRuleMatches_" + ruleID.ToString().Replace("-", "").Substring(0, 12) + "_" + matchHash;
        }
        /// <summary>
        /// Builds the same four-column layout as the CachedSuccess table: ID, UTCTimestamp,
        /// ObservationID and IPAddressAscii85.
        /// </summary>
        private static String MakeTableCachedRuleMatchesRuleCreateTable(String tableName)
        {
            return
                "CREATE TABLE " + tableName + " (" + 
                    _tableCachedRuleMatchesRule_fieldID + " " + _tableCachedRuleMatchesRule_fieldID_type + ", " +
                    _tableCachedRuleMatchesRule_fieldTimestamp + " " + _tableCachedRuleMatchesRule_fieldTimestamp_type + ", " +
                    _tableCachedRuleMatchesRule_fieldObservationID + " " + _tableCachedRuleMatchesRule_fieldObservationID_type + ", " +
                    _tableCachedRuleMatchesRule_fieldIPAddressAscii85 + " " + _tableCachedRuleMatchesRule_fieldIPAddressAscii85_type +
                ");";
        }
        private String MakeTableCachedRuleMatchesRuleCreateIndex(String tableName)
        {
            return
                "CREATE INDEX " + "IX_" + tableName + "_" +
                _tableCachedRuleMatchesRule_fieldTimestamp + "_" +
                _tableCachedRuleMatchesRule_fieldIPAddressAscii85 + " ON " + tableName + 
                " (" + _tableCachedRuleMatchesRule_fieldTimestamp +
                ", " + _tableCachedRuleMatchesRule_fieldIPAddressAscii85 + ")";
        }
        private static String MakeTableCachedRuleMatchesRuleInsert(String tableName)
        {
            return
                TableInsertStatement(tableName, _tableCachedRuleMatchesRule_fieldsForInsert);
        }

        /// <summary>
        /// Logs the SQL text, the optional elapsed time, and each parameter's name and current
        /// value. Calls marked isBatch are dropped while _logCommandsIncludingBatch is false, which
        /// keeps per-row insert loops out of the log.
        /// </summary>
        private static void LogCommandText(
            SQLiteCommand command,
            TimeSpan? elapsed = null,
            Boolean isBatch = false)
        {
            if (isBatch && !_logCommandsIncludingBatch)
            {
                return;
            }
            wLog2.Log("query = " + command.CommandText + (elapsed == null ? ("") : ("; elapsed: " + elapsed.Value)), LogLevel.Debug);
            if (command.Parameters.Count > 0)
            {
                wLog2.Log("p = " + String.Join("; ", command.Parameters.OfType<SQLiteParameter>().Select((p) => p.ParameterName + " = " + p.Value)), LogLevel.Debug);
            }
        }
    
        /// <summary>
        /// With ("T", "ID", "IPAddressAscii85") this returns "SELECT ID, IPAddressAscii85 FROM  T".
        /// Callers append their own WHERE clause.
        /// </summary>
        private static String TableSelectStatementPrefix(String tableName, params String[] fields)
        {
            return
                "SELECT " + TableFieldNames(fields) +
                " FROM  " + tableName;
        }
        private static String TableInsertStatement(String tableName, params String[] fields)
        {
            return
            "INSERT INTO " + tableName + " (" + TableFieldNames(fields) + ") VALUES (" + TableFieldParameterNames(fields) + ");";
        }
        private static String TableFieldNames(params String[] fields)
        {
            return String.Join(", ", fields);
        }
        private static String TableFieldParameterNames(params String[] fields) // INSERT INTO
        {
            return String.Join(", ", fields.Select((f) => "@" + f));
        }
        private static String TableFieldSetClauses(params String[] fields) // UPDATE
        {
            return String.Join(", ", fields.Select((f) => f + " = @" + f));
        }
        private static String TableFieldWhereClauses(params String[] fields) // WHERE
        {
            return String.Join(" AND ", fields.Select((f) => f + " = @" + f));
        }

        /// <summary>
        /// Returns the base schema in the order MakeConnection runs it. The CachedRuleMatchesTables
        /// index must follow its table. The per-rule match tables are not listed here;
        /// AddCachedRuleMatches creates them on demand.
        /// </summary>
        private static String[] GenerateBaseTablesScript(
            IDetectorInfoAdapterGeneric adapterGeneric)
        {
            return new[] {
                _tableCachedSuccessTables_Create,
                _tableCachedRuleMatchesTables_Create,
                _tableCachedRuleMatchesTables_CreateIndex,
                _tableCachedRules_Create,
                _tableSharedState_Create,
                _tableCachedRuleTriggered_Create,
                _tableCachedSuccess_Create
            };
        }
        /// <summary>
        /// Default SharedState rows written when a database file is created. Each key
        /// SetSharedState may write needs an entry here.
        /// </summary>
        private static IEnumerable<KeyValuePair<String, String>> GetSharedStateInsertDefaultValues()
        {
            yield return new KeyValuePair<string, string>(
                SharedStateKeys.HasBackfilledSuccessKey,
                SharedStateKeys.HasBackfilledSuccessKey_NoValue
            );
        }

        /// <summary>
        /// Returns the one shared connection, opening it on first use. Methods in this class use it
        /// without disposing it, and it stays open for the instance's lifetime.
        /// </summary>
        public SQLiteConnection GetOrCreateDatabase()
        {
            var existing = _connection.Value;
            return existing;
        }

        private static String GetFilename(
            string basePathWithDBFolder,
            IDetectorInfoAdapterGeneric detectorInfoAdapter)
        {
            // For DetectorType "X" and thumbprint "abcd1234", this gives
            // <base>/matching-db/X_abcd1234.sqlite.
            return Path.Combine(basePathWithDBFolder, GetFilenamePrefix(detectorInfoAdapter) + "_" + GenerateThumbprint(detectorInfoAdapter.RuleCriteriaFields) + "." + _ext);
        }
        private static String GetFilenamePrefix(
            IDetectorInfoAdapterGeneric detectorInfoAdapter)
        {
            return detectorInfoAdapter.DetectorType;
        }


        /// <summary>
        /// Reads from the cache loaded at construction. GetOrDefault supplies the value for missing
        /// keys.
        /// </summary>
        private String GetSharedState(String key)
        {
            return _sharedStateCache.GetOrDefault(key);
        }
        /// <summary>
        /// Later rows with the same StateKey overwrite earlier ones in the result, because the
        /// schema does not make keys unique.
        /// </summary>
        private Dictionary<String, String> GetAllSharedState()
        {
            var db = GetOrCreateDatabase();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableSharedState_SelectPrefix;

                var dt = GetAllRows(cmd);
                var dtr = dt.Results.AsEnumerable();
                var results = new Dictionary<string, string>();
                foreach (var dr in dtr)
                {
                    var key = dr.Field<String>(_tableSharedState_fieldKey);
                    var value = dr.Field<String>(_tableSharedState_fieldValue);
                    results[key] = value;
                }
                return results;
            }
        }
        /// <summary>
        /// Skips the database write when the cached value already equals the new one. The cache is
        /// changed before the UPDATE, so a failed UPDATE leaves the cache ahead of the file.
        /// </summary>
        private void SetSharedState(String key, String value)
        {
            var lastValue = GetSharedState(key);
            if (lastValue != value)
            {
                _sharedStateCache[key] = value;
                var db = GetOrCreateDatabase();
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = _tableSharedState_Update;
                    var pKey = new SQLiteParameter("@StateKey");
                    cmd.Parameters.Add(pKey);
                    var pValue = new SQLiteParameter("@StateValue");
                    cmd.Parameters.Add(pValue);

                    pKey.Value = key;
                    pValue.Value = value;
                    LogCommandText(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the exact value "Yes" counts as true. "No", a missing key or any other text gives
        /// false.
        /// </summary>
        public Boolean IsBackfilledSuccess()
        {
            var result = GetSharedState(SharedStateKeys.HasBackfilledSuccessKey);
            return (result == SharedStateKeys.HasBackfilledSuccessKey_YesValue);
        }
        public void SetIsBackfilledSuccess()
        {
            SetSharedState(SharedStateKeys.HasBackfilledSuccessKey, SharedStateKeys.HasBackfilledSuccessKey_YesValue);
        }
        /// <summary>
        /// Each call returns a new, empty tracker. The Remove, Update and Clear methods record IPs
        /// only into trackers created here, because they cast to the private implementation.
        /// </summary>
        public ITriggeredRuleChangeTracker MakeTriggeredRuleChangeTracker()
        {
            return new TriggeredRuleChangeTracker();
        }
        /// <summary>
        /// Loads every CachedRuleTriggered row, expired or not, and turns each into a
        /// TriggeredRule. Rows whose IP does not parse are skipped. A RuleID that is not a valid
        /// Guid makes Guid.Parse throw and ends the whole call.
        /// </summary>
        public TriggeredRule[] GetAllRuleTriggered()
        {
            var db = GetOrCreateDatabase();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRuleTriggered_SelectPrefix;

                var dt = GetAllRows(cmd);
                var trs = new List<MatchingStore.TriggeredRule>();
                foreach (var dr in dt.Results.AsEnumerable())
                {
                    var rowid = dr.Field<Int64>(_tableCachedRuleTriggered_fieldID);
                    var ruleID = GetGuidFromDataRow(dr, _tableCachedRuleTriggered_fieldRuleID);
                    var ipAddressString = dr.Field<String>(_tableCachedRuleTriggered_fieldIPAddress);
                    var ipAddress = IPInterning.TryParse(ipAddressString);
                    if (ipAddress == null)
                    {
                        continue;
                    }
                    var expirationUTCTimestamp = dr.Field<DateTime>(_tableCachedRuleTriggered_fieldExpirationTimestamp);
                    var observationInfo = dr.Field<String>(_tableCachedRuleTriggered_fieldObservationInfo);
                    // ObservationInfo is parsed from the JSON written by UpdateRuleTriggered; keys
                    // that are not valid year-month strings are dropped in that parse.
                    var observationInfoModel = ObservationInfoModel.TryParseOptimizedJSON(observationInfo);
                    if (observationInfoModel == null)
                    {
                        continue;
                    }
                    trs.Add(new TriggeredRule(rowid, ruleID, ipAddress, expirationUTCTimestamp, observationInfoModel));
                }
                return trs.ToArray();
            }
        }

        /// <summary>
        /// Deletes every triggered row whose expiry is at or before utcTimestamp; a row expiring
        /// exactly at the given time is removed. IPs are gathered with a SELECT first, because the
        /// DELETE does not return them. They are reported to the tracker only after the DELETE has
        /// run.
        /// </summary>
        public void RemoveExpiredRuleTriggered(DateTime utcTimestamp, ITriggeredRuleChangeTracker changeTracker = null)
        {
            var db = GetOrCreateDatabase();
            var expiredIPAddresses = new HashSet<String>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText =
                    _tableCachedRuleTriggered_SelectPrefix +
                    " WHERE " + _tableCachedRuleTriggered_fieldExpirationTimestamp + " <= @ExpirationUTCTimestamp";
                var pExpirationUTCTimestamp = new SQLiteParameter("@ExpirationUTCTimestamp");
                cmd.Parameters.Add(pExpirationUTCTimestamp);

                pExpirationUTCTimestamp.Value = utcTimestamp;

                var dt = GetAllRows(cmd);
                var rowsExpiring = dt.Results;
                foreach (var row in rowsExpiring.AsEnumerable())
                {
                    var ip = row.Field<String>(_tableCachedRuleTriggered_fieldIPAddress);
                    expiredIPAddresses.Add(ip);
                }
            }

            // Uses the same <= condition and value as the SELECT above, so the reported IPs are
            // exactly those of the rows being deleted, as long as nothing writes in between on
            // this connection.
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText =
                    "DELETE FROM " + _tableCachedRuleTriggeredName +
                    " WHERE " + _tableCachedRuleTriggered_fieldExpirationTimestamp + " <= @ExpirationUTCTimestamp";
                var pExpirationUTCTimestamp = new SQLiteParameter("@ExpirationUTCTimestamp");
                cmd.Parameters.Add(pExpirationUTCTimestamp);

                pExpirationUTCTimestamp.Value = utcTimestamp;

                LogCommandText(cmd);
                cmd.ExecuteNonQuery();
                if (expiredIPAddresses.Count > 0)
                {
                    if (changeTracker != null)
                    {
                        // Trackers not made by MakeTriggeredRuleChangeTracker fail this cast and
                        // receive no notifications.
                        var impl = changeTracker as TriggeredRuleChangeTracker;
                        if (impl != null)
                        {
                            foreach (var ipString in expiredIPAddresses)
                            {
                                impl.NoteChangeForIPAddress(ipString);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every triggered row for the IP, whatever its rule or hash. The tracker is
        /// notified only when at least one row was actually deleted.
        /// </summary>
        public void RemoveRuleTriggered(String ip, ITriggeredRuleChangeTracker changeTracker = null)
        {
            var db = GetOrCreateDatabase();

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + _tableCachedRuleTriggeredName
                    + " WHERE " + TableFieldWhereClauses(
                    _tableCachedRuleTriggered_fieldIPAddress);
                var pIPAddress = new SQLiteParameter("@IP");
                cmd.Parameters.Add(pIPAddress);
                pIPAddress.Value = ip;

                LogCommandText(cmd);
                var rowsDeleted = cmd.ExecuteNonQuery();
                if (rowsDeleted > 0)
                {
                    if (changeTracker != null)
                    {
                        var impl = changeTracker as TriggeredRuleChangeTracker;
                        if (impl != null)
                        {
                            impl.NoteChangeForIPAddress(ip);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the IP's triggered state with a single new row. Old rows for the IP, under any
        /// rule, are deleted first, then the new row is inserted and the IP is noted as changed.
        /// The two steps are separate commands with no transaction around them.
        /// </summary>
        public void UpdateRuleTriggered(Guid ruleID, string matchHash, string ip, DateTime utcTimestamp, ObservationInfoModel observationInfoModel, DateTime utcExpiredTimestamp, ITriggeredRuleChangeTracker changeTracker = null)
        {
            var db = GetOrCreateDatabase();

            // Removing first keeps at most one triggered row per IP for rows written through this
            // method.
            RemoveRuleTriggered(ip, changeTracker);

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRuleTriggered_Insert;
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);
                var pMatchHash = new SQLiteParameter("@MatchHash");
                cmd.Parameters.Add(pMatchHash);
                var pIP = new SQLiteParameter("@IP");
                cmd.Parameters.Add(pIP);
                var pUTCTimestamp = new SQLiteParameter("@UTCTimestamp");
                cmd.Parameters.Add(pUTCTimestamp);
                var pObservationInfo = new SQLiteParameter("@ObservationInfo");
                cmd.Parameters.Add(pObservationInfo);
                var pExpirationUTCTimestamp = new SQLiteParameter("@ExpirationUTCTimestamp");
                cmd.Parameters.Add(pExpirationUTCTimestamp);

                pRuleID.Value = ruleID.ToString();
                pMatchHash.Value = matchHash;
                pIP.Value = ip;
                pUTCTimestamp.Value = utcTimestamp;
                // Stored as the short JSON form, for example {"2023-7":[12,15]}.
                // GetAllRuleTriggered reads it back with TryParseOptimizedJSON.
                pObservationInfo.Value = observationInfoModel.ToOptimizedJSON();
                pExpirationUTCTimestamp.Value = utcExpiredTimestamp;

                LogCommandText(cmd);
                cmd.ExecuteNonQuery();
                if (changeTracker != null)
                {
                    var impl = changeTracker as TriggeredRuleChangeTracker;
                    if (impl != null)
                    {
                        impl.NoteChangeForIPAddress(ip);
                    }
                }
            }
        }
        /// <summary>
        /// Guid.Parse throws FormatException on text that is not a Guid, so a bad stored value
        /// stops the caller rather than skipping the row.
        /// </summary>
        private Guid GetGuidFromDataRow(DataRow row, String column)
        {
            var guidString = row.Field<String>(column);
            var guid = Guid.Parse(guidString);
            return guid;
        }
        /// <summary>
        /// Returns the given rule ids that have no CachedRules row. Null or empty input returns an
        /// empty array without touching the database. For example, input [A, B, C] with a stored
        /// row for B returns [A, C].
        /// </summary>
        public Guid[] GetRuleIDsNeedingBackfill(Guid[] ruleIDs)
        {
            if (ruleIDs == null || ruleIDs.Length == 0)
            {
                return new Guid[] { };
            }
            var db = GetOrCreateDatabase();
            var result = ruleIDs.ToList();
            using (var cmd = db.CreateCommand())
            {
                // Ids are embedded with Guid.ToString's hyphenated lowercase form. The IN
                // comparison matches only because StoreRuleIDsCompletedBackfill stores that same
                // form.
                cmd.CommandText = _tableCachedRules_SelectPrefix + " WHERE " + _tableCachedRules_fieldRuleID + " IN (" + String.Join(", ", ruleIDs.Select((r) => ("'" + r + "'"))) + ")";
                var dt = GetAllRows(cmd);
                var dataRows = dt.Results;
                foreach (var dataRow in dataRows.AsEnumerable())
                {
                    var ruleID = GetGuidFromDataRow(dataRow, _tableCachedRules_fieldRuleID);
                    // List.Remove removes one occurrence and does nothing if the id is absent.
                    // Duplicate stored rows for one id are therefore harmless, but an id passed in
                    // twice keeps one copy in the result.
                    result.Remove(ruleID);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Records each id as backfilled, one INSERT per id, without a transaction and without
        /// checking for existing rows. Null or empty input does nothing.
        /// </summary>
        public void StoreRuleIDsCompletedBackfill(Guid[] ruleIDs)
        {
            if (ruleIDs == null || ruleIDs.Length == 0)
            {
                return;
            }
            var db = GetOrCreateDatabase();

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRules_Insert;
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);
                cmd.Prepare();

                foreach (var guid in ruleIDs)
                {
                    pRuleID.Value = guid.ToString();
                    LogCommandText(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears the backfilled mark for each id by deleting all its CachedRules rows. Each id is
        /// then passed to InvalidateRuleIfMatchHashHasChanged, which removes the rule's match data
        /// and triggered rows.
        /// </summary>
        public void InvalidateRuleIDsCompletedBackfill(Guid[] ruleIDs)
        {
            if (ruleIDs == null || ruleIDs.Length == 0)
            {
                return;
            }
            var db = GetOrCreateDatabase();

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + _tableCachedRulesName + " WHERE " + TableFieldWhereClauses(_tableCachedRules_fieldRuleID);
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);
                cmd.Prepare();

                foreach (var ruleID in ruleIDs)
                {
                    pRuleID.Value = ruleID.ToString();
                    LogCommandText(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            foreach (var ruleID in ruleIDs)
            {
                // this translates a change in the ruleID to a change in the matches list
                InvalidateRuleIfMatchHashHasChanged(ruleID, "");
            }
        }
        /// <summary>
        /// Removes cached data for a rule whose stored match hashes differ from ruleMatchHash. For
        /// each differing hash it drops the per-rule table if known, deletes the metadata rows and
        /// deletes the triggered rows. When every metadata row differs, the rule's CachedRules row
        /// is also deleted so the rule is reported as needing backfill again. No change tracker is
        /// notified.
        /// </summary>
        public void InvalidateRuleIfMatchHashHasChanged(Guid ruleID, String ruleMatchHash)
        {
            var db = GetOrCreateDatabase();
            var needsInvalidation = false;
            var invalidatedAllRules = false;
            var matchHashesWithExtantTable = new HashSet<String>();
            var numMatchesForTheseHashesWithExtantTable = 0;

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix + " WHERE " + TableFieldWhereClauses(_tableCachedRuleMatchesTables_fieldRuleID);
                var pRuleID = new SQLiteParameter("@RuleID");
                cmd.Parameters.Add(pRuleID);

                pRuleID.Value = ruleID.ToString();

                var dt = GetAllRows(cmd).Results;
                foreach (var dr in dt.AsEnumerable())
                {
                    // ID IP RuleID MatchHash LatestUTCTimestamp LatestObservationID

                    var matchHash = dr.Field<String>(_tableCachedRuleMatchesTables_fieldMatchHash);
                    var ip = dr.Field<String>(_tableCachedRuleMatchesTables_fieldIPAddress);
                    var metadataID = dr.Field<Int64>(_tableCachedRuleMatchesTables_fieldID);
                    // Hashes equal to the current one are kept. The count of differing rows is
                    // compared with the total below to tell whether every row is stale.
                    if (matchHash != ruleMatchHash)
                    {
                        needsInvalidation = true;
                        matchHashesWithExtantTable.Add(matchHash);
                        numMatchesForTheseHashesWithExtantTable++;
                    }
                }
                // Example: metadata rows with hashes [A, A, B] and current hash B give stale set
                // {A} with 2 of 3 rows stale, so CachedRules stays. With current hash C, the stale
                // set is {A, B}, all 3 rows are stale, and CachedRules is cleared as well.
                if (needsInvalidation && numMatchesForTheseHashesWithExtantTable == dt.Rows.Count)
                {
                    invalidatedAllRules = true;
                }
            }
            if (needsInvalidation)
            {
                foreach (var matchHash in matchHashesWithExtantTable)
                {
                    var matchTableForDeletion = MakeTableCachedRuleMatchesRuleName(ruleID, matchHash);
                    // Drops only tables the cached set knows about, then removes the name from
                    // that set. AddCachedRuleMatches will recreate the table if data arrives later
                    // under the same hash.
                    if (TableExists(db, matchTableForDeletion))
                    {
                        using (var cmd = db.CreateCommand())
                        {
                            cmd.CommandText = "DROP TABLE " + matchTableForDeletion;
                            LogCommandText(cmd);
                            cmd.ExecuteNonQuery();
                            TableNoLongerExists(matchTableForDeletion);
                        }
                    }
                    // Deletes the metadata rows for this rule and stale hash across all IPs, so
                    // readers return null for them afterwards.
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + _tableCachedRuleMatchesTablesName
                            + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleMatchesTables_fieldRuleID,
                            _tableCachedRuleMatchesTables_fieldMatchHash);
                        var pRuleID = new SQLiteParameter("@RuleID");
                        cmd.Parameters.Add(pRuleID);
                        var pMatchHash = new SQLiteParameter("@MatchHash");
                        cmd.Parameters.Add(pMatchHash);

                        pRuleID.Value = ruleID.ToString();
                        pMatchHash.Value = matchHash;

                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                    // Triggered rows are matched on rule and hash, so triggered state under the
                    // current hash is left alone.
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + _tableCachedRuleTriggeredName
                            + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleTriggered_fieldRuleID,
                            _tableCachedRuleTriggered_fieldMatchHash);
                        var pRuleID = new SQLiteParameter("@RuleID");
                        cmd.Parameters.Add(pRuleID);
                        var pMatchHash = new SQLiteParameter("@MatchHash");
                        cmd.Parameters.Add(pMatchHash);
                        pRuleID.Value = ruleID.ToString();
                        pMatchHash.Value = matchHash;

                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
                if (invalidatedAllRules)
                {
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + _tableCachedRulesName
                            + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRules_fieldRuleID);
                        var pRuleID = new SQLiteParameter("@RuleID");
                        cmd.Parameters.Add(pRuleID);

                        pRuleID.Value = ruleID.ToString();

                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every cached match and triggered row for each pardoned IP. It first gathers the
        /// IP's metadata rows, then per row deletes that IP's matches from the per-rule table, the
        /// metadata row itself by ID, and the IP's triggered rows. CachedSuccess and
        /// CachedSuccessTables are not changed.
        /// </summary>
        public void RemoveMatchesForIPAddresses(string[] pardonedIPAddressesAsStrings, MatchingStore.ITriggeredRuleChangeTracker changeTracker)
        {
            var db = GetOrCreateDatabase();
            var idsToDelete = new List<Tuple<String, Guid, String, Int64>>();
            foreach (var ipaddress in pardonedIPAddressesAsStrings)
            {
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix
                        + " WHERE " + TableFieldWhereClauses(
                        _tableCachedRuleMatchesTables_fieldIPAddress);

                    var pIPAddress = new SQLiteParameter("@IP");
                    cmd.Parameters.Add(pIPAddress);

                    pIPAddress.Value = ipaddress;

                    var dt = GetAllRows(cmd).Results;
                    foreach (var dr in dt.AsEnumerable())
                    {
                        // ID IP RuleID MatchHash LatestUTCTimestamp LatestObservationID

                        var matchHash = dr.Field<String>(_tableCachedRuleMatchesTables_fieldMatchHash);
                        var ip = dr.Field<String>(_tableCachedRuleMatchesTables_fieldIPAddress);
                        var ruleID = GetGuidFromDataRow(dr, _tableCachedRuleMatchesTables_fieldRuleID);
                        var metadataID = dr.Field<Int64>(_tableCachedRuleMatchesTables_fieldID);
                        idsToDelete.Add(new Tuple<string, Guid, string, Int64>(ip, ruleID, matchHash, metadataID));
                    }
                }
                // Each pardoned IP is noted as changed, even if it had no metadata rows.
                if (changeTracker != null)
                {
                    var impl = changeTracker as TriggeredRuleChangeTracker;
                    if (impl != null)
                    {
                        impl.NoteChangeForIPAddress(ipaddress);
                    }
                }
            }

            // The deletes run after all lookups have finished, so no table is changed while its
            // rows are still being read.
            if (idsToDelete.Any())
            {
                foreach (var idToDelete in idsToDelete)
                {
                    var ip = idToDelete.Item1;
                    var ruleID = idToDelete.Item2;
                    var matchHash = idToDelete.Item3;
                    var metadataID = idToDelete.Item4;

                    var tableName = MakeTableCachedRuleMatchesRuleName(ruleID, matchHash);

                    // The per-rule tables store the ToString85 form, so the metadata's plain IP
                    // string is converted before the delete.
                    var ip85 = IPInterning.ToString85(IPInterning.TryParse(ip));

                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + tableName + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleMatchesRule_fieldIPAddressAscii85);
                        var pIPAddress = new SQLiteParameter("@IPAddressAscii85");
                        cmd.Parameters.Add(pIPAddress);

                        pIPAddress.Value = ip85;
                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + _tableCachedRuleMatchesTablesName + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleMatchesTables_fieldID);
                        var pID = new SQLiteParameter("@ID");
                        cmd.Parameters.Add(pID);

                        pID.Value = metadataID;
                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                    // Runs once per metadata row of the IP. After the first run, the repeats find
                    // nothing left to delete.
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + _tableCachedRuleTriggeredName
                            + " WHERE " + TableFieldWhereClauses(
                            _tableCachedRuleTriggered_fieldIPAddress);
                        var pIPAddress = new SQLiteParameter("@IP");
                        cmd.Parameters.Add(pIPAddress);
                        pIPAddress.Value = ip;

                        LogCommandText(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes match rows older than the cutoff from every per-rule table named in the
        /// metadata, and success rows older than it from CachedSuccess. It reports each affected IP
        /// to the tracker and returns true if at least one row was deleted. The metadata tables and
        /// _ipsWithCachedSuccessTable are left unchanged.
        /// </summary>
        public Boolean ClearOutOldMatchedAndSuccessesBefore(DateTime beforeUTCTimestamp, ITriggeredRuleChangeTracker changeTracker)
        {
            var db = GetOrCreateDatabase();
            var impl = changeTracker as TriggeredRuleChangeTracker;
            var idsWhereTheAmountRemainingIs0 = new List<Tuple<Guid, String>>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = _tableCachedRuleMatchesTables_SelectPrefix;

                var dt = GetAllRows(cmd).Results;
            
                // Reduces all metadata rows to the distinct (RuleID, MatchHash) pairs, so each
                // per-rule table is visited once however many IPs share it.
                var groupedByRules =
                dt.AsEnumerable().Select(row => new { row = row, ruleid = GetGuidFromDataRow(row, _tableCachedRuleMatchesTables_fieldRuleID) }).Select(a => new { row = a.row, ruleid = a.ruleid, matchHash = a.row.Field<String>(_tableCachedRuleMatchesTables_fieldMatchHash) }).Select(a => Tuple.Create(a.ruleid, a.matchHash)).Distinct().Select(z => Tuple.Create(z.Item1, z.Item2)).ToArray();

                idsWhereTheAmountRemainingIs0.AddRange(groupedByRules);
            }
            var numRemoved = 0;
            foreach (var idsWhereTheAmountRemainingIs0Row in idsWhereTheAmountRemainingIs0)
            {
                var ruleID = idsWhereTheAmountRemainingIs0Row.Item1;
                var matchHash = idsWhereTheAmountRemainingIs0Row.Item2;

                var tableName = MakeTableCachedRuleMatchesRuleName(ruleID, matchHash);

                // Strict < on both the SELECT and the DELETE: a row stamped exactly at
                // beforeUTCTimestamp is kept. The SELECT runs first so the affected IPs are known
                // before their rows are gone.
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = TableSelectStatementPrefix(
                        tableName,
                        _tableCachedRuleMatchesRule_fieldID,
                        _tableCachedRuleMatchesRule_fieldIPAddressAscii85)
                        + " WHERE " + _tableCachedRuleMatchesRule_fieldTimestamp + " < @Timestamp";
                    var pTimestamp = new SQLiteParameter("@Timestamp");
                    cmd.Parameters.Add(pTimestamp);

                    pTimestamp.Value = beforeUTCTimestamp;

                    var dt = GetAllRows(cmd);
                    // Each IPAddressAscii85 value is reported once per table. It is converted back
                    // to the plain string form used elsewhere with IPInterning.TryParse85 and
                    // ToString.
                    var ipOfRowsRemoved = dt.Results.AsEnumerable().Select(dr => dr.Field<String>(_tableCachedRuleMatchesRule_fieldIPAddressAscii85)).Distinct().ToArray();

                    var ips = ipOfRowsRemoved.Select((ip85) => IPInterning.ToString(IPInterning.TryParse85(ip85))).ToArray();
                    if (impl != null)
                    {
                        foreach (var ip in ips)
                        {
                            impl.NoteChangeForIPAddress(ip);
                        }
                    }
                }
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM " + tableName + " WHERE " + _tableCachedRuleMatchesRule_fieldTimestamp + " < @Timestamp";
                    var pTimestamp = new SQLiteParameter("@Timestamp");
                    cmd.Parameters.Add(pTimestamp);
                    pTimestamp.Value = beforeUTCTimestamp;

                    // ExecuteNonQuery returns the number of deleted rows, which is added to the
                    // total that decides the return value.
                    var rowsRemoved = cmd.ExecuteNonQuery();
                    numRemoved += rowsRemoved;
                }
            }

            var keysFromCachedSuccess = _ipsWithCachedSuccessTable.Keys;

            // Must be set up before the DELETE below so the AFTER DELETE trigger records the
            // IPAddressAscii85 of every success row removed. The DELETE must run on this same
            // connection, where sp_note_changed is bound.
            var tableNotifyCachedSuccess = NoteChangedCentral.RegisterListenerAndSetUpTriggerHashSet(db, MatchingStore._tableCachedSuccessName, MatchingStore._tableCachedSuccess_fieldIPAddressAscii85);

            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + _tableCachedSuccessName + " WHERE " + _tableCachedSuccess_fieldTimestamp + " < @Timestamp";
                var pTimestamp = new SQLiteParameter("@Timestamp");
                cmd.Parameters.Add(pTimestamp);
                pTimestamp.Value = beforeUTCTimestamp;

                var rowsRemoved = cmd.ExecuteNonQuery();
                numRemoved += rowsRemoved;
            }
 
            // Drops the trigger and unregisters the listener before the results are used, so later
            // deletes on CachedSuccess are no longer reported. The set holds each distinct removed
            // IPAddressAscii85 once.
            var removedIPAddressesFromTable = tableNotifyCachedSuccess.GetResults(db);
            if (impl != null)
            {
                foreach (var ip85 in removedIPAddressesFromTable)
                {
                    var ip = IPInterning.ToString(IPInterning.TryParse85(ip85));
                    impl.NoteChangeForIPAddress(ip);
                }
            }
            // Counts both per-rule match rows and success rows. Triggered rows are not touched
            // here.
            var wasSomethingRemoved = numRemoved > 0;
            return wasSomethingRemoved;
        }

        /// <summary>
        /// Collects the IPs whose triggered or match state was changed by this store's methods.
        /// Each NoteChangeForIPAddress replaces the immutable set with a new one, so a
        /// ChangesForIPAddresses value already handed out is not changed afterwards.
        /// </summary>
        private class TriggeredRuleChangeTracker : ITriggeredRuleChangeTracker
        {
            private ImmutableHashSet<String> _changesForIPAddresses = ImmutableHashSet<String>.Empty;
            public void NoteChangeForIPAddress(String ip)
            {
                // ImmutableHashSet.Add returns a new set and ignores duplicates. Noting the same
                // IP twice, as UpdateRuleTriggered can do, leaves one entry.
                _changesForIPAddresses = _changesForIPAddresses.Add(ip);
            }
            public Boolean HasChanges { get { return !(_changesForIPAddresses.IsEmpty); } }
            public ImmutableHashSet<String> ChangesForIPAddresses { get { return _changesForIPAddresses; } }
        }
        /// <summary>
        /// Read-only view handed to callers. Recording changes needs the private implementation,
        /// which is why the store's methods cast to it.
        /// </summary>
        public interface ITriggeredRuleChangeTracker
        {
            Boolean HasChanges { get; }
            ImmutableHashSet<String> ChangesForIPAddresses { get; }
        }
    }
}
