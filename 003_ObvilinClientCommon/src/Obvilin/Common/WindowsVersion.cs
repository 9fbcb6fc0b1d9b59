/*
 * Maps an OS version string to a Windows release name and generation by walking one of two
 * ascending tables, one for workstations and one for servers. The table is picked by IsServer,
 * which calls GetVersionEx once, on first use, to read the product type. The Server 2008-era flags
 * are worked out once, at type initialization, from Environment.OSVersion. A process-wide
 * 2003-mode flag can be switched on but is not reset anywhere in this class.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvilin.Common
{
    /// <summary>
    /// Utilities in order to get current version info on which Windows version the
    /// development depends on i.e. Windows 7 or Windows 8? Where the latter is 
    /// needed for example when specific APIs are available only on Windows 8 
    /// but not on Windows 7.
    /// </summary>
    public static class WindowsVersion
    {
        public enum WindowsVersionGeneration
        {
            Unknown = 0,
            Win2000 = 1,
            WinXP = 2,
            WinVista = 3,
            Win7 = 4,
            Win8 = 5,
            Win81 = 6,
            Win10 = 7,
        }

        /// <summary>
        /// GetVersionEx needs dwOSVersionInfoSize filled in before the call. Any product type other
        /// than workstation (1) counts as a server, for example a domain controller (2) or a server
        /// (3).
        /// </summary>
        private static Lazy<bool> _isServer = new Lazy<bool>(() =>
        {
            var osVersionInfo = new JcOsVersionInfo { dwOSVersionInfoSize = Marshal.SizeOf(typeof(JcOsVersionInfo)) };
            JcNativeMethods.GetVersionEx(ref osVersionInfo);
            const int VerNtWorkstation = 1;
            return VerNtWorkstation != osVersionInfo.wProductType;
        });

		public static bool IsServer { get { return _isServer.Value; } }

		/// <summary>
		/// Each of these three flags tests only the major and minor version numbers, not IsServer.
		/// They are evaluated once, and the matching properties return the cached value.
		/// </summary>
		private static bool _isWindowsServer2008To2012R2 = IsWindowsServer2008To2012R2Method();
		private static bool _isWindowsServer2008Or2008R2 = IsWindowsServer2008Or2008R2Method();
		private static bool _isWindowsServer2008 = IsWindowsServer2008Method();

		private static bool IsWindowsServer2008To2012R2Method()
		{
			var currentOSVersion = Environment.OSVersion.Version;
			// Every 6.x version passes this test, from 6.0 through 6.3. For example, 6.1 gives
			// true here, while 10.0 gives false.
			return (currentOSVersion.Major == 6);
		}

		private static bool IsWindowsServer2008Or2008R2Method()
		{
			var currentOSVersion = Environment.OSVersion.Version;
			return (currentOSVersion.Major == 6 && (currentOSVersion.Minor == 0 || currentOSVersion.Minor == 1));
		}

		public static bool IsWindowsServer2008To2012R2
		{
			get
			{
				return _isWindowsServer2008To2012R2;
			}
		}

		public static bool IsWindowsServer2008Or2008R2
		{
			get
			{
				return _isWindowsServer2008Or2008R2;
			}
		}

		private static bool IsWindowsServer2008Method()
		{
			var currentOSVersion = Environment.OSVersion.Version;
			return (currentOSVersion.Major == 6 && currentOSVersion.Minor == 0);
		}

		public static bool IsWindowsServer2008
		{
			get
			{
				return _isWindowsServer2008;
			}
		}

		/// <summary>
		/// Rows must stay in ascending version order. The lookup stops at the first row that is
		/// greater than the version and keeps the row before it.
		/// </summary>
		private static readonly Tuple<Version, string, WindowsVersionGeneration>[] _versionResultWin =
		{
			Tuple.Create(new Version(5, 0), "Windows 2000", WindowsVersionGeneration.Win2000),
			Tuple.Create(new Version(5, 1), "Windows XP", WindowsVersionGeneration.WinXP),
			Tuple.Create(new Version(6, 0), "Windows Vista", WindowsVersionGeneration.WinVista),
			Tuple.Create(new Version(6, 1), "Windows 7", WindowsVersionGeneration.Win7),
			Tuple.Create(new Version(6, 2), "Windows 8", WindowsVersionGeneration.Win8),
			Tuple.Create(new Version(6, 3), "Windows 8.1", WindowsVersionGeneration.Win81),
			Tuple.Create(new Version(10, 0), "Windows 10", WindowsVersionGeneration.Win10),
		};

		/// <summary>
		/// The three-part rows sit just after their two-part rows, so they override them only for
		/// builds at or above that number.
		/// </summary>
		private static readonly Tuple<Version, string, WindowsVersionGeneration>[] _versionResultServer =
		{
			Tuple.Create(new Version(5, 0), "Windows Server 2000", WindowsVersionGeneration.Win2000),
			Tuple.Create(new Version(5, 2), "Windows Server 2003 / 2003 R2 / XP 64 bit", WindowsVersionGeneration.WinXP),
            Tuple.Create(new Version(6, 0), "Windows Server 2008 / Nova", WindowsVersionGeneration.WinVista),
			Tuple.Create(new Version(6, 1), "Windows Server 2008 R2", WindowsVersionGeneration.Win7),
			Tuple.Create(new Version(6, 2), "Windows Server 2012", WindowsVersionGeneration.Win8),
            Tuple.Create(new Version(6, 2, 9200), "Windows Server 2012 R2", WindowsVersionGeneration.Win81),
			Tuple.Create(new Version(6, 3), "Windows Server 2012 R2", WindowsVersionGeneration.Win81),
            Tuple.Create(new Version(10, 0), "Windows Server 2019", WindowsVersionGeneration.Win10),
            Tuple.Create(new Version(10, 0, 17760), "Windows Server 2019 Version 1809 EXACT", WindowsVersionGeneration.Win10),
        };

        public static string GetCurrentWindowsVersion()
        {
            return GetWindowsVersion(Environment.OSVersion.Version.ToString(), IsServer);
        }

        public static Tuple<string, WindowsVersionGeneration> GetCurrentWindowsVersionAndGeneration()
        {
            return GetWindowsVersionAndGeneration(Environment.OSVersion.Version.ToString(), IsServer);
        }

        /// <summary>
        /// If the string does not parse, for example null, "abc" or "10" (TryParse needs at least
        /// major.minor), the result is ("Windows", Unknown).
        /// </summary>
        public static Tuple<string, WindowsVersionGeneration> GetWindowsVersionAndGeneration(string versionNumber, bool isServer)
        {
            Version version = null;
            if (!Version.TryParse(versionNumber, out version))
            {
                return Tuple.Create("Windows", WindowsVersionGeneration.Unknown);
            }

            var search = isServer ? _versionResultServer : _versionResultWin;
            // This result is returned when the version is below the first row, for example 4.0
            // gives ("Windows NT new version", Unknown).
            var result = Tuple.Create("Windows NT new version", WindowsVersionGeneration.Unknown);
            foreach (var kvp in search)
            {
                // Worked example on a server with "10.0.17763": the 10.0 row and then the
                // 10.0.17760 row are both not greater, so the last one kept is "Windows Server
                // 2019 Version 1809 EXACT". On a workstation with "6.1.7601", rows up to 6.1 match
                // and the loop breaks at 6.2, giving Win7.
                if (version < kvp.Item1)
                {
                    break;
                }

                result = Tuple.Create(kvp.Item2, kvp.Item3);
            }
            return result;
        }

        public static string GetWindowsVersion(string versionNumber, bool isServer)
        {
            var result = GetWindowsVersionAndGeneration(versionNumber, isServer);
            return result.Item1;
        }

		/// <summary>
		/// Only EnableWindows2003Mode writes this flag, and it only ever sets it to true.
		/// </summary>
		private static bool _runsWindows2003Mode = false;

		/// <summary>
		/// Returns windows version info based upon whether Windows 2003 mode is set on a server OS
		/// or not. In the 2003 mode, the available Windows version will be lower.
		/// </summary>
		public static bool RunsWindows2003Mode
		{
			get { return _runsWindows2003Mode; }
		}

		public static void EnableWindows2003Mode()
		{
			_runsWindows2003Mode = true;
		}

        private static class JcNativeMethods
        {
            [DllImport("kernel32.dll")]
            internal static extern bool GetVersionEx(ref JcOsVersionInfo lpOsVersionInfo);
        }

        //Structure containing information about the current OS version.
        //C# equivalent of OsVersionInfoEx structure: http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
        [StructLayout(LayoutKind.Sequential)]
        internal struct JcOsVersionInfo
        {
            /// <summary>
            /// This must hold Marshal.SizeOf of the struct, so that GetVersionEx fills in the
            /// extended fields, including wProductType.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// A value of 1 means workstation, and the IsServer lazy compares against it.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }


    }
}
