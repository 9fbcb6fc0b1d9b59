/*
 * Phases of an upgrade run, numbered from launch through health checks, config backup, uninstall,
 * install and restart to Finished. Bailed phases mark early stops, and Recovery phases 13 to 17
 * cover stopping, removing the new version and restoring the old one.
 */
namespace Obvilin.UpdateCommon;

internal enum UpdatePhase
{
    JustLaunched = 0,
    Preparation = 1,
    MeasureHealthBefore = 2,
    BackupConfig = 3,
    BailedNotHealthyBefore = 4,
    StoppingBeforeUpgrade = 5,
    PrepareUninstallation = 6,
    UninstallCurrentVersion = 7,
    BailedUnableToUninstallCurrentVersion = 8,
    InstallNewVersion = 9,
    StartingAfterUpgrade = 10,
    MeasureHealthAfter = 11,
    Finished = 12,
    RecoveryStopAfterFailedUpgrade = 13,
    RecoveryUninstallNewVersion = 14,
    RecoveryReinstallOldVersion = 15,
    RecoveryStartOldVersionAfterRestore = 16,
    RecoveryMeasureHealth = 17,
    EverythingIsOnFireOldVersionNoLongerWorks = 18,
}
