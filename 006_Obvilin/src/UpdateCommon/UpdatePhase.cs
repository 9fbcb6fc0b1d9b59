/*
 * Lists the phases of an upgrade run: the forward sequence from launch to Finished, then the
 * recovery steps, then a terminal state. Implicit values follow declaration order, so inserting a
 * member renumbers every member after it.
 */
using System.Reflection;

namespace Obvilin.UpdateCommon
{
    [Obfuscation(Feature = "all", ApplyToMembers = true, Exclude = true)]
    internal enum UpdatePhase
    {
        // Work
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

        /// <summary>
        /// Recovery steps that undo a failed upgrade and bring the previous version back.
        /// </summary>
        RecoveryStopAfterFailedUpgrade,
        RecoveryUninstallNewVersion,
        RecoveryReinstallOldVersion,
        RecoveryStartOldVersionAfterRestore,
        RecoveryMeasureHealth,

        /// <summary>
        /// Terminal state reached when the old version cannot be restored either.
        /// </summary>
        EverythingIsOnFireOldVersionNoLongerWorks,
    }
}
