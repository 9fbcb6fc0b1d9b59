/*
 * Holds process-wide status data: display labels, fixed time spans, numeric message codes paired
 * with message texts, a blacklist date and a one-time initialization flag. Every text comes from
 * StringResolver inside a static field initializer, so it is resolved once, when the class is
 * first used. Initialize sets the flag and switches Requests into its Windows Server 2003 mode.
 * GetStatusLabel reads that mode back to pick one of two labels. UrlLauncher checks IsInitialized
 * before it offers its open-or-copy dialog.
 */
using System;
using System.Collections.Generic;

public static class AppStatus
{
    static bool initialized = false;

    /// <summary>
    /// Entries keep the order of the ids listed. The list is public and mutable, so any code can
    /// change its contents after initialization.
    /// </summary>
    public static List<string> Labels = new List<string>()
    {
        StringResolver.GetString(2036259595),
        StringResolver.GetString(2036259617),
        StringResolver.GetString(2036259647),
        StringResolver.GetString(2036259656),
        StringResolver.GetString(2036259687),
        StringResolver.GetString(2036259698),
        StringResolver.GetString(2036259726),
        StringResolver.GetString(2036259758),
        StringResolver.GetString(2036259771),
        StringResolver.GetString(2036259795),
        StringResolver.GetString(2036259830)
    };

    /// <summary>
    /// FiveDayInterval and FiveDayGrace have the same length but are separate fields, so changing
    /// one leaves the other unchanged.
    /// </summary>
    public static TimeSpan OneDayInterval = new TimeSpan(1, 0, 0, 0);
    public static TimeSpan FiveDayInterval = new TimeSpan(5, 0, 0, 0);
    public static TimeSpan ThirtyDayInterval = new TimeSpan(30, 0, 0, 0);
    public static TimeSpan FiveDayGrace = new TimeSpan(5, 0, 0, 0);
    public static TimeSpan TwelveHourInterval = new TimeSpan(0, 12, 0, 0);

    /// <summary>
    /// Each code pairs by number with its MessageText field. Multi-line texts are built by joining
    /// resolved pieces with Environment.NewLine.
    /// </summary>
    public static int MessageCode1 = 1;
    public static int MessageCode2 = 2;
    public static string MessageText1 = StringResolver.GetString(2036253698);
    public static string MessageText2 = StringResolver.GetString(2036253758) + Environment.NewLine + StringResolver.GetString(2036253808);

    public static int MessageCode3 = 20;
    public static string MessageText3 = StringResolver.GetString(2036253827);

    public static int MessageCode4 = 21;
    public static string MessageText4 = StringResolver.GetString(2036253872) + Environment.NewLine + StringResolver.GetString(2036253905);

    public static int MessageCode5 = 22;
    public static string MessageText5 = StringResolver.GetString(2036253976) + Environment.NewLine + StringResolver.GetString(2036253905);

    public static int MessageCode6 = 23;
    /// <summary>
    /// MessageText6 and MessageText7 share their second and third pieces and differ only in the
    /// first. Each piece is separated from the next by a blank line.
    /// </summary>
    public static string MessageText6 = StringResolver.GetString(2036254021) + Environment.NewLine + Environment.NewLine
        + StringResolver.GetString(2036254092) + Environment.NewLine + Environment.NewLine
        + StringResolver.GetString(2036254130);

    public static int MessageCode7 = 24;
    public static string MessageText7 = StringResolver.GetString(2036254374) + Environment.NewLine + Environment.NewLine
        + StringResolver.GetString(2036254092) + Environment.NewLine + Environment.NewLine
        + StringResolver.GetString(2036254130);

    public static int MessageCode8 = 25;
    public static string MessageText8 = StringResolver.GetString(2036254441) + Environment.NewLine + StringResolver.GetString(2036253905);

    public static int MessageCode9 = 26;
    public static string MessageText9 = StringResolver.GetString(2036254508);

    public static int MessageCode10 = 30;
    public static string MessageText10 = StringResolver.GetString(2036254628);

    public static int MessageCode11 = 10;
    public static int MessageCode12 = 10;
    public static string MessageText11 = StringResolver.GetString(2036254658);
    public static string MessageText12 = StringResolver.GetString(2036252682);

    public static int MessageCode13 = 11;
    public static string MessageText13 = StringResolver.GetString(2036252737);
    public static string MessageText14 = StringResolver.GetString(2036252784);

    /// <summary>
    /// Unlike the other public fields, this one is readonly, and its value is copied once from
    /// BlacklistConstants at class initialization.
    /// </summary>
    public static readonly DateTime BlacklistDate = Obvilin.ClientCommon.Core.BlacklistConstants.BlacklistDistantDate;

    public static bool IsInitialized()
    {
        return initialized;
    }

    /// <summary>
    /// After the first call this returns early, so the Requests mode switch runs at most once per
    /// process.
    /// </summary>
    public static void Initialize()
    {
        if (initialized)
            return;

        initialized = true;
        Obvilin.BackendTypes.Requests.EnableWindowsServer2003Mode();
    }

    public static string GetStatusLabel()
    {
        // Chooses between two resolved labels by the mode that Initialize enables. Before
        // Initialize, the result depends on the mode Requests starts in.
        return Obvilin.BackendTypes.Requests.IsInWindowsServer2003Mode ? StringResolver.GetString(2036252840) : StringResolver.GetString(2036252810);
    }
}
