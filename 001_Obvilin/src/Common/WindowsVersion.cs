/*
 * Reports facts about the running Windows system: whether it is a server, read once through
 * GetVersionEx's product type; whether its version is 6.0 or 6.1; and a release name looked up
 * from a version string. GetWindowsVersion scans an ascending table, client or server as the flag
 * selects, and keeps the last entry that is not above the version.
 */
using System;

namespace Obvilin.Common
{
    public static class WindowsVersion
    {
        /// <summary>
        /// Computed on first access to IsServer and then cached. The product type reads as server
        /// on both server and domain-controller systems.
        /// </summary>
        private static readonly Lazy<bool> _isServer = new Lazy<bool>(() =>
        {
            // see https://www.ghacks.net/2015/04/17/how-to-detect-a-windows-device-using-c/

            var osVersionInfo = new Interop.OSVERSIONINFOEX();
            // The size field must be filled in before the call so that the API knows which
            // structure form it is given.
            osVersionInfo.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(
                typeof(Interop.OSVERSIONINFOEX));

            // The call's result is ignored. If the call fails, wProductType stays 0, which differs
            // from the workstation value, so IsServer reads true.
            Interop.GetVersionEx(ref osVersionInfo);

            return (osVersionInfo.wProductType != (byte)Interop.ProductType.VER_NT_WORKSTATION);            
        });

        public static bool IsServer => _isServer.Value;

        /// <summary>
        /// Checks only for major 6 with minor 0 or 1 and does not consult IsServer, so client
        /// releases with those numbers also give true.
        /// </summary>
        private static bool DetectIsWindowsServer2008Or2008R2()
        {
            var osVersion = Environment.OSVersion;
            var ver = osVersion.Version;
            return ((ver.Major == 6) && (ver.Minor == 0 || ver.Minor == 1));
        }

        /// <summary>
        /// Evaluated once, during type initialization.
        /// </summary>
        private static bool _isWindowsServer2008Or2008R2 = DetectIsWindowsServer2008Or2008R2();

        public static bool IsWindowsServer2008Or2008R2 => _isWindowsServer2008Or2008R2;

        /// <summary>
        /// Version.ToString gives all four parts, for example "10.0.19045.0", and IsServer picks
        /// the table.
        /// </summary>
        public static string GetCurrentWindowsVersion()
            => GetWindowsVersion(Environment.OSVersion.Version.ToString(), IsServer);

        // see http://msdn.microsoft.com/en-us/library/windows/desktop/ms724834(v=vs.85).aspx
        readonly static Tuple<Version, string>[] _clientVersions =
        {
            Tuple.Create(new Version(5, 0), "Windows 2000 Professional"), // NT_2000
            Tuple.Create(new Version(5, 1), "Windows XP"), // NT_XP
            Tuple.Create(new Version(6, 0), "Windows Vista"), // NT_VISTA
            Tuple.Create(new Version(6, 1), "Windows 7"), // NT_7
            Tuple.Create(new Version(6, 2), "Windows 8"), // NT_8
            Tuple.Create(new Version(6, 3), "Windows 8.1"), // NT_8_1
            Tuple.Create(new Version(10, 0), "Windows 10") // NT_10
        };

        readonly static Tuple<Version, string>[] _serverVersions =
        {
            Tuple.Create(new Version(5, 0), "Windows 2000 Server"), // NT_2000
            Tuple.Create(new Version(5, 2), "Windows Server 2003"),                        
            Tuple.Create(new Version(6, 0), "Windows Server 2008"),
            Tuple.Create(new Version(6, 1), "Windows Server 2008 R2"),
            Tuple.Create(new Version(6, 2), "Windows Server 2012"),
            Tuple.Create(new Version(6, 2,9200), "Windows Server 2012 R2"), // for this version on... Microsoft API reports only 6.2
            Tuple.Create(new Version(6, 3), "Windows Server 2012 R2"),
            Tuple.Create(new Version(10, 0), "Windows Server 2016"),
        };

        // 6.3 => Windows 8.1 or Server 2012 R2
        //    msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx

        // higher => Windows 10
        //    msdn.microsoft.com/en-us/library/windows/desktop/dn481241(v=vs.85).aspx
        public static string GetWindowsVersion(string versionNumber, bool isServer)
        {
            // see also docs.microsoft.com/en-us/windows/win32/sysinfo/operating-system-version

            Version winVer = null;
            // TryParse needs two to four numeric parts, so a bare "10" or an empty string is
            // reported as invalid.
            if (!Version.TryParse(versionNumber, out winVer))
            {
                return "Unknown version (invalid)";
            }

            var versions = isServer ? _serverVersions : _clientVersions;

            var foundName = "?";
            // The tables must stay in ascending order, since the loop stops at the first entry
            // above winVer. Trace on the server table: "6.2" reaches 6.2 but is below 6.2.9200,
            // giving Windows Server 2012. "6.2.9200.0" passes 6.2.9200, because an unset revision
            // compares lower than 0, then stops at 6.3, giving Windows Server 2012 R2.
            foreach (var item in versions)
            {
                if (winVer < item.Item1)
                {
                    break;
                }
                foundName = item.Item2;
            }

            // Versions below the first entry, such as "4.0", leave "?", and anything at or above
            // 10.0 gets the last name.
            return foundName;
        }

        static class Interop
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            internal static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

            internal enum ProductType : byte
            {
                VER_NT_WORKSTATION = 0x0000001,
                VER_NT_DOMAIN_CONTROLLER = 0x0000002,
                VER_NT_SERVER = 0x0000003
            }

            [Flags]
            internal enum SuiteMask : ushort
            {
                VER_SUITE_BACKOFFICE = 0x4,
                VER_SUITE_BLADE = 0x400,
                VER_SUITE_COMPUTE_SERVER = 0x4000,
                VER_SUITE_DATACENTER = 0x80,
                VER_SUITE_ENTERPRISE = 0x2,
                VER_SUITE_EMBEDDEDNT = 0x40,
                VER_SUITE_PERSONAL = 0x200,
                VER_SUITE_SINGLEUSERTS = 0x100,
                VER_SUITE_SMALLBUSINESS = 0x1,
                VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x20,
                VER_SUITE_STORAGE_SERVER = 0x2000,
                VER_SUITE_TERMINAL = 0x10,
                VER_SUITE_WH_SERVER = 0x8000
            }

            /// <summary>
            /// The fields follow the native structure's order and sizes, so they must not be
            /// reordered. szCSDVersion is marshaled as an inline buffer of 128 characters.
            /// </summary>
            internal struct OSVERSIONINFOEX
            {
                public int dwOSVersionInfoSize;
                public int dwMajorVersion;
                public int dwMinorVersion;
                public int dwBuildNumber;
                public int dwPlatformId;
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szCSDVersion;
                public short wServicePackMajor;
                public short wServicePackMinor;
                public short wSuiteMask;
                public byte wProductType;
                public byte wReserved;
            }
        }
        
    }
}
