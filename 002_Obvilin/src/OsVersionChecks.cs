/*
 * Works out once, in the static constructor, whether the OS is Windows NT 6.0 or later, and only
 * in that case the flag that IsSessionZeroRestricted returns. Both values stay fixed afterwards,
 * and on older or non-NT systems the flag keeps its default of false.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static class OsVersionChecks
{
    private static readonly bool isVistaEtAl;
    private static readonly bool isElevated;


    static OsVersionChecks()
    {
        OperatingSystem os = Environment.OSVersion;

        isVistaEtAl = (os.Platform == PlatformID.Win32NT) && (os.Version >= new Version(6, 0));

        // isVistaEtAl must be assigned first, since IsVistaOrLater reads it.
        if (IsVistaOrLater())
        {
            try
            {
                isElevated = QueryIsElevated(os);
            }
            catch
            {
                // Malfunctioning environment, or ancient OS (detection may not be supported).
                // Be deliberately weak to avoid blocking execution if so.
                isElevated = false;
            }
        }
    }

    public static bool IsVistaOrLater()
    {
        return isVistaEtAl;
    }

    public static bool IsSessionZeroRestricted()
    {
        return isElevated;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool QueryIsElevated(OperatingSystem _os)
    {
        // For example, 6.1.7601 is below 6.2.9200, so a process in session 0 there gets false; at
        // 6.2.9200 or higher the result is true.
        if ((_os.Platform == PlatformID.Win32NT) && (_os.Version < new Version(6, 2, 9200))) // Win8 version
        {
            if (Process.GetCurrentProcess().SessionId == 0)
                return false;
        }

        return true;
    }
}
