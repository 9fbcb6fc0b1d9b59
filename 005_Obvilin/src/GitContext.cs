using System;
using System.Runtime.InteropServices;

/// <summary>
/// What the running process knows about itself: its version, the platform, and the options it was
/// started with (listen port, special blocking mode). The start sets the options once.
/// </summary>
internal sealed class GitContext
{
    private static GitContext current = new GitContext(null, BlockingSpecialMode.NoSpecialMode);

    private readonly int? listenPort;
    private readonly BlockingSpecialMode blockingMode;

    public GitContext(int? listenPort, BlockingSpecialMode blockingMode)
    {
        this.listenPort = listenPort;
        this.blockingMode = blockingMode;
    }

    public static void SetCurrent(GitContext context) => current = context;

    public static GitContext Current() => current;

    /// <summary>
    /// The port to listen on, or null for the default.
    /// </summary>
    public int? GetListenPort() => listenPort;

    public BlockingSpecialMode GetBlockingMode() => blockingMode;

    public static bool IsLinux() => OperatingSystem.IsLinux();

    /// <summary>
    /// Whether the native Windows peer engine can run here.
    /// </summary>
    public static bool IsEnabled() => OperatingSystem.IsWindows();

    public static string GetVersion() => typeof(GitContext).Assembly.GetName().Version.ToString();

    public static string Describe() => GetVersion() + " " + RuntimeInformation.OSDescription;
}
