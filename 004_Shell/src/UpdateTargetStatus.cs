/// <summary>
/// Ten update-target conditions covering the target version, its download, the status bucket, the
/// trampoline, the installers and the preflight.
/// </summary>
public enum UpdateTargetStatus
{
    TargetVersionInvalid,
    TargetVersionIsNotDownloaded,
    TargetVersionDownloadIsNotValid,
    TargetVersionDownloadIsNotGreater,
    StatusBucketCouldNotBeClaimed,
    UpdateTrampolineMissing,
    CurrentInstallerMissing,
    TargetInstallerInvalid,
    UpdateTrampolineProgramMissing,
    UpdateNotPreflighted,
}
