/*
 * Prepares the client's local SQL Server Compact database before the app uses it. It creates the
 * database if it is missing and brings its schema up to date with Entity Framework migrations. It
 * then checks the schema, runs one-time data conversions, installs default detector rules, shrinks
 * the file if needed, fills in missing settings and reconciles license rows.
 * BootstrapLocalDatabase creates a TaskCompletionSource and hands it to
 * BootstrapLocalDatabaseDoWork, which finishes the task with a BootstrappingResult. The JSON
 * status file at Program.PendingDatabaseMigrationPath is shared between processes: the working
 * process rewrites it on every status update and deletes it when done, and any other process that
 * finds it only shows its progress and polls every five seconds.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Obvilin.ClientCommon.Core;
using Obvilin.Client.Core;
using Obvilin.Client.Migrations;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.LocalDatabase
{
    static partial class Bootstrap
    {
        /// <summary>
        /// Replaces the whole status file with JSON holding this process's ID and session ID, the
        /// current UTC time and the status text. WriteAllText overwrites the file, so only the
        /// latest status survives. A waiting process reads back just the Status field.
        /// </summary>
        private static void WriteStatus(string status)
        {
            var cp = Process.GetCurrentProcess();
            var bstatus = new BootstrapStatus
                              {
                                  ProcessID = cp.Id,
                                  SessionID = cp.SessionId,
                                  Timestamp = DateTime.UtcNow,
                                  Status = status
                              };

            var serializedjson = JsonConvert.SerializeObject(bstatus);
            File.WriteAllText(Program.PendingDatabaseMigrationPath, serializedjson, Encoding.UTF8);
        }

        /// <summary>
        /// Row shape for the raw SqlQuery schema queries below. Entity Framework fills Table_Name
        /// and Column_Name by matching column names, so those queries must return columns with
        /// exactly these names.
        /// </summary>
        private sealed class TableAndColumn
        {
            private string _table_Name;

            private string _column_Name;

            public TableAndColumn()
            {
            }

            public string Table_Name
            {
                get
                {
                    return _table_Name;
                }
                set
                {
                    _table_Name = value;
                }
            }

            public string Column_Name
            {
                get
                {
                    return _column_Name;
                }
                set
                {
                    _column_Name = value;
                }
            }
        }

        /// <summary>
        /// JSON payload of the shared status file. It has a public parameterless constructor and
        /// settable properties so Json.NET can both write and read it.
        /// </summary>
        public class BootstrapStatus
        {
            private int _processID;

            private int _sessionID;

            private DateTime _timestamp;

            private string _status;

            public BootstrapStatus()
            {
            }

            public int ProcessID
            {
                get
                {
                    return _processID;
                }
                set
                {
                    _processID = value;
                }
            }

            public int SessionID
            {
                get
                {
                    return _sessionID;
                }
                set
                {
                    _sessionID = value;
                }
            }

            public DateTime Timestamp
            {
                get
                {
                    return _timestamp;
                }
                set
                {
                    _timestamp = value;
                }
            }

            public string Status
            {
                get
                {
                    return _status;
                }
                set
                {
                    _status = value;
                }
            }
        }

        /// <summary>
        /// Either waits on another process or does the whole bootstrap on the calling thread. When
        /// it waits, it returns without completing completionSource and runs itself again from a
        /// timer callback. When it works, it completes completionSource exactly once: with a
        /// failure from a catch block or with success at the end. No exception escapes the try
        /// blocks.
        /// </summary>
        private static void BootstrapLocalDatabaseDoWork(RepositoryFactory repositoryFactory, Action<string> statusReporter, TaskCompletionSource<BootstrappingResult> completionSource)
        {
            // The status file is treated as a sign that another process is bootstrapping. Once
            // that process deletes it, the next poll here falls through and this process runs the
            // bootstrap itself.
            if (File.Exists(Program.PendingDatabaseMigrationPath) == true)
            {
                // Boot strapping is already being worked on by another process.
                // We need to simply display progress till done
                
                try
                {
                    // The other process may be rewriting or deleting the file at this moment. The
                    // empty catch below ignores read or parse errors, and the poll goes on
                    // regardless.
                    var jsonText = File.ReadAllText(Program.PendingDatabaseMigrationPath);
                    var jsonObject = JsonConvert.DeserializeObject<BootstrapStatus>(jsonText);
                    if (jsonObject != null)
                    {
                        statusReporter(jsonObject.Status);
                    }
                }
                catch
                {
                }

                // The variable is declared before it is assigned so the callback can refer to it
                // and dispose it. A due time of 5 s with a period of -1 ms makes the timer fire
                // once, and each run of the method arms a fresh one if it still has to wait.
                Timer timer = null;
                timer = new Timer(state =>
                {
                    BootstrapLocalDatabaseDoWork(repositoryFactory, statusReporter, completionSource);
                    timer.Dispose();
                }, null, TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(-1));
                return;
            }

            // Else touch boot-strapping status to let others know to display progress

            WriteStatus(StringResolver.GetString(2036235135));

            // The original reporter is kept in its own variable because the wrapper lambda
            // captures variables, not values. Calling statusReporter inside the wrapper would call
            // the wrapper itself and recurse without end. From here on, every status goes to both
            // the UI reporter and the shared file.
            var originalStatusReporter = statusReporter;
            statusReporter = str =>
            {
                originalStatusReporter(str);
                WriteStatus(str);
            };

            // Both values are filled in along the way and are only returned in the success result
            // at the end. The failure results always carry null and false.
            Guid? foundLicenseKey = null;
            var licenesWereReset = false;
            try
            {
                // The context is created inside the try so the inner finally can dispose it even
                // when creating it or any later step throws.
                ObvilinLocalDBContext localizeddb = null;
                try
                {
                    // First run check: if no db exist, create it
                    localizeddb = repositoryFactory();

                    var justCreatedNew = false;
                    // SqlCeEngine.CreateDatabase creates an empty database file from the
                    // connection string. Initialize(true) then forces Entity Framework to run its
                    // initializer against it. justCreatedNew decides several branches below and is
                    // passed to every ServiceKeys.TryRun call.
                    if (localizeddb.Database.Exists() == false)
                    {
                        var en = new SqlCeEngine(localizeddb.Database.Connection.ConnectionString);
                        en.CreateDatabase();
                        localizeddb.Database.Initialize(true);
                        justCreatedNew = true;
                    }

                    // The scripting decorator produces SQL text for a migration range instead of
                    // applying it, and initialMigrationId is read from the Initial migration's
                    // metadata. The branch below is taken when Initial is still reported as
                    // pending for this database.
                    var dbMigrator = new DbMigrator(new Configuration());
                    var scriptor = new MigratorScriptingDecorator(dbMigrator);
                    var initialMigrationId = ((System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata)new Initial()).Id;
                    if (dbMigrator.GetPendingMigrations().Contains(initialMigrationId))
                    {
                        statusReporter(StringResolver.GetString(2036235155));

                        var dbMigrations = dbMigrator.GetDatabaseMigrations();
                        // This splits on whether the recorded migration history holds an ID ending
                        // with the resolved suffix. The else branch acts only on a newly created
                        // database, so an existing database without such an ID gets no migration
                        // in this branch.
                        if (dbMigrations.Any(str => str.EndsWith(StringResolver.GetString(2036228402))))
                        {
                            string scriptedCommand = null;

                            // A null target in ScriptUpdate means the latest migration. For a new
                            // database the script therefore runs from the first recorded migration
                            // up to the latest one.
                            if (justCreatedNew)
                                scriptedCommand = scriptor.ScriptUpdate(dbMigrations.First(), null);
                            else
                            {
                                // For an existing database, the script from an empty database up
                                // to Initial is cut to start at the first case-insensitive match
                                // of the marker text. If the marker is absent, IndexOf returns -1,
                                // Substring throws ArgumentOutOfRangeException, and the general
                                // catch turns that into a failed result.
                                string commandWithDanglingRollbacks = scriptor.ScriptUpdate(null, initialMigrationId);
                                string sliceBeforeDangling1 = StringResolver.GetString(2036235191);
                                string strippedToUpdateDatabase =
                                    commandWithDanglingRollbacks.Substring(commandWithDanglingRollbacks.IndexOf(sliceBeforeDangling1, StringComparison.InvariantCultureIgnoreCase));

                                scriptedCommand = strippedToUpdateDatabase;

                                // This fixed command runs against the existing database before the
                                // trimmed script is executed.
                                localizeddb.Database.ExecuteSqlCommand(StringResolver.GetString(2036235228));
                            }

                            // And now do the migrations
                            var didDowngrades = localizeddb.Database.ExecuteSqlCommand(scriptedCommand);

                            // One more: apply up but only the last one.
                            var dbMigratorAgain = new DbMigrator(new Configuration());
                            // A new migrator is created so its pending list is read after the
                            // scripted SQL has run. LastOrDefault gives null when nothing is
                            // pending, and then no update is made.
                            var lastMigrationId = dbMigratorAgain.GetPendingMigrations().LastOrDefault();
                            if (lastMigrationId != null)
                            {
                                dbMigratorAgain.Update(lastMigrationId);
                            }
                        }
                        else
                        {
                            if (justCreatedNew)
                            {
                                // The schema query's rows are searched for a table named after the
                                // Setting type's full name plus a resolved suffix. If such a table
                                // exists, the database migrates to its last pending migration; if
                                // not, it takes the full Update to the latest migration.
                                string findSetting = StringResolver.GetString(2036229124);
                                var alltacs = localizeddb.Database.SqlQuery<TableAndColumn>(findSetting);
                                var tablename = typeof(Setting).ToString() + StringResolver.GetString(2036249697);
                                if (alltacs.Any(tac => tac.Table_Name == tablename))
                                {
                                    var dbMigratorAgain = new DbMigrator(new Configuration());
                                    var lastMigrationId = dbMigratorAgain.GetPendingMigrations().LastOrDefault();
                                    if (lastMigrationId != null)
                                    {
                                        dbMigratorAgain.Update(lastMigrationId);
                                    }
                                }
                                else
                                {
                                    var dbMigratorAgain = new DbMigrator(new Configuration());
                                    IEnumerable<string> migrationsToApply = dbMigratorAgain.GetPendingMigrations();
                                    dbMigratorAgain.Update();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Initial is already applied, which is the usual path for an existing
                        // database, so every pending migration is applied.
                        statusReporter(StringResolver.GetString(2036235155));

                        var dbMigratorAgain = new DbMigrator(new Configuration());
                        dbMigratorAgain.Update();
                    }

                    // After migration, the schema query's rows are grouped by table. One known
                    // table gets three fixed SQL fixups. Any other table in the result is reported
                    // with its columns, logged, shown in a message box, and followed by an
                    // application shutdown with exit code -1.
                    IEnumerable<TableAndColumn> alltablewithcolumn = localizeddb.Database.SqlQuery<TableAndColumn>(StringResolver.GetString(2036229173));
                    foreach (var g in alltablewithcolumn.GroupBy(c => c.Table_Name))
                    {
                        var tblnm = g.Key;
                        var columns = g.ToArray();
                        if (tblnm == StringResolver.GetString(2036229240))
                        {
                            string[] fixups =
                            {
                                StringResolver.GetString(2036229258),
                                StringResolver.GetString(2036229290),
                                StringResolver.GetString(2036229533)
                            };

                            foreach (var fub in fixups)
                            {
                                localizeddb.Database.ExecuteSqlCommand(fub);
                            }
                        }
                        else
                        {
                            // The message lists the table name and its column names joined with a
                            // resolved separator, for example a table with columns A and B gives
                            // both names in one line.
                            var message = string.Format(StringResolver.GetString(2036229631), tblnm, string.Join(StringResolver.GetString(2036249149), columns.Select(c => c.Column_Name)));
                            // The log file sits next to the entry assembly. Path.GetDirectoryName
                            // returns null for a root path, and in that case nothing is logged but
                            // the message box is still shown.
                            var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                            if (path != null)
                            {
                                var logger = Path.Combine(path, StringResolver.GetString(2036229832));
                                File.AppendAllText(logger, Environment.NewLine + DateTime.Now.ToString(StringResolver.GetString(2036258816)) + StringResolver.GetString(2036259375) + message);
                            }

                            MessageBox.Show(message);
                            Application.Current.Shutdown(-1);
                        }
                    }

                    // Standard settings files are adopted on every run. The license key they
                    // report is kept only for a database created in this run, and a later step can
                    // override it from the license rows.
                    var syncResult = SettingsFile.AdoptStandardSettingsFiles(repositoryFactory);
                    if (justCreatedNew)
                    {
                        // This will later update the license being used
                        var accountId = syncResult.FoundLicenseKey;
                        if (accountId.HasValue)
                        {
                            foundLicenseKey = syncResult.FoundLicenseKey;
                        }
                    }

                    ObvilinLocalDBContext.StartKeepAlive();

                    // Each one-time step below goes through ServiceKeys.TryRun with a resolved
                    // key, an execution mode, justCreatedNew, the factory and an action that works
                    // on a context.
                    ServiceKeys.TryRun(StringResolver.GetString(2036245338), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                        db => DoEncryptSMTPPassword(db));

                    // migratedDetectorRules is true only when the rule conversion actually ran in
                    // this call (result Executed). It is used below to skip default rules for
                    // detectors whose rules were just converted.
                    var ruleMigrationResult = ServiceKeys.TryRun(StringResolver.GetString(2036229869), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                        db =>
                        {
                            db.Configuration.AutoDetectChangesEnabled = false;
                            DoMigrateToDetectorRule(db, statusReporter);
                        });
                    var migratedDetectorRules = ruleMigrationResult == ServiceKeys.ExecutionResult.Executed;

                    // Both arrays hold the same three detector names that
                    // TranslateDetectorLogIntoDetectorObservation and DoMigrateToDetectorRule
                    // handle.
                    string[] legacyDetectorNames =
                    {
                        StringResolver.GetString(2036259358),
                        StringResolver.GetString(2036229889),
                        StringResolver.GetString(2036229910)
                    };
                    string[] alsoMigrateDetectorLogFor =
                    {
                        StringResolver.GetString(2036259358),
                        StringResolver.GetString(2036229889),
                        StringResolver.GetString(2036229910)
                    };
                    // needsShrink is captured and set by several step lambdas. It is read only
                    // after all steps have run.
                    var needsShrink = false;

                    // Detectors are handled in the order given by GetAllMetadataInDetectorOrder.
                    // Each gets an archive-data step keyed with the cache prefix and a
                    // default-rules step keyed with the database prefix.
                    foreach (var detectorMeta in AllKnownDetectors.GetAllMetadataInDetectorOrder())
                    {
                        var meta = detectorMeta;

                        ServiceKeys.TryRun(ServiceKeys.WithCachePrefix(meta.DetectorName), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                            db =>
                            {
                                var descr = StringResolver.GetString(2036234806) + meta.FriendlyName + StringResolver.GetString(2036234820);
                                statusReporter(descr);
                                db.Configuration.AutoDetectChangesEnabled = false;
                                needsShrink = true;

                                var moved = 0;
                                // Progress adds up over all batches of one detector. For example,
                                // batches of 10000 and then 2500 rows report 10000 and then 12500
                                // moved.
                                Action<int> movedProgress = newMoved =>
                                {
                                    moved += newMoved;
                                    statusReporter(descr + StringResolver.GetString(2036249191) + moved + StringResolver.GetString(2036234781));
                                };

                                // The earliest archive timestamp migrated becomes the cutoff for
                                // the detector-log step, so only log rows older than the archived
                                // data are moved. When no archive rows existed, the cutoff is null
                                // and every log row for that detector is taken.
                                var firstMigratedObservation = DoMigrateArchiveDataForDetector(db, meta, movedProgress);
                                if (alsoMigrateDetectorLogFor.Contains(meta.DetectorName))
                                {
                                    DoMigrateDetectorLogArchiveDataForDetector(db, meta, firstMigratedObservation, movedProgress);
                                }
                            });

                        // Default rules are skipped only when all three conditions hold: the
                        // legacy rules were converted in this call, the database is not new, and
                        // the detector is one of the legacy three. For example, a new database
                        // always gets default rules, and a detector outside the legacy list always
                        // does too.
                        if (!(migratedDetectorRules && !justCreatedNew && legacyDetectorNames.Contains(meta.DetectorName)))
                        {
                            // This step runs with mode Always. Duplicates are still avoided
                            // because DoInstallDefaultRulesForDetector returns early when the
                            // detector already has any rule.
                            ServiceKeys.TryRun(ServiceKeys.WithDatabasePrefix(meta.DetectorName), ServiceKeys.ExecutionMode.Always, justCreatedNew, repositoryFactory,
                                db =>
                                {
                                    statusReporter(StringResolver.GetString(2036234856) + meta.FriendlyName + StringResolver.GetString(2036234882));
                                    db.Configuration.AutoDetectChangesEnabled = false;
                                    var rules = meta.GetDefaultRules();
                                    DoInstallDefaultRulesForDetector(db, rules, meta);
                                });
                        }
                    }

                    ServiceKeys.TryRun(StringResolver.GetString(2036229923), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                        db =>
                        {
                            db.Configuration.AutoDetectChangesEnabled = false;
                            if (MigrateToCompactContinuousBlocks(db, statusReporter))
                            {
                                needsShrink = true;
                            }
                        });

                    ServiceKeys.TryRun(StringResolver.GetString(2036229960), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                        db =>
                        {
                            // The limit is the whole minutes of the querying window, truncated by
                            // the int cast. Any lockout or trigger duration above it is clamped
                            // down; for example, with a 60-minute limit a rule with 120 minutes
                            // becomes 60.
                            var maxMinutes = (int)ObservationDuration.ObservationDurationForConsiderationForQuerying.TotalMinutes;
                            foreach (var rule in db.DetectorRules)
                            {
                                if (rule.LockoutDurationMinutes > maxMinutes)
                                {
                                    rule.LockoutDurationMinutes = maxMinutes;
                                }
                                if (rule.TriggerDurationMinutes > maxMinutes)
                                {
                                    rule.TriggerDurationMinutes = maxMinutes;
                                }
                            }
                        });

                    ServiceKeys.TryRun(StringResolver.GetString(2036229998), ServiceKeys.ExecutionMode.SkipWhenNewDatabase, justCreatedNew, repositoryFactory,
                        db =>
                        {
                            if (CleanUpOldBlockTables(db, statusReporter))
                            {
                                needsShrink = true;
                            }
                        });

                    // Shrink reclaims the file space left by the deleted rows and tables. It runs
                    // only when at least one step moved or removed data.
                    if (needsShrink)
                    {
                        statusReporter(StringResolver.GetString(2036230028));
                        var shrinkEngine = new SqlCeEngine(localizeddb.Database.Connection.ConnectionString);
                        shrinkEngine.Shrink();
                        statusReporter(StringResolver.GetString(2036230051));
                    }

                    // Defaults are written only for settings that are absent, so values the user
                    // already set are kept: LogLevel 3, ResetFailCountOnSuccessfulLogin true,
                    // UseGlobalBlackListDays 7.
                    var s = new Settings(repositoryFactory);
                    if (!s.HasSetting(StringResolver.GetString(2036247618)))
                    {
                        s.LogLevel = 3;
                    }
                    if (!s.HasSetting(StringResolver.GetString(2036247635)))
                    {
                        s.ResetFailCountOnSuccessfulLogin = true;
                    }
                    if (!s.HasSetting(StringResolver.GetString(2036247801)))
                    {
                        s.UseGlobalBlackListDays = 7;
                    }


                    // With more than one license row, all rows are removed and licenesWereReset is
                    // set. If every row carries the same non-null LicenseNumber, that value
                    // replaces any key found from the settings files. For example, three rows with
                    // number X give X, and two rows with different numbers give no key from here.
                    // A single row is left untouched.
                    if (localizeddb.Licenses.Count() > 1)
                    {
                        // There were licenses...
                        var allLicnesesToClear = localizeddb.Licenses.ToArray();
                        var numberInLicensesDistinct = allLicnesesToClear.Select(lic => lic.LicenseNumber).Distinct().ToArray();
                        if (numberInLicensesDistinct.Count() == 1)
                        {
                            var theOnlyLicenseUsed = numberInLicensesDistinct.Single();
                            if (theOnlyLicenseUsed.HasValue)
                            {
                                foundLicenseKey = theOnlyLicenseUsed.Value;
                            }
                        }

                        foreach (var lic in allLicnesesToClear)
                        {
                            localizeddb.Licenses.Remove(lic);
                        }

                        licenesWereReset = true;
                    }

                    // Persists the license removals and anything else tracked by this context, so
                    // it must come after the license loop.
                    localizeddb.SaveChanges();
                }
                catch (ReflectionTypeLoadException ee)
                {
                    // A type-load failure is reported with each loader exception's message, plus
                    // the fusion log when a file was not found. This detail is added because the
                    // outer ToString alone does not contain it.
                    var sb = new StringBuilder(ee.ToString());
                    sb.AppendLine();
                    sb.AppendLine();

                    foreach (var ex in ee.LoaderExceptions)
                    {
                        sb.AppendLine(ex.Message);
                        if (ex is FileNotFoundException)
                        {
                            var fnfe = ex as FileNotFoundException;
                            if (!String.IsNullOrEmpty(fnfe.FusionLog))
                            {
                                sb.AppendLine(StringResolver.GetString(2036230108));
                                sb.AppendLine(fnfe.FusionLog);
                            }
                        }
                        sb.AppendLine();
                    }

                    var errorMessage = sb.ToString();
                    wLog2.Log(StringResolver.GetString(2036230126) + errorMessage, 0);

                    completionSource.TrySetResult(new BootstrappingResult(false, errorMessage, null, false));
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and returned as a failed result with the full
                    // exception text. The status file is still deleted by the outer finally.
                    var errorMessage = ex.ToString();
                    wLog2.Log(StringResolver.GetString(2036230126) + errorMessage, 0);

                    completionSource.TrySetResult(new BootstrappingResult(false, errorMessage, null, false));
                    return;
                }
                finally
                {
                    // The context is disposed before the outer finally deletes the status file.
                    if (localizeddb != null)
                        localizeddb.Dispose();
                }
            }
            finally
            {
                // The status file is deleted on success and on failure, including the early
                // returns from the catch blocks, so waiting processes stop polling and run the
                // bootstrap themselves.
                File.Delete(Program.PendingDatabaseMigrationPath);
            }

            var ret = new BootstrappingResult(true, null, foundLicenseKey, licenesWereReset);
            completionSource.TrySetResult(ret);
        }

        /// <summary>
        /// Runs two resolved SQL commands and returns true when their combined affected-row counts
        /// are above zero. The caller uses that result to request a shrink.
        /// </summary>
        private static bool CleanUpOldBlockTables(ObvilinLocalDBContext localizeddb, Action<string> statusReporter)
        {
            statusReporter(StringResolver.GetString(2036228103));

            int cntW = localizeddb.Database.ExecuteSqlCommand(StringResolver.GetString(2036228212));
            int cntE = localizeddb.Database.ExecuteSqlCommand(StringResolver.GetString(2036228254));
            int cnt = cntW + cntE;
            return cnt > 0;
        }

        /// <summary>
        /// Immutable outcome of the bootstrap. On success it carries any license key found and
        /// whether license rows were cleared; on failure it carries the error text.
        /// </summary>
        internal class BootstrappingResult
        {
            private readonly bool _success;

            private readonly string _errorMessage;

            private readonly Guid? _foundLicenseKey;

            private readonly bool _licensesWereReset;

            public BootstrappingResult(bool success, string errorMessage, Guid? foundLicenseKey, bool licensesWereReset)
            {
                _success = success;
                _errorMessage = errorMessage;
                _foundLicenseKey = foundLicenseKey;
                _licensesWereReset = licensesWereReset;
            }

            public string ErrorMessage
            {
                get
                {
                    return _errorMessage;
                }
            }

            public Guid? FoundLicenseKey
            {
                get
                {
                    return _foundLicenseKey;
                }
            }

            public bool LicensesWereReset
            {
                get
                {
                    return _licensesWereReset;
                }
            }

            public bool Success
            {
                get
                {
                    return _success;
                }
            }
        }

        /// <summary>
        /// With no reporter given, status goes to Program.SetBootPhase. The work runs on the
        /// calling thread and may finish before the task is returned. If another process is
        /// bootstrapping, the task completes later from a timer thread.
        /// </summary>
        public static Task<BootstrappingResult> BootstrapLocalDatabase(RepositoryFactory repositoryFactory, Action<string> statusReporter = null)
        {
            statusReporter = statusReporter ?? (str => Program.SetBootPhase(str));
            var ret = new TaskCompletionSource<BootstrappingResult>();
            BootstrapLocalDatabaseDoWork(repositoryFactory, statusReporter, ret);
            return ret.Task;
        }

        /// <summary>
        /// Reads the stored SMTP password and writes it back through ForceSetEncryptedSMTPPassword.
        /// A null value means there is nothing to rewrite.
        /// </summary>
        private static void DoEncryptSMTPPassword(ObvilinLocalDBContext localizeddb)
        {
            var setting = new Settings(localizeddb);
            if (setting.SMTPPassword == null)
                return;

            setting.ForceSetEncryptedSMTPPassword(setting.SMTPPassword);
        }

        /// <summary>
        /// Moves archive rows of this detector's observation type into its ObservationStore in
        /// batches of 10000. Each batch is translated, sorted by UTC time and inserted, then its
        /// rows are removed and saved. The rows are removed even when their payload translates to
        /// null. q.Any() is evaluated again after each save, so the loop ends once every matching
        /// row is gone. Returns the earliest row timestamp, or null when there were none.
        /// </summary>
        private static DateTime? DoMigrateArchiveDataForDetector(ObvilinLocalDBContext localizeddb, AllKnownDetectors.DetectorMetadata meta, Action<int> movedProgress)
        {
            DateTime? firstMigratedObservation = null;
            var q = localizeddb.ArchiveDatas.Where(ad => ad.Type == meta.ObservationTypeName);
            while (q.Any())
            {
                var tengcommits = q.Take(10000).ToArray();
                var translatedObservations = tengcommits.Select(adx => ArchiveDataRepository.ReadIntoDetectorObservation(adx.Payload)).Where(ad => ad != null).OrderBy(ido => ido.UTCTimestamp).ToArray();
                meta.ObservationStore.InsertObservation(translatedObservations);
                foreach (var adx in tengcommits)
                {
                    localizeddb.ArchiveDatas.Remove(adx);
                    // The <= comparison keeps the minimum Timestamp across all batches, not just
                    // the first batch.
                    if (firstMigratedObservation == null || adx.Timestamp <= firstMigratedObservation.Value)
                    {
                        firstMigratedObservation = adx.Timestamp;
                    }
                }
                localizeddb.SaveChanges();
                movedProgress(tengcommits.Length);
            }

            return firstMigratedObservation;
        }

        /// <summary>
        /// Moves this detector's log rows into its ObservationStore in batches of 10000, then
        /// deletes them. Rows that cannot be translated, or that fall before the cutoff month, are
        /// deleted without being inserted.
        /// </summary>
        private static void DoMigrateDetectorLogArchiveDataForDetector(ObvilinLocalDBContext localizeddb, AllKnownDetectors.DetectorMetadata meta, DateTime? fromBeforeUTC, Action<int> movedProgress)
        {
            // Local time 5+1 months (half year, but counting current month as well) ago
            var earliestTime = DateTime.Today.AddMonths(-6);
            
            // First beginning of month
            var earliestTimeBeginningOfMonth = new DateTime(earliestTime.Year, earliestTime.Month, 1);
            // LogTime is compared as local time, and the translators convert it with
            // ToUniversalTime. The UTC archive cutoff is therefore converted to local time first,
            // and stays null when no archive rows were migrated.
            DateTime? before = fromBeforeUTC?.ToLocalTime();

            var q = localizeddb.DetectorLogs.Where(dl => dl.DetectorType == meta.DetectorName);
            if (before != null)
            {
                q = q.Where(dl => dl.LogTime < before.Value);
            }
            while (q.Any())
            {
                var tengcommits = q.Take(10000).ToArray();
                var translatedObservations = tengcommits.Select(dl => TranslateDetectorLogIntoDetectorObservation(dl, meta)).Where(dl => dl != null && dl.UTCTimestamp >= earliestTimeBeginningOfMonth).OrderBy(ido => ido.UTCTimestamp).ToArray();
                meta.ObservationStore.InsertObservation(translatedObservations);
                foreach (var dl in tengcommits)
                {
                    localizeddb.DetectorLogs.Remove(dl);
                }

                localizeddb.SaveChanges();
                movedProgress(tengcommits.Length);
            }
        }

        /// <summary>
        /// Conversion to the generic observation form is left to the detector's adapter.
        /// </summary>
        static IDetectorObservation TranslateBaseObserverToDetectorObservation(BaseObservation o, AllKnownDetectors.DetectorMetadata metadata)
        {
            return metadata.Adapter.ToIDetectorObservation(o);
        }

        /// <summary>
        /// Chooses a translator by comparing the detector name with three resolved names. Any other
        /// detector yields null, and the caller filters out null results.
        /// </summary>
        private static IDetectorObservation TranslateDetectorLogIntoDetectorObservation(DetectorLog dl, AllKnownDetectors.DetectorMetadata meta)
        {
            var detectorName = meta.DetectorName;
            if (detectorName == StringResolver.GetString(2036259358))
                return TranslateWinlogonDetectorLogIntoDetectorObservation(dl, meta);
            if (detectorName == StringResolver.GetString(2036229910))
                return TranslateSMTPDetectorLogIntoDetectorObservation(dl, meta);
            if (detectorName == StringResolver.GetString(2036229889))
                return TranslateSQLDetectorLogIntoDetectorObservation(dl, meta);

            return null;
        }

        /// <summary>
        /// A row whose source IP does not parse gives null and is dropped by the caller. Its local
        /// LogTime is converted to UTC.
        /// </summary>
        private static IDetectorObservation TranslateSQLDetectorLogIntoDetectorObservation(DetectorLog dl, AllKnownDetectors.DetectorMetadata meta)
        {
            var ip = IPInterning.TryParse(dl.FromIPAddress);
            if (ip == null)
            {
                return null;
            }

            var o = new SQLLogonDetectorObservation
            {
                IPAddress = ip,
                UTCTimestamp = dl.LogTime.ToUniversalTime(),
                Success = dl.Success,
                User = dl.Account
            };

            return TranslateBaseObserverToDetectorObservation(o, meta);
        }


        /// <summary>
        /// Same mapping as the SQL translator, and it also copies the SMTP connector name.
        /// </summary>
        private static IDetectorObservation TranslateSMTPDetectorLogIntoDetectorObservation(DetectorLog dl, AllKnownDetectors.DetectorMetadata meta)
        {
            var ip = IPInterning.TryParse(dl.FromIPAddress);
            if (ip == null)
            {
                return null;
            }

            var o = new SMTPExchangeDetectorObservation
                        {
                            IPAddress = ip,
                            UTCTimestamp = dl.LogTime.ToUniversalTime(),
                            Success = dl.Success,
                            User = dl.Account,
                            SMTPConnector = dl.SMTPConnector
                        };

            return TranslateBaseObserverToDetectorObservation(o, meta);
        }

        private static IDetectorObservation TranslateWinlogonDetectorLogIntoDetectorObservation(DetectorLog dl, AllKnownDetectors.DetectorMetadata meta)
        {
            var ip = IPInterning.TryParse(dl.FromIPAddress);
            if (ip == null)
            {
                return null;
            }

            // A logon type of 0 is stored as null rather than as the value 0.
            var o = new WinlogonDetectorObservation
                        {
                            IPAddress = ip,
                            UTCTimestamp = dl.LogTime.ToUniversalTime(),
                            Success = dl.Success,
                            User = dl.Account,
                            DomainName = dl.Domain,
                            LogonType = dl.WinlogonLogonType == 0 ? (long?) null : dl.WinlogonLogonType
                        };

            return TranslateBaseObserverToDetectorObservation(o, meta);
        }

        /// <summary>
        /// Adds default rules only when this detector type has no rules at all, so running it again
        /// never adds duplicates. Durations are truncated to whole minutes by the int cast, and the
        /// criteria are stored as an XML string.
        /// </summary>
        private static void DoInstallDefaultRulesForDetector(ObvilinLocalDBContext localizeddb, IDetectorRule[] rules, AllKnownDetectors.DetectorMetadata meta)
        {
            if (localizeddb.DetectorRules.Any(dr => dr.DetectorType == meta.DetectorName)) return;

            foreach (var rule in rules)
            {
                localizeddb.DetectorRules.Add(new DetectorRule
                {
                    DetectorRuleID = Guid.NewGuid(),
                    DetectorType = meta.DetectorName,
                    Enabled = rule.IsEnabled,
                    LockoutDurationMinutes = (int)rule.LockoutDuration.TotalMinutes,
                    Priority = rule.Priority,
                    RuleName = rule.Name,
                    TriggerDurationMinutes = (int)rule.TriggerWindow.TotalMinutes,
                    TriggerOccurrences = rule.OccurrencesCount,
                    ScopeInfo = rule.Criteria.ToXElement(meta.DetectorName).ToString()
                });
            }
            localizeddb.SaveChanges();
        }

        /// <summary>
        /// Converts every row of the three legacy rule tables into a DetectorRule. Each keeps its
        /// original ID and builds its scope XML through the matching detector's adapter. All rows
        /// are saved with one SaveChanges at the end, and the legacy rows themselves are left in
        /// place.
        /// </summary>
        private static void DoMigrateToDetectorRule(ObvilinLocalDBContext localizeddb, Action<string> statusReporter)
        {
            statusReporter(StringResolver.GetString(2036228355));

            var allWinlogonRules = localizeddb.WinlogonRules.ToArray();
            var winlgnDet = AllKnownDetectors.GetDetectorByName(StringResolver.GetString(2036259358));
            foreach (var rule in allWinlogonRules)
            {
                var o = new WinlogonDetectorBundle.WinlogonDetectorRule
                            {
                                Name = rule.RuleName,
                                Priority = rule.Priority,
                                IsEnabled = rule.Enabled,
                                TriggerWindow = TimeSpan.FromMinutes(rule.TriggerDurationMinutes),
                                OccurrencesCount = rule.TriggerOccurances,
                                LockoutDuration = TimeSpan.FromMinutes(rule.LockoutDurationMinutes)
                            };

                // Whitespace-only text gives null. The split keeps entries untrimmed, so "a, b"
                // becomes "a" and " b".
                var oneAccounts = o.Accounts = string.IsNullOrWhiteSpace(rule.Accounts) ? null : rule.Accounts.Split(',').ToArray();
                var oneDomains = o.Domains = string.IsNullOrWhiteSpace(rule.Domains) ? null : rule.Domains.Split(',').ToArray();
                var logontypesCsv = string.IsNullOrWhiteSpace(rule.LogonTypes) ? null : rule.LogonTypes;
                if (logontypesCsv != null)
                {
                    var createChallengeList = new List<long>();
                    // Entries that do not parse as numbers are dropped; for example "2,x,10" gives
                    // [2, 10]. If every entry is invalid, the result is an empty array rather than
                    // null.
                    var logontypes = logontypesCsv.Split(',');
                    foreach (var logonType in logontypes)
                    {
                        long testuser;
                        if (long.TryParse(logonType, out testuser))
                        {
                            createChallengeList.Add(testuser);
                        }
                    }

                    o.LogonTypes = createChallengeList.ToArray();
                }

                // nullable int -> nullable long
                o.Status = rule.Status2008.HasValue ? (long?)rule.Status2008.GetValueOrDefault() : null;
                // The nullable int values are widened to nullable long, and null stays null.
                o.SubStatus = rule.SubStatus2008.HasValue ? (long?)rule.SubStatus2008.GetValueOrDefault() : null;

                // Convert to generic rule
                var genericRule = winlgnDet.Adapter.ToIDetectorRule(o);
                localizeddb.DetectorRules.Add(new DetectorRule
                {
                    DetectorRuleID = rule.WinlogonRuleID,
                    DetectorType = winlgnDet.DetectorName,
                    Enabled = rule.Enabled,
                    LockoutDurationMinutes = rule.LockoutDurationMinutes,
                    Priority = rule.Priority,
                    RuleName = rule.RuleName,
                    TriggerDurationMinutes = rule.TriggerDurationMinutes,
                    TriggerOccurrences = rule.TriggerOccurances,
                    ScopeInfo = genericRule.Criteria.ToXElement(winlgnDet.DetectorName).ToString()
                });
            }

            var allSQLRules = localizeddb.SQLLogonRules.ToArray();
            var sqlDet = AllKnownDetectors.GetDetectorByName(StringResolver.GetString(2036229889));
            foreach (var rule in allSQLRules)
            {
                // Here only null is checked, not whitespace. Accounts are lowercased, so
                // "Sa,Admin" becomes ["sa","admin"].
                var o = new SQLLogonDetectorBundle.SQLLogonDetectorRule
                            {
                                Name = rule.RuleName,
                                Priority = rule.Priority,
                                IsEnabled = rule.Enabled,
                                TriggerWindow = TimeSpan.FromMinutes(rule.TriggerDurationMinutes),
                                OccurrencesCount = rule.TriggerOccurances,
                                LockoutDuration = TimeSpan.FromMinutes(rule.LockoutDurationMinutes),
                                Accounts = rule.Accounts == null ? null : rule.Accounts.Split(',').Select(s => s.ToLowerInvariant()).ToArray()
                            };

                // Convert to generic rule
                var genericRule = sqlDet.Adapter.ToIDetectorRule(o);
                localizeddb.DetectorRules.Add(new DetectorRule
                {
                    DetectorRuleID = rule.SQLLogonRuleID,
                    DetectorType = sqlDet.DetectorName,
                    Enabled = rule.Enabled,
                    LockoutDurationMinutes = rule.LockoutDurationMinutes,
                    Priority = rule.Priority,
                    RuleName = rule.RuleName,
                    TriggerDurationMinutes = rule.TriggerDurationMinutes,
                    TriggerOccurrences = rule.TriggerOccurances,
                    ScopeInfo = genericRule.Criteria.ToXElement(sqlDet.DetectorName).ToString()
                });
            }

            var allSMTPRules = localizeddb.SMTPExchangeRules.ToArray();
            var smtpDet = AllKnownDetectors.GetDetectorByName(StringResolver.GetString(2036229910));
            foreach (var rule in allSMTPRules)
            {
                var o = new SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule
                            {
                                Name = rule.RuleName,
                                Priority = rule.Priority,
                                IsEnabled = rule.Enabled,
                                TriggerWindow = TimeSpan.FromMinutes(rule.TriggerDurationMinutes),
                                OccurrencesCount = rule.TriggerOccurances,
                                LockoutDuration = TimeSpan.FromMinutes(rule.LockoutDurationMinutes)
                            };

                // Connector names come from the rule's related connector rows. An empty set is
                // stored as null.
                var connectors = rule.SMTPExchangeConnectors.Select(c => c.ConnectorName).ToArray();
                o.Connectors = connectors.Any() ? connectors : null;

                // Convert to generic rule
                var genericRule = smtpDet.Adapter.ToIDetectorRule(o);
                localizeddb.DetectorRules.Add(new DetectorRule
                {
                    DetectorRuleID = rule.SMTPExchangeRuleID,
                    DetectorType = smtpDet.DetectorName,
                    Enabled = rule.Enabled,
                    LockoutDurationMinutes = rule.LockoutDurationMinutes,
                    Priority = rule.Priority,
                    RuleName = rule.RuleName,
                    TriggerDurationMinutes = rule.TriggerDurationMinutes,
                    TriggerOccurrences = rule.TriggerOccurances,
                    ScopeInfo = genericRule.Criteria.ToXElement(smtpDet.DetectorName).ToString()
                });
            }

            // One save commits the rules converted from all three legacy tables.
            localizeddb.SaveChanges();
        }
    }
}
