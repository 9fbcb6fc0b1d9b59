internal static partial class ServiceKeys
{
  /// <summary>
  /// How a migration ended. Bootstrap calls a successful run Executed, TryRun MigrationSuccessful:
  /// the same value.
  /// </summary>
  internal enum ExecutionResult
  {
    MigrationJobAlreadyDone,
    MigrationSuccessful,
    MigrationFailed,
    Executed = MigrationSuccessful,
  }

  /// <summary>
  /// Whether a migration runs on a database that was just created. Bootstrap calls the skipping
  /// mode SkipWhenNewDatabase, TryRun AutomaticallySkippedOnNewInstallation: the same value.
  /// </summary>
  internal enum ExecutionMode
  {
    Always,
    AutomaticallySkippedOnNewInstallation,
    SkipWhenNewDatabase = AutomaticallySkippedOnNewInstallation,
  }
}
