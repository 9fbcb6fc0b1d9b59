/*
 * Holds fixed values shared across the client: the RDP port, the service and relay endpoints, the
 * license-check timings, event IDs with their matching message formats, and the mail-alert subject
 * and body formats for firewall blocks. The one piece of state is the Windows Server 2003 flag.
 * EnableWindowsServer2003Mode sets it once and passes the switch on to BackendTypes.Requests.
 * SERVICE_URL then picks its endpoint from the flag held by BackendTypes.Requests, not from the
 * local field. Message strings use composite-format placeholders, so callers must pass arguments
 * that match the placeholders each string uses.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using Obvilin.ClientCommon.Core;

#endregion

namespace Obvilin.Client.Core
{
  // === Rigid ===

  public static class Constants
  {
    // ======== Ports ========

    // Not changeable for now
    internal const ushort DefaultRDPPort = 3389;

    // =======================

    /// <summary>
    /// Obvilin license key for E-mail Harvesting Protection. Version 3.0.
    /// It is a special key which should only be used freely from version 3.0 and up.
    /// </summary>
    public const string MailLicenseKey = "YOUR-MAIL-LICENSE-KEY";

    public const int ABOUT_COPYRIGHT_STARTYEAR = 2012;

    public const string ABOUT_EXTRAINFO = "";

    /// <summary>
    /// Reports only the local field; the endpoint choice in SERVICE_URL reads the flag kept by
    /// BackendTypes.Requests.
    /// </summary>
    public static bool IsInWindowsServer2003Mode => _isInWindowsServer2003Mode;

    private static bool _isInWindowsServer2003Mode = false;

    /// <summary>
    /// The switch only goes on: a second call returns early, so BackendTypes.Requests is told just
    /// once, and nothing here turns the mode off again.
    /// </summary>
    public static void EnableWindowsServer2003Mode()
    {
      if (_isInWindowsServer2003Mode)
        return;

      _isInWindowsServer2003Mode = true;

      BackendTypes.Requests.EnableWindowsServer2003Mode();
    }

    /// <summary>
    /// Evaluated on each read, so a value read before EnableWindowsServer2003Mode still holds the
    /// modern endpoint while later reads get the sha1 one.
    /// </summary>
    public static string SERVICE_URL => BackendTypes.Requests.IsInWindowsServer2003Mode ? raw_SERVICE_URL_sha1 : raw_SERVICE_URL_modern;

    public static List<string> ABOUT_CONTRIBUTORS = new List<string>()
                                                    {
                                                      "Contributor A",
                                                      "Contributor B",
                                                      "Contributor C",
                                                      "Contributor D",
                                                      "Contributor E",
                                                      "Contributor F",
                                                      "Contributor G",
                                                      "Contributor H",
                                                      "Contributor I",
                                                      "Contributor J",
                                                      "Contributor K"
                                                    };

    // === New customers ===

    /// <summary>
    /// The name of the security service.
    /// </summary>
    public const string APP_SERVICE_NAME = "ObvilinService";

    /// <summary>
    /// The Obvilin name.
    /// </summary>
    public const string APP_NAME = "Obvilin";

    public const string RELAY_SELECTOR_URL = "https://r.relay.example/";

    public const string raw_SERVICE_URL_modern = "https://s.service.example/";
    public const string raw_SERVICE_URL_sha1 = "https://s-sha1.service.example/";

    public const string APP_FIREWALL_GROUP_NAME = "Obvilin";

    /// <summary>
    /// new TimeSpan(1, 0, 0, 0) is days, hours, minutes, seconds, so the normal interval between
    /// license-server checks is one day.
    /// </summary>
    public static TimeSpan LIC_NORMAL_DURATION_BETWEEN_LICENSE_SERVER_CHECK = new TimeSpan(1, 0, 0, 0);

    /// <summary>
    /// Five days: warnings about an expiring license begin this long before the expiry time.
    /// </summary>
    public static TimeSpan LIC_START_SENDING_WARNINGS_BEFORE_LICENSE_EXPIRATION = new TimeSpan(5, 0, 0, 0);

    /// <summary>
    /// Thirty days of grace are added after the first failed license-server contact before the
    /// service is stopped.
    /// </summary>
    public static TimeSpan LIC_ADD_GRACE_TIME_TO_FIRST_FAIL_UNTIL_SERVICE_STOP = new TimeSpan(30, 0, 0, 0);

    public static TimeSpan LIC_START_SENDING_WARNINGS_BEFORE_STOP_DEPENDING_ON_LICENSE_SERVER_UNAVAILIBILITY = new TimeSpan(5, 0, 0, 0);

    /// <summary>
    /// Twelve hours, half the normal one-day check interval.
    /// </summary>
    public static TimeSpan LIC_FASTER_DURATION_BETWEEN_LICENSE_SERVER_CHECK = new TimeSpan(0, 12, 0, 0);

    /// <summary>
    /// Event IDs for start and stop; the license IDs run from 20 to 26 and the pre-release expiry
    /// ID is 30.
    /// </summary>
    public static int OBVILIN_START_EID = 1;
    public static int OBVILIN_STOP_EID = 2;

    public static string LIC_INITIAL_MESSAGE = "Will make initial contact with License server";

    /// <summary>
    /// On Windows, Environment.NewLine is also "\r\n", so this text has a blank line before "Will
    /// stop!"; several strings below have the same pair.
    /// </summary>
    public static string LIC_NO_VALID_LICENSE_FOUND_WILL_STOP = "No valid License found in system. Cannot continue\r\n" + Environment.NewLine + "Will stop!";

    public static int LIC_NO_VALID_LICENSE_FOUND_WILL_STOP_EID = 20;

    public static string LIC_FOUND_BUT_INVALID_STR = "License found in database but is invalid";

    public static int LIC_FOUND_BUT_INVALID_EID = 21;

    /// <summary>
    /// {0} takes the expiry time; the matching event ID follows.
    /// </summary>
    public static string LIC_EXPIRED_STR = "License expired at {0}\r\n" + Environment.NewLine + "To purchase a license, please visit https://license.shop.example/!";

    public static int LIC_EXPIRED_EID = 22;

    public static string LIC_WILL_EXPIRE_STR = "License will expire at {0}\r\n" + Environment.NewLine + "To purchase a license, please visit https://license.shop.example/!";

    public static int LIC_WILL_EXPIRE_EID = 23;

    /// <summary>
    /// Second Stop string. {0}: Computer name, {1}: endtime
    /// </summary>
    public static string LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_STR = "Obvilin on {0} will stop due to inaccessibility to License server" + Environment.NewLine + Environment.NewLine + "Product license checkout expires at {1}" + Environment.NewLine + Environment.NewLine + "Even if you have a license, the right to use that license needs to be checked out for your computer every few days to allow for the floating license model. If you do not have a license, please visit https://license.shop.example/!";

    public static int LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_EID = 24;

    /// <summary>
    /// Second Warning string. {0}: Computer name, {1}: endtime
    /// </summary>
    public static string LIC_NO_CONTACT_WITH_LICENSE_SERVER_WARNING_STR = "Obvilin will stop due to inaccessibility to License server at {0}" + Environment.NewLine + Environment.NewLine + "Product license checkout expires at {1}" + Environment.NewLine + Environment.NewLine + "Even if you have a license, the right to use that license needs to be checked out for your computer every few days to allow for the floating license model. If you do not have a license, please visit https://license.shop.example/!";

    public static int LIC_NO_CONTACT_WITH_LICENSE_SERVER_WARNING_EID = 25;

    /// <summary>
    /// Third (last) Stop string. {0}: Description
    /// </summary>
    public static string LIC_FATAL_LICENSE_FAIL_STR = "Obvilin will stop due to problems with License: {0}\r\n" + Environment.NewLine + "To purchase a license, please visit https://license.shop.example/!";

    public static int LIC_FATAL_LICENSE_FAIL_EID = 26;

    public static string EXPIRED_FAIL_STR = "This pre-release version of Obvilin expired on {0}. Please upgrade to a release version. Obvilin will now exit.";

    public static int EXPIRED_FAIL_EID = 30;

    /// <summary>
    /// {0} is placed after "at" in the mail subject for license messages.
    /// </summary>
    public static string LIC_MAIL_SUBJECT_STR = "Obvilin License message at {0}";

    public static int LOG_LOGFILES_SAVE_TIME = 10;

    public static int FW_ADD_NORMAL_BLOCK_OF_INTRUDER_EID = 10;

    /// <summary>
    /// {0}: Computer name, {1}: User domain, {2}: IP, {3}: Hostname, {4}: Bantype, {5}: Time to endblock
    /// </summary>
    public static string FW_RULE_ADDED_SUBJECT = "Obvilin Alert from {0}\\{1}, IP {2} ({3}) [{4}] blocked until {5}";

    /// <summary>
    /// {0}: IP,{1}: Hostname, {2}: Bantype, {3}: Time to endblock, {4}: Extraargument
    /// </summary>
    public static string FW_RULE_ADDED_BODY = "Blocked address {0} ({1}) [{2}] until {3}\r\n{4}";

    public static int FW_REMOVE_NORMAL_BLOCK_OF_INTRUDER_EID = 11;

    /// <summary>
    /// Takes the same {0}\{1} computer and domain pair as the block-added subject.
    /// </summary>
    public static string FW_RULE_REMOVED_SUBJECT = "Obvilin Alert from {0}\\{1}, Block removed";

    /// <summary>
    /// {0}: Rulename
    /// </summary>
    public static string FW_RULE_REMOVED_BODY = "Removed block '{0}'";

    #region Value for expired block is far too long to calculate (due to DST and Leap years)

    /// <summary>
    /// Copied from BlacklistConstants when Constants is first initialized, so both classes hold the
    /// same far-off date.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Skipping fix")]
    public static readonly DateTime BlacklistDistantDate = BlacklistConstants.BlacklistDistantDate;

    #endregion
  }
}
