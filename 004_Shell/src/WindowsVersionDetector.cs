/*
 * Maps a Windows version to a release name and enum value by walking ascending threshold tables,
 * one for client editions and one for server editions. The table is chosen by a server check that
 * calls GetVersionEx through P/Invoke inside a Lazy. The Vista-family and Windows 8 flags are
 * fixed once at type initialisation. ResolveRelease is public and takes a version string and a
 * server flag, so the walk can run on any input.
 */
using System;
using System.Runtime.InteropServices;

public sealed class WindowsVersionDetector
{
    private static readonly bool isVistaFamily = DetectVistaFamily();
    private static readonly bool isWin8OrLater = DetectWin8OrLater();

    /// <summary>
    /// Thresholds must stay in ascending order, because ResolveRelease stops at the first entry
    /// above the version and keeps the last entry it passed.
    /// </summary>
    private static readonly WindowsReleaseEntry[] ClientReleases = new WindowsReleaseEntry[]
    {
        new WindowsReleaseEntry(new Version(5, 0), StringTable.Lookup(-274457016), WindowsRelease.Win2000),
        new WindowsReleaseEntry(new Version(5, 1), StringTable.Lookup(-274456984), WindowsRelease.WinXP),
        new WindowsReleaseEntry(new Version(6, 0), StringTable.Lookup(-274456929), WindowsRelease.WinVista),
        new WindowsReleaseEntry(new Version(6, 1), StringTable.Lookup(-274456909), WindowsRelease.Win7),
        new WindowsReleaseEntry(new Version(6, 2), StringTable.Lookup(-274456925), WindowsRelease.Win8),
        new WindowsReleaseEntry(new Version(6, 3), StringTable.Lookup(-274456877), WindowsRelease.Win81),
        new WindowsReleaseEntry(new Version(10, 0), StringTable.Lookup(-274456895), WindowsRelease.Win10),
    };

    /// <summary>
    /// Adds build-level thresholds: 6.2.9200 shares its name lookup with the 6.3 entry, while the
    /// three 10.0 entries give different names but all map to Win10.
    /// </summary>
    private static readonly WindowsReleaseEntry[] ServerReleases = new WindowsReleaseEntry[]
    {
        new WindowsReleaseEntry(new Version(5, 0), StringTable.Lookup(-274456848), WindowsRelease.Win2000),
        new WindowsReleaseEntry(new Version(5, 2), StringTable.Lookup(-274456850), WindowsRelease.WinXP),
        new WindowsReleaseEntry(new Version(6, 0), StringTable.Lookup(-274458364), WindowsRelease.WinVista),
        new WindowsReleaseEntry(new Version(6, 1), StringTable.Lookup(-274458334), WindowsRelease.Win7),
        new WindowsReleaseEntry(new Version(6, 2), StringTable.Lookup(-274458275), WindowsRelease.Win8),
        new WindowsReleaseEntry(new Version(6, 2, 9200), StringTable.Lookup(-274458245), WindowsRelease.Win81),
        new WindowsReleaseEntry(new Version(6, 3), StringTable.Lookup(-274458245), WindowsRelease.Win81),
        new WindowsReleaseEntry(new Version(10, 0), StringTable.Lookup(-274458218), WindowsRelease.Win10),
        new WindowsReleaseEntry(new Version(10, 0, 17760), StringTable.Lookup(-274458228), WindowsRelease.Win10),
        new WindowsReleaseEntry(new Version(10, 0, 20348), StringTable.Lookup(-274458198), WindowsRelease.Win10),
    };

    /// <summary>
    /// Runs on the first IsServerSku call and is then cached; the default Lazy mode runs the
    /// factory at most once across threads.
    /// </summary>
    private static Lazy<bool> isServerSku = new Lazy<bool>(() =>
    {
        NativeVersionMethods.OsVersionInfoEx info = default(NativeVersionMethods.OsVersionInfoEx);
        // The size field must be set before the call so the API knows which structure it is
        // filling; Marshal.SizeOf gives the unmanaged size, including the 128-character inline
        // string.
        info.OsVersionInfoSize = Marshal.SizeOf(typeof(NativeVersionMethods.OsVersionInfoEx));
        NativeVersionMethods.GetVersionEx(ref info);
        // Any ProductType other than 1 yields true, including the 0 left in the default struct if
        // the call fills nothing.
        return info.ProductType != 1;
    });

    private static bool DetectVistaFamily()
    {
        // Every 6.x counts: 6.0, 6.1, 6.2 and 6.3 give true, while 5.x and 10.x give false.
        return Environment.OSVersion.Version.Major == 6;
    }

    public static bool IsVistaFamily()
    {
        return isVistaFamily;
    }

    public static bool IsWin8OrLater()
    {
        return isWin8OrLater;
    }

    private static bool DetectWin8OrLater()
    {
        Version version = Environment.OSVersion.Version;
        // Example: 6.1 gives false, 6.2 and 6.3 give true, and 10.0 gives true whatever its minor
        // part.
        return version.Major > 6 || (version.Major == 6 && version.Minor >= 2);
    }

    public static bool IsServerSku()
    {
        return isServerSku.Value;
    }

    public static string? GetWindowsReleaseName()
    {
        // Checked before IsServerSku so the kernel32 call is never attempted off Windows.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return ResolveReleaseName(Environment.OSVersion.Version.ToString(), IsServerSku());
        }
        return null;
    }

    public static (string, WindowsRelease)? GetWindowsReleaseInfo()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return ResolveRelease(Environment.OSVersion.Version.ToString(), IsServerSku());
        }
        return null;
    }

    public static (string, WindowsRelease)? ResolveRelease(string versionText, bool isServer)
    {
        // Version.TryParse needs two to four dot-separated numbers, so text such as "10" or "abc"
        // fails here and reports Unknown.
        if (!Version.TryParse(versionText, out Version? version))
        {
            return (StringTable.Lookup(-274458176), WindowsRelease.Unknown);
        }

        WindowsReleaseEntry[] releases = isServer ? ServerReleases : ClientReleases;
        (string, WindowsRelease)? result = (StringTable.Lookup(-274358661), WindowsRelease.Unknown);
        foreach (WindowsReleaseEntry entry in releases)
        {
            // Missing version parts compare lower, so 6.2 is below the 6.2.9200 threshold while
            // 6.2.9200 itself reaches it. Trace for client "6.1.7601": 5.0, 5.1, 6.0 and 6.1 pass,
            // 6.2 breaks, and the result is Win7.
            if (version < entry.VersionThreshold)
            {
                break;
            }
            result = (entry.ReleaseName, entry.Release);
        }
        return result;
    }

    public static string? ResolveReleaseName(string versionText, bool isServer)
    {
        (string, WindowsRelease)? release = ResolveRelease(versionText, isServer);
        if (release.HasValue)
        {
            return release.GetValueOrDefault().Item1;
        }
        return null;
    }

    private sealed record WindowsReleaseEntry(Version VersionThreshold, string ReleaseName, WindowsRelease Release);

    public enum WindowsRelease
    {
        /// <summary>
        /// Unknown is 0, so a default WindowsRelease value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Win2000 = 1,
        WinXP = 2,
        WinVista = 3,
        Win7 = 4,
        Win8 = 5,
        Win81 = 6,
        Win10 = 7,
    }

    private static class NativeVersionMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        internal static extern bool GetVersionEx(ref OsVersionInfoEx versionInfo);

        /// <summary>
        /// Field order and sizes must match the native layout, because the struct is passed by
        /// reference and filled in place.
        /// </summary>
        internal struct OsVersionInfoEx
        {
            public int OsVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ServicePackName;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }
    }
}
