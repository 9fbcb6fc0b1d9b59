/*
 * Phases of an update run, ordered from launch through health measurement, backup, stop,
 * uninstall, install, restart and a second health measurement, followed by recovery phases and
 * bail-out states.
 */
using System.ServiceProcess;

namespace Obvilin.UpdateCommon
{
  internal enum UpdatePhase
  {
    JustLaunched,
    Preparation,
    MeasureHealthBefore,
    BackupConfig,
    BailedNotHealthyBefore,
    StoppingBeforeUpgrade,
    PrepareUninstallation,
    UninstallCurrentVersion,
    BailedUnableToUninstallCurrentVersion,
    InstallNewVersion,
    StartingAfterUpgrade,
    MeasureHealthAfter,
    Finished,
    //Recovery
    RecoveryStopAfterFailedUpgrade,
    RecoveryUninstallNewVersion,
    RecoveryReinstallOldVersion,
    RecoveryStartOldVersionAfterRestore,
    RecoveryMeasureHealth,
    EverythingIsOnFireOldVersionNoLongerWorks,
  }
}
