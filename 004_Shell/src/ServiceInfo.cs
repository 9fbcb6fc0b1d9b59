using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Obvilin.Backend.Client;

/// <summary>
/// One release the directory offers the console: the channel it came on and the package.
/// </summary>
public sealed class ReleaseInfo
{
    private readonly string channel;
    private readonly ReleaseInfoModel release;

    public ReleaseInfo(string channel, ReleaseInfoModel release)
    {
        this.channel = channel;
        this.release = release;
    }

    public string GetChannel() => channel;

    public string GetVersion() => release.Version;

    public string GetDisplayName() => release.Product + " " + release.Version;

    public ReleaseInfoModel GetRelease() => release;
}

/// <summary>
/// The console's own release and updates: the directory's releases for this console's version,
/// newest first, and the download of one of them into the console's folder.
/// </summary>
public sealed class ServiceInfo
{
    private readonly RemoteApiClient directory;
    private readonly Func<NodeIdentity?> identity;
    private readonly FolderPath downloadFolder;
    private readonly BehaviorSubject<IReadOnlyList<ReleaseInfo>> releases = new(Array.Empty<ReleaseInfo>());

    internal ServiceInfo(RemoteApiClient directory, Func<NodeIdentity?> identity, FolderPath downloadFolder)
    {
        this.directory = directory;
        this.identity = identity;
        this.downloadFolder = downloadFolder;
    }

    public IObservable<IReadOnlyList<ReleaseInfo>> GetReleases() => releases;

    /// <summary>
    /// Asks the directory, signed by the console's node, which releases are newer than this one.
    /// Without a node identity there is nothing to sign with and the list stays as it is.
    /// </summary>
    public async Task CheckForUpdatesAsync()
    {
        var node = identity();
        if (node is null)
        {
            return;
        }

        var reply = await directory.GetReleasesAsync(node, CurrentVersionReport());
        if (reply?.Releases is null)
        {
            return;
        }

        var current = CurrentVersion();
        releases.OnNext(reply.Releases
            .Where(r => Version.TryParse(r.Version, out var v) && v > current)
            .OrderByDescending(r => Version.Parse(r.Version))
            .Select(r => new ReleaseInfo(reply.Channel, r))
            .ToList());
    }

    /// <summary>
    /// Downloads the release's package into the console's folder; null when it could not be had.
    /// </summary>
    internal async Task<AppConfig?> CheckForUpdateAsync(ReleaseInfo release)
    {
        var model = release.GetRelease();
        var bytes = await directory.DownloadReleaseIDAsync(model.ReleaseID);
        if (bytes is null)
        {
            return null;
        }

        var file = new AppConfig(downloadFolder, Path.GetFileName(model.ReleaseID + "." + model.PackageType));
        await File.WriteAllBytesAsync(file.GetFullPath(), bytes);
        return file;
    }

    private static Version CurrentVersion() => typeof(ServiceInfo).Assembly.GetName().Version ?? new Version(0, 0);

    private static DirectoryNodeVersionReportInfo CurrentVersionReport()
    {
        var name = typeof(ServiceInfo).Assembly.GetName();
        return new DirectoryNodeVersionReportInfo(
            name.Name!,
            CurrentVersion().ToString(),
            RuntimeInformation.ProcessArchitecture.ToString(),
            string.Empty,
            RuntimeInformation.OSArchitecture.ToString(),
            OSPlatform.Windows.ToString(),
            Environment.OSVersion.Version.ToString(),
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty);
    }
}
