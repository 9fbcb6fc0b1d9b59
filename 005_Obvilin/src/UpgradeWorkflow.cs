using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.UpdateCommon;

internal sealed partial class UpgradeWorkflow
{
    private static PendingUpgrade? pendingUpgrade;

    internal static Version? ParseVersion(string text)
    {
        if (Version.TryParse(text, out var parsed))
        {
            int major = parsed.Major;
            int minor = parsed.Minor;
            int revision = parsed.Revision;
            int build = parsed.Build;
            if (minor == -1)
            {
                minor = 0;
            }

            if (revision == -1)
            {
                revision = 0;
            }

            if (build == -1)
            {
                build = 0;
            }

            // The constructor takes build before revision, so the swapped reads above still land
            // in the right places.
            return new Version(major, minor, build, revision);
        }

        return null;
    }

    internal static Version ParseVersionOrZero(string text)
    {
        var parsed = ParseVersion(text);
        if (parsed is not null)
        {
            return parsed;
        }

        return new Version(0, 0, 0, 0);
    }

    /// <summary>
    /// Registers with the installer, reports the new upgrade id, then records the pending upgrade
    /// in settings and operations state before queueing the version and signalling completion with
    /// that id.
    /// </summary>
    public static async Task ApplyUpgradeAsync(
       AccountEntry account,
       Guid claimId,
       SettingsStore store,
       AppContext context,
       UptimeService service,
       OperationsBasicRoot operations,
       ILoggerFactory loggerFactory,
       IHttpClientFactory httpClientFactory,
       Action<Guid> onCompleted)
    {
        var installer = new StatusUpdater(httpClientFactory);
        installer.SetParameters(new StatusUpdaterParameters(StringTable.GetPropertyName(-1584540331)));

        var registration = await installer.ClaimBucket(false);
        var version = registration.ID;
        var token = registration.WriteKey;
        var upgradeId = Guid.NewGuid();

        // The two-byte prefix tags the payload kind; the rollback report uses a different second
        // byte.
        var payload = ByteArrayExtensions.Concat(new byte[] { 192, 192 }, TextEncodings.Utf8().GetBytes(upgradeId.ToString()));
        await installer.Report(version, token, payload);

        // Settings are written only after the report succeeds, so a failed registration or report
        // leaves no recorded pending upgrade.
        store.SetTextSetting40(account.TargetVersion);
        store.SetTextSetting41(claimId.ToString());
        store.SetTextSetting42(version);
        store.SetTextSetting43(token);
        store.SetTextSetting44(upgradeId.ToString());
        operations.StartedUpgradeOption.Update(new StartedUpgradeOption(account.TargetVersion, claimId, version));
        store.SetTextSetting45(StringTable.GetPropertyName(-1584451408));
        store.SetDateSetting46(DateTime.UtcNow);

        // Replaces any earlier pending upgrade; the process watcher compares against this single
        // static slot.
        pendingUpgrade = new PendingUpgrade(version, installer);
        operations.PreviousUpgradeResult.Update(PreviousUpgradeResult.CreateBlankSlate());
        service.GetWriteQueue().Enqueue(version);
        // Called last, after all state is recorded and the version is queued.
        onCompleted(upgradeId);
    }

    internal sealed record UpgradeFailure(UpgradeFailedReason Reason, string? Message, Guid? TargetId);

    private sealed class InstallerProcessWatcher
    {
        public Process Process = null!;
        public string ExpectedVersion = null!;
        public Action OnSuccess = null!;
        public string TargetVersion = null!;

        /// <summary>
        /// Acts only on a non-zero exit whose expected version still matches the pending upgrade; a
        /// zero exit, or a newer upgrade that has replaced the pending one, is ignored.
        /// </summary>
        internal void OnProcessExited(object sender, EventArgs e)
        {
            if (Process.ExitCode != 0)
            {
                var current = pendingUpgrade;
                if (current.HasValue)
                {
                    var pending = current.GetValueOrDefault();
                    if (pending.Version == ExpectedVersion)
                    {
                        OnSuccess();
                        // Fire-and-forget, so the exit handler does not block; a failed report is
                        // not observed here.
                        _ = Task.Run(async () =>
                        {
                            var phase = UpdatePhase.BailedUnableToUninstallCurrentVersion.ToString();
                            var payload = ByteArrayExtensions.Concat(new byte[] { 192, 193 }, TextEncodings.Utf8().GetBytes(phase));
                            await pending.Installer.Report(ExpectedVersion, TargetVersion, payload);
                        });
                    }
                }
            }
        }
    }

    private record struct PendingUpgrade(string Version, StatusUpdater Installer);

    /// <summary>
    /// The numeric values are set explicitly, so reordering members does not change what gets
    /// stored or sent.
    /// </summary>
    internal enum UpgradeFailedReason
    {
        TargetVersionInvalid = 0,
        TargetVersionIsNotDownloaded = 1,
        TargetVersionDownloadIsNotValid = 2,
        TargetVersionDownloadIsNotGreater = 3,
        StatusBucketCouldNotBeClaimed = 4,
        UpdateTrampolineMissing = 5,
        CurrentInstallerMissing = 6,
        TargetInstallerInvalid = 7,
        UpdateTrampolineProgramMissing = 8,
        UpdateNotPreflighted = 9,
    }
}
