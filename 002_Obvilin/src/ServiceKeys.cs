/*
 * Runs named database migration jobs and records which ones have completed. TryRun looks up a
 * settings key made from the migration id, runs the action against a new database context if the
 * key is absent, and records the key only when the action returns without throwing. A failure is
 * logged and left unrecorded, so a later call runs the job again. The database and cache prefix
 * helpers build keys from resolved prefixes in the same way.
 */
using System;

using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;

internal static partial class ServiceKeys
{
  internal static string WithDatabasePrefix(string migrationId)
  {
    return StringResolver.GetString(2036253693) + migrationId;
  }

  internal static string WithCachePrefix(string migrationId)
  {
    return StringResolver.GetString(2036255771) + migrationId;
  }

  internal static string WithSettingPrefix(string migrationID)
  {
    // For id "X" the key is "LocalDatabaseMigrationVersioning.X".
    return "LocalDatabaseMigrationVersioning." + migrationID;
  }

  #region internal static ExecutionResult TryRun(string, ExecutionMode, bool, RepositoryFactory, Action<ObvilinLocalDBContext>)
  internal static ExecutionResult TryRun(
    string migrationId,
    ExecutionMode migrationType,
    bool allowSelfSkip,
    RepositoryFactory db,
    Action<ObvilinLocalDBContext> a)
  {
    if (migrationId == null)
    {
      throw new ArgumentNullException("migrationId");
    }

    // With allowSelfSkip set and the skip-on-new-installation mode, the job is recorded as done
    // without being checked or run, and is reported as already done.
    if (allowSelfSkip && migrationType == ExecutionMode.AutomaticallySkippedOnNewInstallation)
    {
      MarkMigrationApplied(migrationId, db);
      return ExecutionResult.MigrationJobAlreadyDone;
    }
    else
    {
      if (IsMigrationApplied(migrationId, db))
      {
        return ExecutionResult.MigrationJobAlreadyDone;
      }

      // The result starts as failed, so an exception in the action leaves it failed.
      var result = ExecutionResult.MigrationFailed;

      try
      {
        using (var ctx = db.Invoke())
        {
          // The context is disposed before the job is recorded, and recording uses its own
          // Settings access.
          a(ctx);
        }

        result = ExecutionResult.MigrationSuccessful;
      }
      catch (Exception ex)
      {
        wLog2.Log(string.Format("Applying migration {0} failed: {1}", migrationId, ex), LogLevel.ERROR);
      }

      // The job is recorded only after success, which keeps a failed job eligible to run again.
      if (result == ExecutionResult.MigrationSuccessful)
      {
        MarkMigrationApplied(migrationId, db);
      }

      return result;
    }
  }
  #endregion

  #region private static bool IsMigrationApplied(string, RepositoryFactory)
  private static bool IsMigrationApplied(string migrationId, RepositoryFactory db)
  {
    var s = new Settings(db);
    return s.HasDBService(ServiceKeys.WithSettingPrefix(migrationId));
  }
  #endregion

  #region private static void MarkMigrationApplied(string, RepositoryFactory)
  private static void MarkMigrationApplied(string migrationId, RepositoryFactory db)
  {
    var s = new Settings(db);
    s.SetDBServiceDone(ServiceKeys.WithSettingPrefix(migrationId));
  }
  #endregion
}
