/*
 * Checks the single locally stored License row against a backend service, and enforces the outcome
 * by sending notifications, writing event log entries and stopping the service; it also reports
 * blocked IP addresses to the backend. Each entry point opens or receives an
 * ObvilinLocalDBContext, calls LoadCurrentLicense to classify the stored row, and then calls
 * CheckLicenseWithServer to refresh it, record failures and rebuild the LicensedHosts table. A
 * static timer started by StartPeriodicCheck builds a fresh IpFilter on each tick and runs
 * RunPeriodicCheck, which can change the timer period through ChangeTimerInterval. AuditHash runs
 * around most license changes and logs the license fields when its log section is enabled. The
 * nested classes carry state into retry and task-continuation callbacks.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;
using Obvilin.Client.LocalDatabase;

internal sealed class IpFilter
{
    /// <summary>
    /// Shared by every instance: StartPeriodicCheck creates it, ChangeTimerInterval retimes it, and
    /// the cancellation callback stops and disposes it.
    /// </summary>
    private static Timer s_timer;

    /// <summary>
    /// Set while a timer tick is running, so that a tick which fires before the previous one
    /// finishes returns at once instead of running a second check.
    /// </summary>
    private static bool s_isChecking = false;

    /// <summary>
    /// Source of the database context factory, notification service, backend settings, blacklist,
    /// geolocation cache and update checker used by every method.
    /// </summary>
    private readonly ClientServiceHost _host;


    internal IpFilter(ClientServiceHost host) => _host = host;



    /// <summary>
    /// Sends a license-info notification whose title is built from AppStatus.MessageText10 and this
    /// machine's full host name. The returned task is awaited only where RunPeriodicCheck waits on
    /// it before stopping the service; other callers ignore it.
    /// </summary>
    private Task NotifyLicenseInfo(string message)
    {
        string title = string.Format(AppStatus.MessageText10, EnvironmentInfo.GetFullHostName());
        string text = message;
        return _host.GetNotificationService().SendMessage(title, text, CommandType.LicenseInfo, null, false);
    }

    /// <summary>
    /// Startup license gate that returns (usable, license number as text). The stored row is
    /// classified first: no single row fails at once, and a tampered row without a number fails
    /// with a notification. Otherwise one server check decides the result. For example, a row in
    /// Invalid state that has a number returns true only if the server answers ValidLicense. If the
    /// answer is LicenseExpired it returns false without the failure notice, because the expiry
    /// check has already sent its own message.
    /// </summary>
    public Tuple<bool, string> ValidateLicense()
    {
        string licenseNumber = null;

        using (ObvilinLocalDBContext context = _host.GetDbContextFactory().Invoke())
        {
            // FailureNotifier keeps the message text and a back reference, so its Notify method
            // can serve as the deferred onFailure action.
            var notifier = new FailureNotifier();
            notifier.Owner = this;

            var current = LoadCurrentLicense(context);

            var state = current.Item1;

            var license = current.Item2;

            // No-op by default. It is replaced with notifier.Notify only in the Invalid case, so
            // later calls to onFailure notify only when the stored row failed its consistency
            // check.
            Action onFailure = () => { };

            var hadInvalidLicense = false;

            switch (state)
            {
                // Zero or several rows in the table: notify, write an error event and refuse,
                // without contacting the server.
                case LicenseState.NoInformation:
                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        string.Format(StringResolver.GetString(2036247022)),
                        5);
                    notifier.Text = AppStatus.MessageText2;
                    NotifyLicenseInfo(notifier.Text);
                    EventLogWriter.WriteEventLog(notifier.Text, EventLogEntryType.Error, AppStatus.MessageCode3);
                    return new Tuple<bool, string>(false, null);

                case LicenseState.Invalid:
                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        string.Format(StringResolver.GetString(2036247052)),
                        5);

                    onFailure = notifier.Notify;

                    // A tampered row that still carries a license number gets one chance to be
                    // repaired by the server check below. Without a number there is nothing to
                    // send, so it fails immediately.
                    if (license != null && license.LicenseNumber.HasValue)
                    {
                        hadInvalidLicense = true;
                    }
                    else
                    {
                        onFailure();
                        return new Tuple<bool, string>(false, null);
                    }

                    break;

                case LicenseState.Valid:
                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        string.Format(StringResolver.GetString(2036247082)),
                        5);
                    break;
            }

            // A missing row, or one whose LastStatus still equals AppStatus.MessageText1, is
            // treated as never confirmed. Such a row must get ValidLicense from the server, and
            // losing contact is not enough.
            var isFirstCheck = license == null || license.LastStatus == AppStatus.MessageText1;

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036247125), isFirstCheck),
                5);

            // Neither the new-license path nor polling delays are used here, so the retry policy
            // gets null delays.
            var result = CheckLicenseWithServer(context, license, false, false);

            if (hadInvalidLicense && result != LicenseStatus.ValidLicense && result != LicenseStatus.LicenseExpired)
            {
                onFailure();
                return new Tuple<bool, string>(false, null);
            }

            if (isFirstCheck && result != LicenseStatus.ValidLicense)
            {
                return new Tuple<bool, string>(false, null);
            }

            // Only these three results block startup at this point. NoContactWithServer therefore
            // still lets an already confirmed license run, and RunPeriodicCheck later enforces the
            // offline grace period.
            var isUsable = result != LicenseStatus.InvalidLicense
                           && result != LicenseStatus.LicenseExpired
                           && result != LicenseStatus.NoLocalLicense;

            if (!isUsable)
            {
                return new Tuple<bool, string>(false, null);
            }

            licenseNumber = license == null
                                ? null
                                : license.LicenseNumber.HasValue
                                    ? license.LicenseNumber.Value.ToString()
                                    : null;
        }

        return new Tuple<bool, string>(true, licenseNumber);
    }

    /// <summary>
    /// The first tick comes one interval after the call, not immediately, and then repeats at the
    /// same interval until RunPeriodicCheck changes it. The host is passed as the timer state so
    /// that the static callback can build an IpFilter.
    /// </summary>
    public static void StartPeriodicCheck(ClientServiceHost host, CancellationToken cancellationToken)
    {
        TimeSpan interval = AppStatus.OneDayInterval;

        s_timer = new Timer(OnTimer, host, interval, interval);

        // On cancellation the timer is first set to never fire again and then disposed, so no new
        // tick starts after shutdown is requested.
        cancellationToken.Register(() =>
            {
                s_timer.Change(Timeout.Infinite, Timeout.Infinite);
                s_timer.Dispose();
            });
    }

    /// <summary>
    /// Timer callback on a thread-pool thread. It creates a new IpFilter per tick, so no instance
    /// state carries over between checks; only the static fields do.
    /// </summary>
    private static void OnTimer(object state)
    {
        if (s_isChecking)
        {
            return;
        }

        s_isChecking = true;

        var host = (ClientServiceHost)state;

        var filter = new IpFilter(host);

        // ChangeTimerInterval is passed in so that the check can retune the shared timer, for
        // example to retry sooner while the server cannot be reached.
        filter.RunPeriodicCheck(ChangeTimerInterval);

        s_isChecking = false;
    }

    /// <summary>
    /// One periodic check. The outcome is one of three: a stopped service, a shortened retry
    /// interval, or a call to _host.OnLicenseVerified. Any status not handled below, including an
    /// offline state still inside its grace window, reaches OnLicenseVerified.
    /// </summary>
    private void RunPeriodicCheck(Action<TimeSpan> setInterval)
    {
        wLog2.DeleteOldLogFiles(AppStatus.MessageCode11);

        // The period is reset to the daily interval first. Only the offline branch lowers it
        // again, so any later successful check returns the timer to its normal pace.
        setInterval(AppStatus.OneDayInterval);

        using (ObvilinLocalDBContext context = _host.GetDbContextFactory().Invoke())
        {
            var current = LoadCurrentLicense(context);

            var license = current.Item2;

            var status = CheckLicenseWithServer(context, license, false, false);

            // NoContactWithServer is returned only after CheckLicenseWithServer has checked for a
            // null license, so license is not null inside this branch.
            if (status == LicenseStatus.NoContactWithServer)
            {
                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    string.Format(StringResolver.GetString(2036247146)),
                    5);

                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    StringResolver.GetString(2036247206) + license.LastCheck + StringResolver.GetString(2036258931),
                    5);

                // A license that has never completed a server check has no grace period when
                // offline. The service notifies, waits for the notification and the log flush,
                // pauses two seconds, then stops.
                if (!license.LastCheck.HasValue)
                {
                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        string.Format(StringResolver.GetString(2036247229)),
                        5);

                    string expiration = license.LicenseExpirationDate.HasValue
                                            ? license.LicenseExpirationDate.Value.ToShortDateString()
                                            : null;

                    string message = string.Format(AppStatus.MessageText6, EnvironmentInfo.GetFullHostName(), expiration);

                    Task notifyTask = NotifyLicenseInfo(message);
                    EventLogWriter.WriteEventLog(message, EventLogEntryType.Warning, AppStatus.MessageCode7);

                    Task flushTask = wLog2.FlushAsync();
                    // Waiting on both tasks ensures that the message is sent and the log is
                    // written before StopService ends the process's work.
                    Task.WaitAll(notifyTask, flushTask);

                    Thread.Sleep(2000);

                    ObvilinServiceInstaller.StopService();
                    return;
                }

                // RecordFailedCheck sets LastFailedCheck only on the first failure in a run, so
                // both deadlines below count from the first failed contact and do not slide
                // forward with each retry.
                if (license.LastFailedCheck.HasValue)
                {
                    DateTime now = DateTime.Now;

                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        string.Format(StringResolver.GetString(2036247281), license.LastFailedCheck),
                        5);

                    // The deadline is truncated to midnight. If ThirtyDayInterval is 30 days and
                    // the first failure was on the 1st at 10:00, graceEnd is the 31st, and the
                    // comparison below first stops the service on the 32nd day.
                    DateTime graceEnd = license.LastFailedCheck.Value.Add(AppStatus.ThirtyDayInterval).Date;

                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        StringResolver.GetString(2036247340) + AppStatus.ThirtyDayInterval,
                        5);

                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        StringResolver.GetString(2036247365) + graceEnd.ToShortDateString(),
                        5);

                    wLog2.LogIfSection(
                        StringResolver.GetString(2036256185),
                        StringResolver.GetString(2036247385) + now.Date + StringResolver.GetString(2036247413) + graceEnd.Date,
                        5);

                    // Only whole dates are compared, so the last day of grace is fully usable.
                    if (now.Date > graceEnd.Date)
                    {
                        string message = string.Format(
                            AppStatus.MessageText6,
                            EnvironmentInfo.GetFullHostName(),
                            license.LicenseExpirationDate.Value.ToShortDateString());

                        wLog2.Log(message, 4);

                        Task notifyTask = NotifyLicenseInfo(message);
                        EventLogWriter.WriteEventLog(message, EventLogEntryType.Warning, AppStatus.MessageCode7);

                        Task flushTask = wLog2.FlushAsync();
                        Task.WaitAll(notifyTask, flushTask);

                        Thread.Sleep(2000);

                        ObvilinServiceInstaller.StopService();
                        return;
                    }

                    // Warning threshold inside the grace window, computed the same way from the
                    // first failure. Once it passes, every tick warns until contact succeeds or
                    // the grace period ends.
                    DateTime warningDate = license.LastFailedCheck.Value.Add(AppStatus.FiveDayGrace).Date;

                    if (now.Date > warningDate.Date)
                    {
                        string message = string.Format(
                            AppStatus.MessageText7,
                            graceEnd,
                            license.LicenseExpirationDate.Value.ToShortDateString());

                        wLog2.Log(message, 4);

                        NotifyLicenseInfo(message);
                        EventLogWriter.WriteEventLog(message, EventLogEntryType.Warning, AppStatus.MessageCode8);
                    }
                }

                // While offline within grace, ticks come every twelve hours instead of daily, so a
                // recovered connection is noticed sooner. The next tick's reset to one day undoes
                // this after a successful check.
                setInterval(AppStatus.TwelveHourInterval);
            }
            else if (status == default(LicenseStatus) || status == LicenseStatus.InvalidLicense)
            {
                string message = string.Format(AppStatus.MessageText8, status.ToString());

                Task notifyTask = NotifyLicenseInfo(message);
                EventLogWriter.WriteEventLog(message, EventLogEntryType.Error, AppStatus.MessageCode9);

                Task flushTask = wLog2.FlushAsync();
                Task.WaitAll(notifyTask, flushTask);

                Thread.Sleep(500);

                ObvilinServiceInstaller.StopService();
                return;
            }

            // IsLicenseCurrent has already notified about the expiry inside
            // CheckLicenseWithServer, so this branch just stops the service.
            if (status == LicenseStatus.LicenseExpired)
            {
                ObvilinServiceInstaller.StopService();
                return;
            }
        }

        _host.OnLicenseVerified();
    }

    /// <summary>
    /// Records a failed server contact on the stored row. A null license is ignored. Only the first
    /// failure in a run is written, because a non-null LastFailedCheck returns early. The time is
    /// stored as UTC, and when LicensedTo is set the expiration date is moved to that time plus
    /// ThirtyDayInterval.
    /// </summary>
    private void RecordFailedCheck(ObvilinLocalDBContext context, License license, string status)
    {
        if (license == null)
        {
            return;
        }

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            string.Format(StringResolver.GetString(2036247426)),
            5);

        AuditHash(license);

        // Keeps the original failure time so the grace window in RunPeriodicCheck stays anchored.
        // A successful check in CheckLicenseWithServer clears the field and starts a new run.
        if (license.LastFailedCheck != null)
        {
            return;
        }

        license.LastFailedCheck = DateTime.UtcNow;
        license.LastStatus = status;

        if (license.LicensedTo != null)
        {
            license.LicenseExpirationDate = license.LastFailedCheck.Value.Add(AppStatus.ThirtyDayInterval);
        }

        // Check is rebuilt after the edited fields and before saving, so the persisted row and its
        // hash are written together.
        license.Check = license.CalculateLatestVersionHash();
        context.SaveChanges();

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            string.Format(StringResolver.GetString(2036247472)),
            5);

        AuditHash(license);
    }

    /// <summary>
    /// One-line summary of a license row for the log, used before rows are deleted. Null dates and
    /// a null number are passed through their formatters and ToString.
    /// </summary>
    private static string DescribeLicense(License license)
    {
        var separator = StringResolver.GetString(2036264066);

        var parts = new[]
                     {
                         license.LicenseID.ToString(),
                         DateHelper.FormatUtc(license.LicenseExpirationDate),
                         DateHelper.FormatUtc(license.NextLicenseChangeDate),
                         DateHelper.FormatUtc(license.LastCheck),
                         DateHelper.FormatUtc(license.LastFailedCheck),
                         license.AllowedLicenses.ToString(),
                         license.UsedLicenses.ToString(),
                         license.LicenseNumber.ToString(),
                         license.LastStatus,
                         license.CurrentVersion
                     };

        return string.Join(separator, parts);
    }


    /// <summary>
    /// Replaces whatever rows exist with one new License for the given number and validates it
    /// against the server. Old rows are deleted and saved first. The new row is not added to the
    /// context here: CheckLicenseWithServer adds it only when the server returns a Success result
    /// status, so a result without contact leaves the table empty.
    /// </summary>
    internal LicenseStatus ReplaceLicense(ObvilinLocalDBContext context, Guid licenseNumber)
    {
        foreach (var existing in context.Licenses.ToArray())
        {
            var level = 5;

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036247540), DescribeLicense(existing)),
                level);

            context.Licenses.Remove(existing);
        }

        context.SaveChanges();

        var created = new License();
        created.LicenseID = Guid.NewGuid();
        created.LicenseNumber = licenseNumber;
        // Placeholder values until the server responds. Counts of one and null dates mark the row
        // as not yet confirmed.
        created.CurrentVersion = string.Empty;
        created.AllowedLicenses = 1;
        created.UsedLicenses = 1;
        created.LastStatus = StringResolver.GetString(2036241462);
        created.LastCheck = null;
        created.LastFailedCheck = null;
        created.LicenseExpirationDate = null;
        created.LicensedTo = null;
        created.NextLicenseChangeDate = null;

        var license = created;

        // The hash is computed over the placeholder fields before the first check, so the row is
        // self-consistent even if it is later saved with these values.
        license.Check = license.CalculateLatestVersionHash();

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            string.Format(StringResolver.GetString(2036241506)),
            5);

        AuditHash(license);

        var isNewLicense = true;

        var usePollingDelays = true;

        // isNewLicense makes the server check attach the row to the context. Polling delays let
        // the retry policy wait longer for a freshly entered key.
        var result = CheckLicenseWithServer(context, license, isNewLicense, usePollingDelays);

        if (result == LicenseStatus.ValidLicense)
        {
            // CheckLicenseWithServer normally saves already; this extra save persists any pending
            // changes once the result is known to be valid.
            context.SaveChanges();

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036241607)),
                5);
        }
        else
        {
            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036241700)),
                5);
        }

        return result;
    }

    /// <summary>
    /// Diagnostic dump of every license field, run only when the dedicated log section is enabled,
    /// so it costs little otherwise. The row's hash generation selects the date formatting:
    /// Version0 rows use DateHelper.FormatUtc for all dates; other rows format expiration and
    /// next-change dates as date-only and check times as UTC with LicenseTimeHelper. It then calls
    /// the matching hash calculation method.
    /// </summary>
    private void AuditHash(License license)
    {
        if (!wLog2.SpecialLogSectionIsEnabled(StringResolver.GetString(2036256185)))
        {
            return;
        }

        if (license == null)
        {
            wLog2.LogIfSection(StringResolver.GetString(2036256185), StringResolver.GetString(2036241807), 5);
            return;
        }

        var generation = license.GetUsedHashGeneration();

        object[] parts;

        if (generation == License.HashGeneration.Version0)
        {
            var section = StringResolver.GetString(2036256185);
            // Thirty-one slots: even indexes hold resolved label strings, odd indexes hold the
            // matching license values, and the last slot is a closing string. Null values become
            // empty text in string.Concat.
            parts = new object[31];
            parts[0] = StringResolver.GetString(2036241818);
            parts[1] = license.LicenseID;
            parts[2] = StringResolver.GetString(2036241852);
            parts[3] = DateHelper.FormatUtc(license.LicenseExpirationDate);
            parts[4] = StringResolver.GetString(2036241885);
            parts[5] = DateHelper.FormatUtc(license.LastCheck);
            parts[6] = StringResolver.GetString(2036241902);
            // A missing hash or license number is shown with the same resolved placeholder string
            // instead of being left blank.
            parts[7] = license.Check ?? StringResolver.GetString(2036241919);
            parts[8] = StringResolver.GetString(2036241922);
            parts[9] = DateHelper.FormatUtc(license.LastFailedCheck);
            parts[10] = StringResolver.GetString(2036241957);
            parts[11] = !license.LicenseNumber.HasValue
                            ? StringResolver.GetString(2036241919)
                            : license.LicenseNumber.ToString();
            parts[12] = StringResolver.GetString(2036241970);
            parts[13] = license.LastStatus;
            parts[14] = StringResolver.GetString(2036241998);
            parts[15] = license.UsedLicenses;
            parts[16] = StringResolver.GetString(2036242020);
            parts[17] = license.AllowedLicenses;
            parts[18] = StringResolver.GetString(2036242047);
            parts[19] = license.LicensedTo;
            parts[20] = StringResolver.GetString(2036242059);
            parts[21] = license.CurrentVersion;
            parts[22] = StringResolver.GetString(2036242083);
            parts[23] = DateHelper.FormatUtc(license.NextLicenseChangeDate);
            parts[24] = StringResolver.GetString(2036242112);
            parts[25] = license.ResellerCode;
            parts[26] = StringResolver.GetString(2036242142);
            parts[27] = license.ResellerName;
            parts[28] = StringResolver.GetString(2036242164);
            parts[29] = license.ResellerLicenseLink;
            parts[30] = StringResolver.GetString(2036242187);

            var text = string.Concat(parts);

            wLog2.LogIfSection(section, text, 5);

            license.CalculateHashVersion0();
        }
        else
        {
            var section = StringResolver.GetString(2036256185);
            parts = new object[31];
            parts[0] = StringResolver.GetString(2036241818);
            parts[1] = license.LicenseID;
            parts[2] = StringResolver.GetString(2036241852);
            parts[3] = LicenseTimeHelper.FormatDTAsDateOnly(license.LicenseExpirationDate);
            parts[4] = StringResolver.GetString(2036241885);
            parts[5] = LicenseTimeHelper.FormatDTAsUTC(license.LastCheck);
            parts[6] = StringResolver.GetString(2036241902);
            parts[7] = license.Check ?? StringResolver.GetString(2036241919);
            parts[8] = StringResolver.GetString(2036241922);
            parts[9] = LicenseTimeHelper.FormatDTAsUTC(license.LastFailedCheck);
            parts[10] = StringResolver.GetString(2036241957);
            parts[11] = !license.LicenseNumber.HasValue
                            ? StringResolver.GetString(2036241919)
                            : license.LicenseNumber.ToString();
            parts[12] = StringResolver.GetString(2036241970);
            parts[13] = license.LastStatus;
            parts[14] = StringResolver.GetString(2036241998);
            parts[15] = license.UsedLicenses;
            parts[16] = StringResolver.GetString(2036242020);
            parts[17] = license.AllowedLicenses;
            parts[18] = StringResolver.GetString(2036242047);
            parts[19] = license.LicensedTo;
            parts[20] = StringResolver.GetString(2036242059);
            parts[21] = license.CurrentVersion;
            parts[22] = StringResolver.GetString(2036242083);
            parts[23] = LicenseTimeHelper.FormatDTAsDateOnly(license.NextLicenseChangeDate);
            parts[24] = StringResolver.GetString(2036242112);
            parts[25] = license.ResellerCode;
            parts[26] = StringResolver.GetString(2036242142);
            parts[27] = license.ResellerName;
            parts[28] = StringResolver.GetString(2036242164);
            parts[29] = license.ResellerLicenseLink;
            parts[30] = StringResolver.GetString(2036242187);

            var text = string.Concat(parts);

            wLog2.LogIfSection(section, text, 5);

            license.CalculateHashVersion1();
        }
    }

    /// <summary>
    /// Reports each blocked address to the backend in the background and returns without waiting.
    /// Null or empty lists, and any stored license that is not in Valid state or has no number,
    /// send nothing. Each address gets its own BlacklistReporter, so concurrent callbacks never
    /// share the address or the report.
    /// </summary>
    public void ReportBlockedAddresses(IList<IPAddress> addresses)
    {
        if (addresses == null || addresses.Count == 0)
        {
            return;
        }

        string licenseKey = null;

        // The context is only needed to read the license key and is disposed before any network
        // call starts.
        using (ObvilinLocalDBContext context = _host.GetDbContextFactory().Invoke())
        {
            var current = LoadCurrentLicense(context);

            if (current.Item1 == LicenseState.Valid)
            {
                licenseKey = !current.Item2.LicenseNumber.HasValue
                                 ? null
                                 : current.Item2.LicenseNumber.Value.ToString();
            }
            else
            {
                licenseKey = null;
            }
        }

        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return;
        }

        foreach (IPAddress address in addresses)
        {
            var reporter = new BlacklistReporter();
            reporter.Owner = this;

            reporter.IpAddress = address.ToString();

            reporter.Report = new BlacklistReportJson_v2 {
                                                             BlockIPAddress = reporter.IpAddress,
                                                             LicenseKey = licenseKey,
                                                             Traceroute = string.Empty,
                                                             ClientComputerName = EnvironmentInfo.GetFullHostName()
                                                         };

            Action<string> log = LogWarning;

            // The retry helper receives the sender as a delegate and calls it for each attempt
            // with the default delay schedule. Warnings go to LogWarning, and the final failure
            // goes to reporter.LogReportError.
            var task = BackendClient.RetryPolicy.RetryWithBackoff<ReportBlockResult_v2>(
                reporter.SendBlacklistReport,
                log,
                BackendClient.RetryPolicy.GetDefaultRetryDelays(),
                reporter.LogReportError);

            // Exactly one of the three continuations runs, depending on how the task ends. The
            // cancel and fault handlers mark any exceptions as handled so they are not raised
            // later as unobserved task exceptions.
            task.ContinueWith(
                completed =>
                    {
                        if (completed.Exception == null)
                        {
                            return;
                        }

                        var exception = completed.Exception;

                        exception.Handle(inner => true);
                    },
                TaskContinuationOptions.OnlyOnCanceled);

            task.ContinueWith(ObserveFault, TaskContinuationOptions.OnlyOnFaulted);

            // Only a task that completes successfully reaches ProcessReportResult, so reading
            // task.Result there does not throw.
            task.ContinueWith(reporter.ProcessReportResult, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
    }

    /// <summary>
    /// One license round trip. It returns NoLocalLicense for a null row and NoContactWithServer if
    /// the request fails after retries, recording the failure. If the server answers but its status
    /// is not Success, it records the failure and returns InvalidLicense; a successful answer for
    /// an account or license that is not OK clears the row and returns InvalidLicense. Otherwise it
    /// copies the server data into the row, rebuilds LicensedHosts, saves, and returns ValidLicense
    /// or LicenseExpired based on IsLicenseCurrent.
    /// </summary>
    public LicenseStatus CheckLicenseWithServer(
        ObvilinLocalDBContext context,
        License license,
        bool isNewLicense,
        bool usePollingDelays)
    {
        var request = new LicenseCheckRequest();
        request.Owner = this;

        if (license == null)
        {
            return LicenseStatus.NoLocalLicense;
        }

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            StringResolver.GetString(2036242195),
            5);

        AuditHash(license);

        var clientVersion = Assembly.GetExecutingAssembly()
                                    .GetName()
                                    .Version.ToString();

        // Every local IP address is joined into one string with a resolved separator for the
        // request's IPAddress field.
        var ipAddresses = string.Join(
            StringResolver.GetString(2036256699),
            LocalIPs.GetLocalIPs().AsEnumerable());

        var dbSize = EnvironmentInfo.GetStoreFileSize();

        var computerName = EnvironmentInfo.GetFullHostName();

        var osVersion = Environment.OSVersion.Version;

        request.Request = new LicenseCheckLicenseJson_v2 {
                                                             LicenseKey = license
                                                                         .LicenseNumber
                                                                         .ToString(),

                                                             ClientVersion = clientVersion,
                                                             ComputerName = computerName,
                                                             DBSize = dbSize,
                                                             IPAddress = ipAddresses,
                                                             WindowsVersion = osVersion.ToString(),
                                                             WindowsIsServer = Obvilin.Common.WindowsVersion.IsServer,
                                                             WindowsIs64Bit = Environment.Is64BitOperatingSystem
                                                         };

        CheckLicenseResult_v3 result;

        try
        {
            Action<string> log = message => wLog2.Log(message, 4);

            // Null delays when not polling let the retry policy choose its own schedule.
            TimeSpan[] delays = usePollingDelays ? BackendClient.RetryPolicy.GetPollingRetryDelays() : null;

            // Blocking on Result turns a final failure into an exception caught below, so
            // timeouts, network errors and faulted tasks all become NoContactWithServer.
            result = BackendClient.RetryPolicy.RetryWithBackoff<CheckLicenseResult_v3>(
                         request.CreateCheckLicenseTask,
                         log,
                         delays,
                         null)
                     .Result;
        }
        catch (Exception exception)
        {
            RecordFailedCheck(context, license, StringResolver.GetString(2036242248));

            wLog2.Log(
                StringResolver.GetString(2036242295) + exception,
                4);

            return LicenseStatus.NoContactWithServer;
        }

        // These steps run for any server answer, even a failing one, so the host, the update
        // checker, LastCheck and the reseller fields always reflect the latest contact.
        _host.SetLicenseNumber(license.LicenseNumber);

        if (_host.GetUpdateChecker() != null)
        {
            _host.GetUpdateChecker().SetLatestVersion(result.CurrentVersion);
        }

        // LastCheck holds local time here, while RecordFailedCheck stores UTC.
        license.LastCheck = DateTime.Now;
        license.LastStatus = result.LicenseStatus.ToString();

        license.Check = license.CalculateLatestVersionHash();

        license.ResellerName = result.ResellerName;
        license.ResellerCode = result.ResellerCode;
        license.ResellerLicenseLink = result.ResellerLicenseLink;

        if (result.ResultStatus == PlainStatus.Success)
        {
            // Only a row created by ReplaceLicense is attached here, and only once the server has
            // answered with Success.
            if (isNewLicense)
            {
                context.Licenses.Add(license);
            }

            var shouldSave = false;

            // Usable means the account is OK and the license is either OK or in its grace period.
            // Any other combination clears the row's entitlement fields and all licensed hosts.
            if (result.AccountStatus == AccountStatus_v1.AccountIsOK
                && (result.LicenseStatus == LicenseStatus_v1.LicenseIsOK
                    || result.LicenseStatus == LicenseStatus_v1.LicenseGracePeriod))
            {
                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    string.Format(StringResolver.GetString(2036242332)),
                    5);

                license.LicenseExpirationDate = result.LicenseExpirationDate;
                license.NextLicenseChangeDate = result.NextLicenseChangeDate;
                // Clearing LastFailedCheck ends any offline grace run, so a later outage starts a
                // new grace window from its own first failure.
                license.LastFailedCheck = null;
                license.AllowedLicenses = result.MaxUsableLicenses;
                license.UsedLicenses = result.UsedLicenses;
                license.LicensedTo = result.LicensedTo;
                license.DataIsMasked = result.MaskData;
                license.CurrentVersion = result.CurrentVersion;

                // Recomputed after all copied fields are set, so the saved Check matches the
                // values LoadCurrentLicense will read back.
                license.Check = license.CalculateLatestVersionHash();

                AuditHash(license);

                shouldSave = true;
            }
            else
            {
                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    string.Format(StringResolver.GetString(2036242381)),
                    5);

                license.LicenseExpirationDate = null;
                license.NextLicenseChangeDate = null;
                license.CurrentVersion = string.Empty;
                license.LicensedTo = string.Empty;
                license.DataIsMasked = false;

                license.Check = license.CalculateLatestVersionHash();

                foreach (var host in context.LicensedHosts.ToArray())
                {
                    context.LicensedHosts.Remove(host);
                }

                AuditHash(license);

                context.SaveChanges();

                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    string.Format(StringResolver.GetString(2036240400)),
                    5);

                return LicenseStatus.InvalidLicense;
            }

            // The host table is rebuilt from scratch on each successful check, so hosts that the
            // server no longer lists disappear.
            foreach (var host in context.LicensedHosts.ToArray())
            {
                context.LicensedHosts.Remove(host);
            }

            // Every host from CurrentlyUsedLicenses is flagged as another machine, then
            // result.ThisHost is appended with the flag set. With two other hosts in the answer,
            // three rows are written and only the last has ThisHost true.
            foreach (
                var entry in result.CurrentlyUsedLicenses.Select(
                    usedHost => Tuple.Create(usedHost, false))
                              .Concat(
                                  new[]
                                      {
                                          Tuple.Create(result.ThisHost, true)
                                      }))
            {
                var hostInfo = entry.Item1;

                var isThisHost = entry.Item2;

                var created = new Obvilin.Client.LocalDatabase.LicensedHost();
                created.LicensedHostID = Guid.NewGuid();
                created.LicenseTokenCheckoutUntil = hostInfo.LicenseTokenCheckoutUntil;
                created.Hostname = hostInfo.HostName;
                created.LastSeen = hostInfo.LastSeen;
                created.LastStatus = hostInfo.LastStatus;
                created.Version = hostInfo.Version;
                created.LastIPAddress = hostInfo.LastIPAddress;
                created.ThisHost = isThisHost;

                Obvilin.Client.LocalDatabase.LicensedHost licensedHost = created;

                context.LicensedHosts.Add(licensedHost);
            }

            if (shouldSave)
            {
                context.SaveChanges();

                wLog2.LogIfSection(
                    StringResolver.GetString(2036256185),
                    string.Format(StringResolver.GetString(2036240400)),
                    5);
            }

            // New licenses skip the global blacklist update; only regular checks refresh it.
            if (!isNewLicense)
            {
                _host.GetGlobalBlacklist()
                     .UpdateBlacklist(result.GlobalBlacklist.ToArray());
            }
        }
        else
        {
            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036240436) + result.ResultStatus),
                5);

            RecordFailedCheck(context,
                              license,
                              StringResolver.GetString(2036240497) + result.ResultStatus);

            return LicenseStatus.InvalidLicense;
        }

        // Reached only after a usable answer has been saved, so LicenseExpirationDate has just
        // been copied from the server.
        return IsLicenseCurrent(license)
                   ? LicenseStatus.ValidLicense
                   : LicenseStatus.LicenseExpired;
    }

    /// <summary>
    /// Decides whether the expiration date is still in the future and notifies about expiry or an
    /// imminent end. A date on or before today counts as expired: a license ending on the 10th is
    /// expired on the 10th itself. If the end is less than FiveDayInterval away, a warning is sent
    /// but the method still returns true; for example, on the 7th with a five-day interval, the 3
    /// days left trigger it.
    /// </summary>
    private bool IsLicenseCurrent(License license)
    {
        if (license == null)
        {
            var message = string.Format(AppStatus.MessageText8, StringResolver.GetString(2036240525));
            NotifyLicenseInfo(message);
            EventLogWriter.WriteEventLog(message, EventLogEntryType.Error, AppStatus.MessageCode9);
            return false;
        }

        var now = DateTime.Now;

        if (now.Date >= license.LicenseExpirationDate.Value.Date)
        {
            var message = string.Format(
                AppStatus.MessageText4,
                license.LicenseExpirationDate.Value.ToShortDateString());

            NotifyLicenseInfo(message);
            EventLogWriter.WriteEventLog(message, EventLogEntryType.Warning, AppStatus.MessageCode5);

            // The pause gives the notification time to go out before a caller such as
            // RunPeriodicCheck stops the service.
            Thread.Sleep(2000);

            return false;
        }

        if (license.LicenseExpirationDate.Value.Date - now.Date
            < AppStatus.FiveDayInterval)
        {
            var message = string.Format(
                AppStatus.MessageText5,
                license.LicenseExpirationDate.Value.ToShortDateString());

            wLog2.Log(message, 1);

            NotifyLicenseInfo(message);
            EventLogWriter.WriteEventLog(message, EventLogEntryType.Warning, AppStatus.MessageCode6);
        }

        return true;
    }

    /// <summary>
    /// Classifies the stored license as NoInformation, Valid or Invalid and keeps the host's
    /// license number in sync with that row. Tracked License entities are reloaded first, so values
    /// changed in memory earlier in the same context are replaced with database values before the
    /// count and consistency checks. Anything other than exactly one row counts as NoInformation.
    /// </summary>
    internal Tuple<LicenseState, License> LoadCurrentLicense(ObvilinLocalDBContext context)
    {
        var reloaded = 0;

        foreach (var entry in context.ChangeTracker.Entries<License>())
        {
            entry.Reload();
            reloaded++;
        }

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            string.Format(StringResolver.GetString(2036240546), reloaded),
            5);

        var licenses = context.Licenses.ToArray();

        if (licenses.Length != 1)
        {
            _host.SetLicenseNumber(null);

            return new Tuple<LicenseState, License>(LicenseState.NoInformation, null);
        }

        var license = licenses.First();

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            StringResolver.GetString(2036240622),
            5);

        AuditHash(license);

        // Older rows have their check times converted before the consistency test. These changes
        // stay in memory unless a later save on the same context writes them.
        if (license.IsOfOlderGeneration())
        {
            ConvertDatesToUtc(license);
        }

        if (license.IsConsistent())
        {
            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                StringResolver.GetString(2036240676),
                5);

            _host.SetLicenseNumber(license.LicenseNumber);

            return new Tuple<LicenseState, License>(LicenseState.Valid, license);
        }

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            StringResolver.GetString(2036240725),
            5);

        // The SaveChanges here persists the marker status and also any date conversions made
        // above.
        license.LastStatus = StringResolver.GetString(2036240771);
        context.SaveChanges();

        _host.SetLicenseNumber(license.LicenseNumber);

        return new Tuple<LicenseState, License>(LicenseState.Invalid, license);
    }

    /// <summary>
    /// Brings an older-generation row up to date on demand: it reloads tracked rows, converts its
    /// stored check times to UTC, then runs a polling server check. That check rewrites Check with
    /// CalculateLatestVersionHash and saves when the server accepts the license. Zero or several
    /// rows, or a row that is already current, leave everything unchanged.
    /// </summary>
    internal void RefreshAndUpgradeLicense(ObvilinLocalDBContext context)
    {
        var reloaded = 0;

        foreach (var entry in context.ChangeTracker.Entries<License>())
        {
            entry.Reload();
            reloaded++;
        }

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            string.Format(StringResolver.GetString(2036240816), reloaded),
            5);

        var licenses = context.Licenses.ToArray();

        if (licenses.Length != 1)
        {
            return;
        }

        var license = licenses.First();

        wLog2.LogIfSection(
            StringResolver.GetString(2036256185),
            StringResolver.GetString(2036240917),
            5);

        AuditHash(license);

        if (license.IsOfOlderGeneration())
        {
            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                StringResolver.GetString(2036240984),
                5);

            ConvertDatesToUtc(license);

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                StringResolver.GetString(2036241058),
                5);

            var usePollingDelays = true;

            var result = CheckLicenseWithServer(context, license, false, usePollingDelays);

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036241128), result),
                5);
        }
    }

    /// <summary>
    /// Applies only to rows whose hash generation is Version0. ToUniversalTime treats an
    /// unspecified DateTime kind as local, so with a UTC+2 local zone a stored 12:00 becomes 10:00.
    /// Null dates are skipped.
    /// </summary>
    private void ConvertDatesToUtc(License license)
    {
        if (license.GetUsedHashGeneration()
            != License.HashGeneration.Version0)
        {
            return;
        }

        if (license.LastCheck.HasValue)
        {
            var previous = license.LastCheck;

            license.LastCheck = previous.Value.ToUniversalTime();

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036241203), previous.Value, license.LastCheck.Value),
                5);
        }

        if (license.LastFailedCheck.HasValue)
        {
            var previous = license.LastFailedCheck;

            license.LastFailedCheck =
                license.LastFailedCheck.Value.ToUniversalTime();

            wLog2.LogIfSection(
                StringResolver.GetString(2036256185),
                string.Format(StringResolver.GetString(2036241334), previous.Value, license.LastFailedCheck.Value),
                5);
        }
    }

    /// <summary>
    /// Sets the due time and the period together, so the next tick comes one full interval from now
    /// and repeats at that pace.
    /// </summary>
    private static void ChangeTimerInterval(TimeSpan interval) => s_timer.Change(interval, interval);

    private static void LogWarning(string message) =>
        wLog2.Log(message, 4);

    /// <summary>
    /// Fault continuation for blacklist reports. Handle with a predicate that always returns true
    /// marks every inner exception as handled and does not rethrow.
    /// </summary>
    private static void ObserveFault(Task<ReportBlockResult_v2> task)
    {
        if (task.Exception == null)
        {
            return;
        }

        var exception = task.Exception;

        exception.Handle(inner => true);
    }

    /// <summary>
    /// Carries the request and a back reference, so that CreateCheckLicenseTask can be passed as a
    /// parameterless delegate that the retry policy calls for each attempt. The server address is
    /// read on every attempt.
    /// </summary>
    private sealed class LicenseCheckRequest
    {
        public LicenseCheckLicenseJson_v2 Request;
        public IpFilter Owner;

        public Task<CheckLicenseResult_v3> CreateCheckLicenseTask() =>
            BackendClient.LicenseApi
                         .CheckLicenseV3(Owner._host.GetBackendSettings()
                                              .GetServerAddress(),
                                         Request);
    }

    /// <summary>
    /// Per-address state for one blacklist report. It supplies the send delegate, the error logger
    /// and the success continuation that the retry and task calls in ReportBlockedAddresses need.
    /// </summary>
    private sealed class BlacklistReporter
    {
        public string IpAddress;
        public BlacklistReportJson_v2 Report;
        public IpFilter Owner;

        public void LogReportError(AggregateException exception) =>
            wLog2.Log(
                string.Format(StringResolver.GetString(2036246968), IpAddress, exception),
                4);

        public Task<ReportBlockResult_v2> SendBlacklistReport() =>
            BackendClient.BlacklistApi.ReportBlockV2(Owner._host.GetBackendSettings()
                                                          .GetServerAddress(),
                                                     Report);

        /// <summary>
        /// Runs only after a successful send, so task.Result is available. It replaces the host's
        /// global blacklist with the returned one and caches the returned location under this
        /// address.
        /// </summary>
        public void ProcessReportResult(Task<ReportBlockResult_v2> task)
        {
            Owner._host.GetGlobalBlacklist().UpdateBlacklist(task.Result.GlobalBlacklist.ToArray());

            Owner._host.GetGeoLocationCache()
                 .StoreLocation(task.Result.GeographicLocation, IpAddress);
        }
    }

    /// <summary>
    /// Deferred failure action for ValidateLicense. Notify replaces any earlier Text with
    /// AppStatus.MessageText3 before sending the notification and writing the error event.
    /// </summary>
    private sealed class FailureNotifier
    {
        public string Text;
        public IpFilter Owner;

        public void Notify()
        {
            Text = AppStatus.MessageText3;
            Owner.NotifyLicenseInfo(Text);
            EventLogWriter.WriteEventLog(Text, EventLogEntryType.Error, AppStatus.MessageCode4);
        }
    }
}
