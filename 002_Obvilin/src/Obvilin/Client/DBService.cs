/*
 * Runs named one-time database maintenance operations and records which ones completed in the
 * Settings table, under "DBServiceOperation_" plus the name. Service checks that record first,
 * runs the operation with a freshly created context, and records it only on success, so a failed
 * operation is retried on a later call. Prefixed names are combined with a detector type so each
 * detector gets its own record.
 */
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Obvilin.Client
{
    internal static class DBService
    {
        // Do not rename or delete items, since names are recorded in the
        // Settings table. Instead, add new names.
        internal const string ContinuousBlockBackfillOp = "ContinuousBlockBackfill";
        internal const string MigrateToDetectorRuleOp = "MigrateToDetectorRule";
        internal const string CompactBlockConditionsOp = "CompactBlockConditions";
        internal const string EncryptSMTPPasswordOp = "EncryptSMTPPassword";

        // Below names are prefixed, since there will be a certain set of names that need to be resolved dynamically.
        internal const string InstallDefaultRulesForDetectorPartialOp = "InstallDefaultRulesForDetector_";
        internal const string MigrateArchiveDataForDetectorPartialOp = "MigrateArchiveDataForDetector_";
        internal const string NarrowDurationInRulesOp = "NarrowDurationInRulesOp";
        internal const string MigrateToCompactContinuousBlocksOp = "MigrateToCompactContinuousBlocks";
        internal const string CleanUpOldBlockTablesOp = "CleanUpOldBlockTablesOp";

        /// <summary>
        /// For a detector type "Foo" this gives "InstallDefaultRulesForDetector_Foo", stored as
        /// "DBServiceOperation_InstallDefaultRulesForDetector_Foo".
        /// </summary>
        internal static string MakeInstallDefaultRulesForDetectorOpName(string detectorType)
        {
            return $"{InstallDefaultRulesForDetectorPartialOp}{detectorType}";
        }

        internal static string MakeMigrateArchiveDataForDetectorPartialOpName(string detectorType)
        {
            return $"{MigrateArchiveDataForDetectorPartialOp}{detectorType}";
        }

        internal static string SettingName(string op)
        {
            return $"DBServiceOperation_{op}";
        }



        /// <summary>
        /// AlreadyPerformed covers both an existing record and the skipped new-database case.
        /// </summary>
        public enum ServiceResult
        {
            AlreadyPerformed,
            TriedAndFailed,
            TriedAndSucceeded,
        }

        public enum ServiceConditional
        {
            Always,
            SkipIfNewDatabase
        }

        /// <summary>
        /// Exceptions from the operation or from creating the context are logged and reported as
        /// TriedAndFailed, never rethrown. Exceptions from the Settings check and marks are not
        /// caught here.
        /// </summary>
        internal static ServiceResult Service(string op, ServiceConditional conditional, bool isNewDatabase, RepositoryFactory repositoryFactory,
            Action<ObvilinLocalDBContext> serviceOperation)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));

            // On a new database, a SkipIfNewDatabase operation is recorded as done without
            // running, so it never runs later either.
            if (isNewDatabase && conditional == ServiceConditional.SkipIfNewDatabase)
            {
                MarkAsServicedFor(op, repositoryFactory);
                return ServiceResult.AlreadyPerformed;
            }

            if (HasServicedFor(op, repositoryFactory)) return ServiceResult.AlreadyPerformed;

            // Starts as failed so that any exception leaves this value in place.
            var ret = ServiceResult.TriedAndFailed;

            try
            {
                // The context is disposed before the success record is written, and the record
                // goes through a separate Settings instance.
                using (ObvilinLocalDBContext db = repositoryFactory())
                {
                    serviceOperation(db);
                }
                ret = ServiceResult.TriedAndSucceeded;
            }
            catch (Exception e)
            {
                wLog2.Log($"Error trying to service {op}: {e}", wLog2.LogLevel.ERROR);
            }

            if (ret == ServiceResult.TriedAndSucceeded)
            {
                MarkAsServicedFor(op, repositoryFactory);
            }

            return ret;
        }

        /// <summary>
        /// Each check and each mark builds its own Settings from the factory.
        /// </summary>
        private static bool HasServicedFor(string op, RepositoryFactory repositoryFactory)
        {
            Settings settings = new Settings(repositoryFactory);
            return settings.HasDBService(SettingName(op));
        }

        private static void MarkAsServicedFor(string op, RepositoryFactory repositoryFactory)
        {
            Settings settings = new Settings(repositoryFactory);
            settings.SetDBServiceDone(SettingName(op));
        }

    }

 }
