using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

internal sealed partial class UpgradeWorkflow
{
    /// <summary>
    /// Runs the upgrade that was prepared: the target version recorded in the settings must be a
    /// newer version whose release was downloaded into the configuration folder; its installer is
    /// then started. Null when it started; onFailed runs if the installer gives up.
    /// </summary>
    public static Task<UpgradeFailure?> CheckForUpgradeAsync(SettingsStore store, AppContext context, ILoggerFactory loggerFactory, Action onFailed)
    {
        var logger = loggerFactory.CreateLogger<UpgradeWorkflow>();
        var pending = pendingUpgrade;
        string? target = store.GetTextSetting40();
        Guid? targetId = Guid.TryParse(store.GetTextSetting44(), out var parsedId) ? parsedId : null;
        if (!pending.HasValue)
        {
            return Task.FromResult<UpgradeFailure?>(new UpgradeFailure(UpgradeFailedReason.UpdateNotPreflighted, target, targetId));
        }
        Version? targetVersion = target == null ? null : ParseVersion(target);
        if (targetVersion == null)
        {
            return Task.FromResult<UpgradeFailure?>(new UpgradeFailure(UpgradeFailedReason.TargetVersionInvalid, target, targetId));
        }
        if (targetVersion <= ParseVersionOrZero(GitContext.GetVersion()))
        {
            return Task.FromResult<UpgradeFailure?>(new UpgradeFailure(UpgradeFailedReason.TargetVersionDownloadIsNotGreater, target, targetId));
        }
        AppConfig installer = context.GetConfigDirectory().GetFile(target!);
        if (!installer.Exists())
        {
            return Task.FromResult<UpgradeFailure?>(new UpgradeFailure(UpgradeFailedReason.TargetVersionIsNotDownloaded, target, targetId));
        }
        try
        {
            var process = new Process { StartInfo = new ProcessStartInfo(installer.GetFullPath()) { UseShellExecute = false }, EnableRaisingEvents = true };
            var watcher = new InstallerProcessWatcher { Process = process, ExpectedVersion = pending.Value.Version, OnSuccess = onFailed, TargetVersion = target! };
            process.Exited += watcher.OnProcessExited;
            process.Start();
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, nameof(UpgradeFailedReason.TargetInstallerInvalid));
            return Task.FromResult<UpgradeFailure?>(new UpgradeFailure(UpgradeFailedReason.TargetInstallerInvalid, exception.Message, targetId));
        }
        return Task.FromResult<UpgradeFailure?>(null);
    }
}
