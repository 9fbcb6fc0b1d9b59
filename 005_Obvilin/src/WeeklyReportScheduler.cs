/*
 * Builds daily and weekly e-mail reports of blocked IP addresses from the block database and
 * queues them with the SMTP sender. For every listed address it looks up a host name and an owner.
 * A one-shot timer calls CheckPeriodicReport, which runs at most once per calendar day. It asks
 * GetReportPlan which period is due, using dates stored in the client session, builds each report,
 * and writes the plan date back after queueing the report. Report text and the CSV attachment
 * first hold per-address placeholder tokens. HostLookupCache collects the addresses while the
 * summaries are written and resolves them in background tasks, and the placeholders are filled
 * only after GetResults has waited for every lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MimeKit;

/// <summary>Builds and sends the periodic e-mail reports of blocked addresses.</summary>
internal sealed partial class WeeklyReportScheduler
{
    private readonly SmtpReportSender sender;
    private readonly INameResolver nameResolver;
    private readonly ArvWrapper arvWrapper;
    /// <summary>
    /// Session settings come from here: the two report addresses and the two last-sent dates that
    /// GetReportPlan reads and CheckPeriodicReport writes back.
    /// </summary>
    private readonly ClientStateDatabase clientState;
    /// <summary>
    /// Source of the stored blocks, which BuildEventSummary queries once per period with UTC
    /// bounds.
    /// </summary>
    private readonly BlockDatabase blockDatabase;
    private readonly ILogger<WeeklyReportScheduler> logger;

    /// <summary>PeriodicCheckInterval</summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(5);

    /// <summary>RetryPeriod</summary>
    private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(25);
    /// <summary>
    /// The constructor creates this without a due time. Each later arming is one-shot with an
    /// infinite period, so the next check is timed only when the current one re-arms it.
    /// </summary>
    private readonly Timer timer;
    private readonly CancellationToken cancellationToken;
    /// <summary>
    /// Local midnight of the day the last check ran. Comparing it with DateTime.Today lets the
    /// report work run at most once per day, and MinValue makes the first check after start always
    /// run.
    /// </summary>
    private DateTime lastRunDate = DateTime.MinValue;

    /// <summary>Creates the report scheduler.</summary>
    /// <param name="osInfo">osInfo</param>
    /// <param name="serviceManager">serviceManager</param>
    /// <param name="serviceInfoCache">serviceInfoCache</param>
    /// <param name="settings">settings</param>
    /// <param name="fileCache">fileCache</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <param name="logger">logger</param>
    public WeeklyReportScheduler(SmtpReportSender osInfo, INameResolver serviceManager, ArvWrapper serviceInfoCache, ClientStateDatabase
        settings, BlockDatabase fileCache, CancellationToken cancellationToken, ILogger<WeeklyReportScheduler>
        logger)
    {
        sender = osInfo;
        nameResolver = serviceManager;
        arvWrapper = serviceInfoCache;
        clientState = settings;
        blockDatabase = fileCache;
        this.logger = logger;
        // The single-argument Timer constructor leaves the timer disabled, so no check runs until
        // ScheduleSoon arms it. After that, each check re-arms the timer itself.
        this.timer = new Timer(OnTimer);
        // The timer must exist before this call, because Register runs StopTimer at once on this
        // thread if the token is already cancelled. Later cancellation disarms the timer the same
        // way.
        cancellationToken.Register(StopTimer);
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Check whether it is time to send a periodic report, and send the report if it
    /// is.
    /// </summary>
    private void OnTimer(object state)
    {
        // The timer's state argument is not used. CheckPeriodicReport only starts a task and
        // returns, so the timer thread is not held while reports are built.
        CheckPeriodicReport();
    }

    /// <summary>
    /// Builds and sends the periodic reports once a day, then schedules the next check.
    /// </summary>
    private void CheckPeriodicReport()
    {
        // The work runs on the thread pool. Because the regular re-arm happens at the end of this
        // task, the next five-minute check is timed from when this one finished.
        Task.Run(() =>
        {
            try
            {
                // Holds DateTime.Today, today's local midnight. Once lastRunDate equals it, every
                // further check that day skips straight to re-arming the timer.
                DateTime tomorrowAtMidnight = DateTime.Today;
                if (lastRunDate != tomorrowAtMidnight)
                {
                    this.logger.LogInformation("Starting periodic monitoring report...");
                    // The day is marked as done before anything is built. If building or queueing
                    // throws, the catch below logs it, and no new attempt is made until the first
                    // check of the next day.
                    this.lastRunDate = tomorrowAtMidnight;

                    this.logger.LogInformation("Determine new weekly report items...");
                    // Null arguments mean an automatic run with no explicit recipient and no
                    // period option, so GetReportPlan decides from the stored last-sent date
                    // whether a day is due.
                    ReportMessage? fromWeeklyItem = this.BuildDailyReport(null, null);
                    this.logger.LogInformation(
                        "Found {nr} new weekly report item{p}.",
                        fromWeeklyItem == null,
                        fromWeeklyItem == null ? "no" : fromWeeklyItem.GetMessage() == null ? "one" : fromWeeklyItem.GetMessage().GetSubject());

                    // On the very first automatic run this may return an item whose message is
                    // null, carrying only the current week's Monday so that the date can be stored
                    // below.
                    ReportMessage? filingIndexItem = this.BuildWeeklyReport(null, null);
                    this.logger.LogInformation(
                        "Found {nr} new filing index item{p}.",
                        filingIndexItem == null,
                        filingIndexItem == null ? "no" : filingIndexItem.GetMessage() == null ? "one" : filingIndexItem.GetMessage().GetSubject());

                    // Nothing is due, so the timer is re-armed and the task ends here. The return
                    // also skips the ScheduleCheck at the end of the lambda.
                    if (fromWeeklyItem == null && filingIndexItem == null)
                    {
                        this.ScheduleCheck(isEarlyCheckRequested: false);
                        return;
                    }

                    if (fromWeeklyItem != null)
                    {
                        this.SendReport(fromWeeklyItem);
                        // The daily plan date is today. Storing it makes GetReportPlan return null
                        // for the rest of today, and a plan covering yesterday from tomorrow on.
                        this.clientState.GetSession().SetDateSetting30(fromWeeklyItem.GetReportDate());
                    }

                    if (filingIndexItem != null)
                    {
                        this.SendReport(filingIndexItem);
                        // For a first-run weekly item, SendReport queues nothing because its
                        // message is null, but its Monday is still stored. The first real weekly
                        // report therefore follows on the next Monday.
                        this.clientState.GetSession().SetDateSetting31(filingIndexItem.GetReportDate());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so the ScheduleCheck below still runs. An
                // exception leaving the task would skip the re-arm and stop all further checks.
                this.logger.LogError(ex, "Error sending monitoring report.");
            }

            this.ScheduleCheck(isEarlyCheckRequested: false);
        });
    }

    internal void SendReport(ReportMessage report)
    {
        // Items without a message, such as the first weekly placeholder, are skipped without
        // error.
        NotificationMessage sendMail = report.GetMessage();
        if (sendMail != null)
        {
            // Manual requests carry their own recipient, and the message is queued only to that
            // address. Automatic reports have none and go through QueueReport instead.
            string? attachment = report.GetRecipient();
            if (attachment != null)
            {
                this.sender.QueueToAddresses(sendMail, attachment);
            }
            else
            {
                this.sender.QueueReport(sendMail);
            }
        }
    }

    /// <summary>Schedules a new attempt at sending the periodic report.</summary>
    public void ScheduleSoon()
    {
        // Arms the timer for a check 25 seconds from now. If today's check already ran, that check
        // does nothing but re-arm the timer for five minutes.
        this.ScheduleCheck(isEarlyCheckRequested: true);
    }

    private void ScheduleCheck(bool isEarlyCheckRequested)
    {
        // Timer.Change replaces any pending due time, so a retry request also replaces a
        // five-minute check that is already armed.
        if (isEarlyCheckRequested)
        {
            this.timer.Change(RetryInterval, Timeout.InfiniteTimeSpan);
        }
        else
        {
            this.timer.Change(CheckInterval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>GetWeekStart</summary>
    /// <param name="date">date</param>
    /// <returns>Monday start of current week.</returns>
    private static DateTime GetWeekStart(DateTime date)
    {
        // The time of day is dropped first, so the result is always a midnight.
        DateTime todayAtMidnight = date.Date;
        // Weeks start on Monday. DayOfWeek counts Sunday as 0, so Sunday goes back six days, and
        // other days go back DayOfWeek minus one: a Wednesday (3) goes back two days.
        DateTime mondayInCurrentWeek = todayAtMidnight.DayOfWeek switch
        {
            DayOfWeek.Sunday => todayAtMidnight.AddDays(-6),
            DayOfWeek.Monday => todayAtMidnight,
            _ => todayAtMidnight.AddDays(-((int)todayAtMidnight.DayOfWeek - 1))
        };

        return mondayInCurrentWeek;
    }

    /// <summary>Validate and determine email-address.</summary>
    /// <param name="emailAddress">Configuration input.</param>
    /// <returns>The address, or null if it is not valid.</returns>
    private static string? ValidateEmailAddress(string? emailAddress)
    {
        // Null, or text that TryParseAddressList rejects, gives null. Accepted text is returned
        // exactly as passed in, not in a parsed form.
        if (emailAddress == null || !TryParseAddressList(emailAddress, out InternetAddressList _))
        {
            return null;
        }

        return emailAddress;
    }

    /// <summary>
    /// Determines the dates of the period to report and the primary recipient.
    /// </summary>
    /// <param name="settings">settings</param>
    /// <param name="period">period</param>
    /// <param name="markLastReported">Mark.</param>
    /// <param name="option">
    /// If set, selects which period the report covers.
    /// </param>
    /// <returns>Period and recipient, or null if no eligible periods found.</returns>
    private ReportPlan? GetReportPlan(SettingsStore settings, PlanPeriod period, bool markLastReported, PlanOption? option)
    {
        // Settings 28 and 30 are the daily report's address and last-sent date; 29 and 31 are the
        // weekly report's. CheckPeriodicReport writes 30 and 31 after queueing.
        string? wr_email_addr = settings.GetTextSetting28();
        DateTime? wr_last_sent = settings.GetDateSetting30();
        string? ind_email_addr = settings.GetTextSetting29();
        DateTime? ind_last_sent = settings.GetDateSetting31();
        // Local date at midnight. Every period below is counted from it.
        DateTime today = DateTime.Today;

        switch (period)
        {
            case PlanPeriod.Day:
                {
                    // The recipient is null when the setting is missing or fails validation. The
                    // plan still carries it either way.
                    string? primaryRecipient = wr_email_addr == null ? null : ValidateEmailAddress(wr_email_addr);

                    // Manual runs ignore the stored date. They cover today, or yesterday when
                    // PreviousPeriod is requested, and the plan is dated today in both cases.
                    if (markLastReported)
                    {
                        if (option.HasValue && option.Value == PlanOption.PreviousPeriod)
                        {
                            return new(today, primaryRecipient, today.AddDays(-1));
                        }

                        return new(today, primaryRecipient, today);
                    }

                    // If we get to here we max want to display yesterday's data.
                    if (wr_last_sent is DateTime { Date: { } wr_last_sent_date })
                    {
                        // Return the data of yesterday so that we have all data of yesterday.
                        DateTime nextSendDay = wr_last_sent_date.AddDays(1);
                        DateTime oneDayBefore = today.AddDays(-1);
                        // Example: with a last-sent date of the 10th, nextSendDay is the 11th. A
                        // check on the 10th returns null, and a check on the 11th returns a plan
                        // for the 10th only, dated the 11th.
                        return today < nextSendDay ? null : new(today, primaryRecipient, oneDayBefore);
                    }

                    // Nothing stored yet, so the first automatic daily report covers today so far.
                    // Storing today's date afterwards starts the day-by-day cycle.
                    return new(today, primaryRecipient, today);
                }
            case PlanPeriod.Week:
                {
                    // The weekly report uses its own address setting, validated the same way as
                    // the daily one.
                    string? recipient = ind_email_addr == null ? null : ValidateEmailAddress(ind_email_addr);

                    DateTime? lastSentDate = null;
                    // Manual runs leave lastSentDate null, and they return before it is read.
                    if (!markLastReported)
                    {
                        lastSentDate = ind_last_sent is DateTime { Date: { } tmp }
                            ? tmp
                            : (DateTime?)null;
                    }

                    // Example: on Wednesday the 17th, monday is the 15th and previousMonday the
                    // 8th, so the default period runs from the 8th to the 14th. CurrentPeriod
                    // moves it to the 15th through the 21st, which includes days still ahead.
                    DateTime monday = GetWeekStart(today);
                    DateTime previousMonday = monday.AddDays(-7);

                    // Include a whole week (Monday --> Sunday) of filings.
                    DateTime beginOfWeek = previousMonday;
                    if (option.HasValue && option.Value == PlanOption.CurrentPeriod)
                    {
                        beginOfWeek = monday;
                    }

                    // Always seven consecutive days starting at beginOfWeek. ReportPlan sorts
                    // them, so the first entry is the Monday and the last the Sunday.
                    List<DateTime> dates = new();
                    for (int i = 0; i < 7; ++i)
                    {
                        dates.Add(beginOfWeek.AddDays(i));
                    }

                    if (markLastReported)
                    {
                        // Manual requests always get a plan, dated with this week's Monday.
                        return new(monday, recipient, dates.ToArray());
                    }

                    // If the notification date is before the week start we know it needs to
                    // be resent.
                    if (lastSentDate is { } actualPreviousMonday && actualPreviousMonday <= previousMonday)
                    {
                        // A stored date on or before the previous Monday means last week is still
                        // unreported. The stored value is a plan date, this week's Monday, so in
                        // the example a stored 15th fails this test until the Monday of the 22nd,
                        // when previousMonday becomes the 15th.
                        return new(monday, recipient, dates.ToArray());
                    }

                    // First report
                    if (!lastSentDate.HasValue)
                    {
                        // No stored date means a plan without days. BuildWeeklyReport turns it
                        // into a message-less item whose Monday is stored without anything being
                        // sent.
                        return new(monday, recipient, null);
                    }

                    // The stored date falls after the previous Monday, so this week has already
                    // been handled.
                    return null;
                }

            default:
                // Only Day and Week are handled; any other value is rejected here.
                throw new ArgumentOutOfRangeException(nameof(period));
        }
    }

    /// <summary>BuildPeriodicReportDayBody</summary>
    /// <param name="date">day</param>
    /// <param name="resolver">resolver</param>
    /// <param name="csvBuilder">
    /// CSV-file-content-building-helper, or null if not applicable.
    /// </param>
    /// <returns>Report.</returns>
    private string BuildDayReport(DateTime date, HostLookupCache resolver, ReportAttachment? csvBuilder)
    {
        DateTime day = date.Date;
        // One local day, from midnight up to the next midnight, with the end exclusive. The hourly
        // table is always included.
        DateTime dayEnd = day.AddDays(1);
        return this.BuildEventSummary(day, dayEnd, csvBuilder, resolver, true);
    }

    /// <summary>Builds the daily report.</summary>
    /// <param name="recipient">Recipient of a manually requested report, or null.</param>
    /// <param name="option">option</param>
    /// <returns>Report, null if no new report is to be generated.</returns>
    public ReportMessage? BuildDailyReport(string? recipient, PlanOption? option) {
        // A recipient marks a manual request, which also makes GetReportPlan ignore the stored
        // last-sent date.
        bool manuallyCalled = recipient != null;
        ReportPlan? range = this.GetReportPlan(
            clientState.GetSession(),
            PlanPeriod.Day,
            manuallyCalled,
            option);
        // With no plan, or a plan without days, there is nothing to report, and both branches
        // below return null whether or not the request was manual.
        bool noDates = range == null || !range.GetDates().Any();
        if (noDates && !manuallyCalled)
        {
            return null;
        }

        if (manuallyCalled && noDates)
        {
            return null;
        }

        // Automatic reports are built only when the sender has recipients for
        // ReportKind.WeeklyReport. Manual ones skip this test because they carry their own
        // address.
        bool weekHasPassed = this.sender.HasRecipients(ReportKind.WeeklyReport);
        if (!manuallyCalled && !weekHasPassed)
        {
            return null;
        }

        // Resolver.
        HostLookupCache resolver = new(this.nameResolver, this.arvWrapper);

        // Now build the body
        var day = range!.GetDates().First();
        string ln = Environment.NewLine;
        // One date text, in a format from StringTable, is used for the body, the subject and the
        // CSV file name.
        string dayString = day.ToString(StringTable.GetPropertyName(-1584656870));
        ReportAttachment csvBuilder = new(StringTable.GetPropertyName(-1584625191) + dayString + ".csv");
        // Writing the summary enqueues each reported address with the resolver and adds a CSV row
        // per address, so lookups run while the rest of the body is assembled.
        string report = this.BuildDayReport(day, resolver, csvBuilder);
        // Body layout: a StringTable heading with the date, a blank line, the day summary, a blank
        // line and the footer. Placeholders inside are replaced next.
        string body = StringTable.GetPropertyName(-1584625225) + dayString + ln + ln + report + ln + ln + this.BuildFooter();

        // Now resolve any potential hostnames in the body.
        body = WeeklyReportScheduler.ResolveHostnames(resolver, body);

        // The resolver's results are already cached by the hostname step. If the summary added no
        // CSV rows, Render returns empty text and no attachment is made.
        MimePart? attachment = this.BuildAttachment(csvBuilder, resolver);
        // The StringTable format receives the local host name as its first argument and the date
        // text as its second.
        string subject = string.Format(
            StringTable.GetPropertyName(-1584625279),
            WeeklyReportScheduler.GetLocalHostName(),
            dayString);
        // The ReportMessage constructor renders the CSV again from the cached results.
        // range.GetDate() is today, the value CheckPeriodicReport stores after queueing.
        return new(new(
                ReportKind.WeeklyReport,
                subject,
                body,
                attachment),
                recipient,
                range.GetDate(),
                csvBuilder,
                resolver);
    }

    /// <summary>Builds the weekly report.</summary>
    /// <param name="recipient">Recipient of a manually requested report, or null.</param>
    /// <param name="option">option</param>
    /// <returns>Report, null if no new report is to be generated.</returns>
    public ReportMessage? BuildWeeklyReport(string? recipient, PlanOption? option) {
        // Same decision steps as BuildDailyReport, but for the weekly period.
        bool manuallyCalled = recipient != null;
        ReportPlan? range = this.GetReportPlan(
            this.clientState.GetSession(),
            PlanPeriod.Week,
            manuallyCalled,
            option);
        // A plan without days comes only from the first automatic weekly run. It yields an item
        // with no message, so nothing is queued, but its Monday is stored.
        if (range is { } && (range.GetDates() == null || range.GetDates().Length == 0))
        {
            // With a null ReportAttachment, the constructor leaves the attachment name and content
            // null and never touches the resolver.
            var firstReport = new ReportMessage(null!, null, range.GetDate(), null!, null!);
            return firstReport;
        }

        bool noDates = range == null || !range.GetDates().Any();
        if (noDates && !manuallyCalled)
        {
            return null;
        }

        if (manuallyCalled && noDates)
        {
            return null;
        }

        // Automatic weekly reports also require recipients for ReportKind.WeeklyReport.
        bool weekHasPassed = this.sender.HasRecipients(ReportKind.WeeklyReport);
        if (!manuallyCalled && !weekHasPassed)
        {
            return null;
        }

        // Resolver.
        HostLookupCache resolver = new(this.nameResolver, this.arvWrapper);

        // Now build the body
        var range2 = range!.GetDates();
        string ln = Environment.NewLine;
        // One section per day of the plan, each with its own summary and hourly table. No CSV
        // builder is passed, so these add no rows, but they do enqueue their addresses.
        string[] aggregatedReport = range2.Select(day => string.Concat(
            StringTable.GetPropertyName(-1584621884),
            day.ToString(StringTable.GetPropertyName(-1584656870)),
            StringTable.GetPropertyName(-1584621857),
            ln,
            this.BuildDayReport(day, resolver, null))).ToArray();

        // The first and last plan days in the StringTable date format, joined by a hyphen. The
        // same text is used in the body heading and the subject.
        string dateRange = $"{range2.First().ToString(StringTable.GetPropertyName(-1584656870))}-{range2.Last().ToString(StringTable.GetPropertyName(-1584656870))}";
        // The attachment name is built from StringTable pieces around the first and last day,
        // ending in .csv.
        string subjectRange = StringTable.GetPropertyName(-1584625282) + range2.First().ToString(StringTable.GetPropertyName(-1584656870)) + StringTable.GetPropertyName(-1584590689) + range2.Last().ToString(StringTable.GetPropertyName(-1584656870)) + ".csv";
        var firstDay = range2.First();
        var lastDay = range2.Last();
        ReportAttachment csvBuilder = new(subjectRange);
        // The totals cover the whole period in one query, from the first day's midnight to the
        // midnight after the last day. Only this pass fills the CSV, so each address appears once
        // with its count for the whole week.
        string totalReportPart = StringTable.GetPropertyName(-1584625342) + ln + this.BuildEventSummary(firstDay, lastDay.AddDays(1), csvBuilder, resolver, true);
        // The weekly total comes before the per-day sections, and the footer closes the body.
        string body = StringTable.GetPropertyName(-1584625372) + dateRange + ln + ln + totalReportPart + ln + string.Join(ln, aggregatedReport) + ln + ln + this.BuildFooter();

        // Now resolve any potential hostnames in the body.
        body = WeeklyReportScheduler.ResolveHostnames(resolver, body);

        // Rendering waits on the same resolver, whose results were already filled while the
        // hostnames in the body were replaced.
        MimePart? attachment = this.BuildAttachment(csvBuilder, resolver);
        string subject
        = string.Format(
            StringTable.GetPropertyName(-1584625395),
            WeeklyReportScheduler.GetLocalHostName(),
            dateRange);
        // The plan date, this week's Monday, travels with the message so CheckPeriodicReport can
        // store it as the weekly last-sent date.
        return new(new(
                ReportKind.WeeklyReport,
                subject,
                body,
                attachment),
                recipient,
                range.GetDate(),
                csvBuilder,
                resolver);
    }

    /// <summary>BuildAttachment</summary>
    /// <param name="csvBuilder"></param>
    /// <param name="resolver"></param>
    /// <returns>AttachmentPartOrNull</returns>
    private MimePart? BuildAttachment(ReportAttachment csvBuilder, WeeklyReportScheduler.HostLookupCache resolver)
    {
        string csv = csvBuilder.GetFileName();
        // Render blocks until every queued lookup has finished, then fills the placeholders.
        string t = csvBuilder.Render(resolver);
        // No attachment is made when the file name is null or the rendered text is empty, which
        // happens when no row was ever added.
        if (csv != null && !string.IsNullOrEmpty(t))
        {
            // The content type string comes from StringTable.
            MimePart attachment = new(StringTable.GetPropertyName(-1584625435));
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the attachment holds the bare
            // UTF-8 CSV text.
            MemoryStream memoryStream = new(Encoding.UTF8.GetBytes(t));
            attachment.Content = new MimeContent(memoryStream, ContentEncoding.Default);
            attachment.FileName = csv;
            attachment.ContentDisposition = new(MimeKit.ContentDisposition.Attachment);
            // Base64 transfer encoding carries the bytes unchanged regardless of their characters
            // or line lengths.
            attachment.ContentTransferEncoding = ContentEncoding.Base64;
            return attachment;
        }

        return null;
    }

    /// <summary>ResolveHostnames</summary>
    /// <param name="resolver"></param>
    /// <param name="text"></param>
    /// <returns>Body with hostnames resolved.</returns>
    private static string ResolveHostnames(WeeklyReportScheduler.HostLookupCache resolver, string text)
    {
        string body = text;
        // GetResults waits for every lookup queued by the summaries, so all placeholders written
        // so far can be filled in one pass.
        foreach (KeyValuePair<IPAddress, (IPHostEntry? hostEntry, WeeklyReportScheduler.NetworkOwner service)> result in resolver.GetResults())
        {
            // Placeholders are rebuilt here from IPAddress.ToString(), so a placeholder is
            // replaced only where the summary wrote the same address text.
            string ip = result.Key.ToString();
            (_, WeeklyReportScheduler.NetworkOwner data) = result.Value;
            (IPHostEntry? entry, _) = result.Value;
            // A failed reverse lookup was stored as null and leaves the host-name placeholder
            // empty.
            string hostname = entry == null ? string.Empty : entry.HostName;
            string service = data.GetLocation();
            string? displayName = data.GetProvider();
            // Each placeholder contains its own address, so a replacement touches only that
            // address's fields. A null provider removes its placeholder, because string.Replace
            // treats a null replacement as empty.
            body = body.Replace(WeeklyReportScheduler.ReportAttachment.NameToken(ip), hostname);
            body = body.Replace(WeeklyReportScheduler.ReportAttachment.LocationToken(ip), service);
            body = body.Replace(WeeklyReportScheduler.ReportAttachment.ProviderToken(ip), displayName);
        }

        return body;
    }

    /// <summary>Gets the fully qualified name of the local host.</summary>
    public static string GetLocalHostName()
    {
        string domainName = string.Empty;
        try
        {
            // Any failure here leaves the domain empty, so only the bare host name is used.
            domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }
        catch (Exception)
        {
            // Don't let a problem with gathering intel stop the periodic report
            // from being sent.
        }

        string fqdn = "localhost";
        try
        {
            fqdn = Dns.GetHostName();
            // Example: host pc1 with domain corp.local becomes pc1.corp.local, while a host
            // already named pc1.corp.local (compared case-insensitively) is left as is.
            if (!string.IsNullOrEmpty(domainName)
            && !fqdn.ToLowerInvariant().EndsWith("." + domainName.ToLowerInvariant()))
            {
                fqdn += "." + domainName;
            }
        }
        catch (Exception)
        {
            // A computer that doesn't have a hostname is unusual, but can still
            // report.
        }

        // If Dns.GetHostName failed, localhost is returned. ToLower uses the current culture.
        return fqdn.ToLower();
    }

    private string BuildFooter() {
        // The footer combines StringTable text, the current local time in a StringTable format,
        // and the local host name.
        return
        StringTable.GetPropertyName(-1584625451) + DateTime.Now.ToString(StringTable.GetPropertyName(-1584546882)) + StringTable.GetPropertyName(-1584625500) + WeeklyReportScheduler.GetLocalHostName() + StringTable.GetPropertyName(-1584625488);
    }

    /// <summary>
    /// Reads all firewall events for a given date range, and formats a human-
    /// readable summary that may be used in e-mail/text report. Optionally write the
    /// full list it to a CSV file.
    /// </summary>
    /// <param name="fromInclusive">
    /// The start date(-time) inclusively, meaning that events that occur exactly at
    /// this date and time will be included. Hours, minutes and seconds are not
    /// considered, so this value should normally point to midnight at the beginning
    /// of a date.
    /// </param>
    /// <param name="toExclusive">
    /// The end date(-time) exclusively, meaning that any event this moment will be
    /// ignored (see <paramref name="fromInclusive"/> for more information). May not be
    /// of lesser value than <paramref name="fromInclusive"/>.
    /// </param>
    /// <param name="csvBuilder">
    /// Append events to CSV-file-content-building-helper, or null if CSV should not be
    /// appended.
    ///</param>
    /// <param name="resolver">Resolver that collects the addresses to look up.</param>
    /// <param name="includeHours">Whether to add the events per hour.</param>
    /// <returns>Event summary.</returns>
    private string BuildEventSummary(DateTime fromInclusive, DateTime toExclusive, ReportAttachment? csvBuilder, WeeklyReportScheduler.HostLookupCache resolver, bool includeHours)
    {
        // ToUniversalTime treats Local and Unspecified kinds as local time, so the local midnights
        // passed by callers become the UTC bounds of the query.
        DateTime tempStart = fromInclusive.ToUniversalTime();
        DateTime tempEnd = toExclusive.ToUniversalTime();

        StringBuilder bodySb = new();

        // Fetch all of the events.
        IReadOnlyList<BlockDatabase.ArchivedSession> filingsOnDay = this.blockDatabase.GetContinuousBlocksInPeriod(tempStart, tempEnd);
        // With no blocks in the period, the summary is one StringTable line plus two blank lines,
        // and nothing is enqueued or added to the CSV.
        if (!filingsOnDay.Any())
        {
            bodySb.AppendLine(StringTable.GetPropertyName(-1584625556));
            bodySb.AppendLine();
            bodySb.AppendLine();
            return bodySb.ToString();
        }

        // ---
        bodySb.AppendLine();
        const string ColIp = "IP-address";
        // The header row and the dash line under it share one format string, so their columns line
        // up. The address column is padded to 20 characters.
        bodySb.AppendFormat(StringTable.GetPropertyName(-1584625538), ColIp.PadRight(20), StringTable.GetPropertyName(-1584625592), StringTable.GetPropertyName(-1584625572));
        bodySb.AppendLine();
        const string ColServiceUnderline = "-------";
        bodySb.AppendFormat(StringTable.GetPropertyName(-1584625538), string.Empty.PadRight(20, '-'), string.Empty.PadLeft(5, '-'), ColServiceUnderline);
        bodySb.AppendLine();

        // Group, count and sort.
        var groupedFilings = filingsOnDay
            .GroupBy(fi => WeeklyReportScheduler.ParseHostAddress(fi.GetLabel()))
            .Where(gr => gr.Key != null)
            .OrderBy(gr => gr.Key, AddressComparer.Sorted());

        // Start times of all blocks, collected across addresses for the hourly table.
        List<(DateTime filingTime, IPAddress ipAddress)> allSortedEvents = new();

        // Now iterate over them (already sorted) and create text summaries by IP address.
        foreach (IGrouping<IPAddress?, BlockDatabase.ArchivedSession> gr in groupedFilings)
        {
            // Labels that did not parse to an address form a null group, which was dropped above,
            // so the key is set here. Groups arrive in AddressComparer.Sorted() order, which
            // orders the rows.
            IPAddress ipAddress = gr.Key!;
            // The count is the number of stored block entries in the period that carry this
            // address.
            int count = gr.Count();

            // The text from FormatAddress is used for the row, the placeholders and the CSV row
            // alike.
            string ipString = IpAddressConverter2.FormatAddress(ipAddress);
            this.logger.LogInformation("Reporting total number of events for IP {ip}", ipAddress);
            // Each row carries three placeholders, for host name, location and provider, which are
            // filled in later from the resolver.
            bodySb.AppendFormat(StringTable.GetPropertyName(-1584624672), ipString.PadRight(20), count.ToString().PadLeft(5), WeeklyReportScheduler.ReportAttachment.NameToken(ipString), WeeklyReportScheduler.ReportAttachment.LocationToken(ipString), WeeklyReportScheduler.ReportAttachment.ProviderToken(ipString));
            bodySb.AppendLine();
            var groupKey = gr.Key!;
            // Start times stay in UTC here and are converted to local hours for the table below.
            allSortedEvents.AddRange(gr.Select(ev => (ev.GetStartedUtc(), groupKey)));
            // Enqueue ignores addresses that are already queued, so an address seen on several
            // days of a week is looked up only once per report.
            resolver.Enqueue(ipAddress);
            // Per-day sections of the weekly report pass no builder, so only the totals add CSV
            // rows there.
            csvBuilder?.AddRow(ipString, count);
        }

        // Add time table if desirable.
        if (includeHours)
        {
            bodySb.AppendLine();
            bodySb.AppendLine(StringTable.GetPropertyName(-1584624697));
            // Example: blocks starting at 09:10 and 09:50 local time, plus one at 23:05, give 2
            // for hour 9 and 1 for hour 23.
            var hq = allSortedEvents
                .GroupBy(gr => gr.filingTime.ToLocalTime().Hour)
                .ToDictionary(gr => gr.Key, gr => gr.Count());
            // All 24 hours are listed from 00 to 23, and hours without blocks get an empty count
            // column.
            foreach (int hour in Enumerable.Range(0, 24))
            {
                int eventsAtThisHour = hq.ContainsKey(hour) ? hq[hour] : 0;
                bodySb.AppendFormat(StringTable.GetPropertyName(-1584624706), hour.ToString().PadLeft(2, '0'), eventsAtThisHour == 0 ? string.Empty : StringTable.GetPropertyName(-1584546897) + eventsAtThisHour);
                bodySb.AppendLine();
            }
        }

        bodySb.AppendLine();
        return bodySb.ToString();
    }

    /// <summary>Stops the timer.</summary>
    private void StopTimer()
    {
        // Setting both due time and period to infinite disarms the timer without disposing it, so
        // a later Change can arm it again.
        timer.Change(
            Timeout.InfiniteTimeSpan,
            Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Nullable if input is invalid; interpreted as the local IP-address otherwise.
    /// </summary>
    internal static IPAddress? ParseHostAddress(string address)
    {
        if (address.Contains('-'))
        {
            // Handle situations where the address is stored in
            // combination with the local port.
            address = address.Split('-')[0];
        }

        // Callers treat a null result as an entry to leave out of the report.
        return IpAddressConverter2.ParseAddress(address);
    }

    /// <summary>Host-IP-address-related data</summary>
    public struct NetworkOwner : IEquatable<WeeklyReportScheduler.NetworkOwner>
    {
        /// <summary>
        /// A default instance, such as one returned by GetValueOrDefault, has both strings null.
        /// </summary>
        private string provider;
        private string location;

        /// <summary>Creates the owner data.</summary>
        public NetworkOwner(string provider, string location)
        {
            this.provider = provider;
            this.location = location;
        }

        /// <summary>Provider</summary>
        public readonly string? GetProvider()
        {
            // The null-forgiving operator does not change the value, so a default instance returns
            // null here.
            return this.provider!;
        }

        /// <summary>Provider</summary>
        public void SetProvider(string value)
        {
            this.provider = value;
        }

        /// <summary>Location</summary>
        public readonly string GetLocation()
        {
            return this.location!;
        }

        /// <summary>Location</summary>
        public void SetLocation(string value)
        {
            this.location = value;
        }

        /// <summary>ToString</summary>
        public override readonly string ToString()
        {
            // Built from two StringTable prefixes, then provider and location separated by a comma
            // and a space, then a closing brace.
            StringBuilder resultStringBuilder = new();
            resultStringBuilder.Append(StringTable.GetPropertyName(-1584622003));
            resultStringBuilder.Append(StringTable.GetPropertyName(-1584578740));
            if (this.AppendMembers(resultStringBuilder))
            {
                resultStringBuilder.Append(' ');
            }

            resultStringBuilder.Append('}');
            return resultStringBuilder.ToString();
        }

        /// <summary>BuildToString</summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        private readonly bool AppendMembers(StringBuilder builder)
        {
            builder.Append(StringTable.GetPropertyName(-1584621985));
            builder.Append(this.GetProvider());
            builder.Append(", ");
            builder.Append(this.GetLocation());
            // Always true, so a space always comes before the closing brace.
            return true;
        }

        /// <summary>op_NotEquality</summary>
        public static bool operator !=(WeeklyReportScheduler.NetworkOwner a, WeeklyReportScheduler.NetworkOwner b)
        {
            return !(a == b);
        }

        /// <summary>op_Equality</summary>
        public static bool operator ==(WeeklyReportScheduler.NetworkOwner a, WeeklyReportScheduler.NetworkOwner b)
        {
            // Equality compares both strings, so two owners with the same provider and location
            // are equal.
            return a.Equals(b);
        }

        /// <summary>GetHashCode</summary>
        public override readonly int GetHashCode()
        {
            // Hashes both strings through the default comparer, which handles null, and combines
            // them with a fixed multiplier so that equal pairs hash alike.
            return System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.provider) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.location!);
        }

        /// <summary>Equals</summary>
        public override readonly bool Equals(object? obj)
        {
            return obj is WeeklyReportScheduler.NetworkOwner tupleStruct && this.Equals(tupleStruct);
        }

        /// <summary>Equals</summary>
        public readonly bool Equals(WeeklyReportScheduler.NetworkOwner other)
        {
            // The default string comparer is ordinal and case-sensitive, and two null fields count
            // as equal.
            return System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.provider, other.provider) && EqualityComparer<string?>.Default.Equals(this.location, other.location);
        }

        /// <summary>Deconstruct</summary>
        public readonly void Deconstruct(out string? provider, out string? location)
        {
            // Out parameters come in the order provider, then location.
            provider = this.GetProvider();
            location = this.GetLocation();
        }
    }

    /// <summary>ReportComposition</summary>
    public sealed class ReportMessage
    {
        /// <summary>
        /// The attachment name and rendered CSV text are kept beside the message. Both are null
        /// when the report was built without a CSV builder.
        /// </summary>
        private readonly string? attachmentContent;
        private readonly string? attachmentName;
        private readonly NotificationMessage message;
        /// <summary>
        /// The date CheckPeriodicReport stores as the last-sent date after queueing the message.
        /// </summary>
        private readonly DateTime reportDate;
        /// <summary>
        /// Null for automatic reports. A manual request sets it, and the message then goes only to
        /// this address.
        /// </summary>
        private readonly string? recipient;
        private ReportMessage(NotificationMessage sendMail, string? recipient,
            DateTime reportDate, string? attachmentName, string? attachmentContent)
        {
            message = sendMail;
            this.recipient = recipient;
            this.reportDate = reportDate;
            this.attachmentName = attachmentName;
            this.attachmentContent = attachmentContent;
        }

        /// <summary>Creates a report with the attachment rendered by the resolver.</summary>
        /// <param name="sendMail">SMTP configuration and e-mail contents.</param>
        internal ReportMessage(NotificationMessage sendMail, string? recipient, DateTime reportDate, WeeklyReportScheduler.ReportAttachment csvBuilder,
            WeeklyReportScheduler.HostLookupCache resolver) : this(sendMail, recipient, reportDate, csvBuilder == null ? null : csvBuilder.GetFileName(), csvBuilder == null ? null : csvBuilder.Render(resolver))
        {
        }

        /// <summary>AttachmentContent</summary>
        public string? GetAttachmentContent()
        {
            return attachmentContent;
        }

        /// <summary>AttachmentName</summary>
        public string? GetAttachmentName()
        {
            return attachmentName;
        }

        /// <summary>Message</summary>
        public NotificationMessage GetMessage()
        {
            return message;
        }

        /// <summary>Date</summary>
        public DateTime GetReportDate()
        {
            return reportDate;
        }

        /// <summary>RecipientOrNull</summary>
        public string? GetRecipient()
        {
            return recipient;
        }
    }

    /// <summary>PeriodicReportDateRange</summary>
    public sealed class ReportPlan
    {
        private readonly DateTime date;
        private readonly DateTime[] dates;
        private readonly string? address;

        /// <summary>PeriodicReportDateRange</summary>
        public ReportPlan(DateTime timestamp, string? primaryRecipient, params
            DateTime[]? days)
        {
            this.address = primaryRecipient;
            date = timestamp;

            // Days are sorted ascending and a null array becomes empty, so GetDates never returns
            // null and its first and last entries bound the period.
            dates = days != null ? days.OrderBy(d => d).ToArray() : Array.Empty<DateTime>();
        }

        /// <summary>Timestamp</summary>
        public DateTime GetDate()
        {
            return date;
        }

        /// <summary>Days of the period.</summary>
        public DateTime[] GetDates()
        {
            return dates;
        }

        /// <summary>NullableRecipient</summary>
        public string? Address
        {
            get
            {
                return this.address;
            }
        }

        /// <summary>ToString</summary>
        public override string ToString()
        {
            // For logging: the address, the days and the plan date.
            return $"{this.Address} {string.Join(" ", GetDates())} @ {GetDate()}";
        }
    }

    /// <summary>CachingResolver</summary>
    internal sealed class HostLookupCache
    {
        private readonly INameResolver nameResolver;
        private readonly ArvWrapper arvWrapper;
        /// <summary>
        /// Filled once by GetResults and returned unchanged on later calls, so every Enqueue must
        /// come before the first GetResults call.
        /// </summary>
        private Dictionary<IPAddress, (IPHostEntry?, WeeklyReportScheduler.NetworkOwner)>? results;
        /// <summary>
        /// Only Enqueue and GetResults touch this set; the lookup tasks do not.
        /// </summary>
        private readonly HashSet<IPAddress> addresses = new();
        /// <summary>
        /// Written from lookup tasks, which is why it is concurrent. A null value records a failed
        /// reverse lookup.
        /// </summary>
        private readonly ConcurrentDictionary<IPAddress, IPHostEntry?> hostEntries = new();
        private readonly ConcurrentDictionary<IPAddress, WeeklyReportScheduler.NetworkOwner> owners = new();
        /// <summary>
        /// One task per queued address. GetResults waits for all of them.
        /// </summary>
        private readonly ConcurrentBag<Task> lookupTasks = new();
        /// <summary>
        /// One owner per resolved path, so addresses that share a path reuse a single result.
        /// </summary>
        private readonly ConcurrentDictionary<string, WeeklyReportScheduler.NetworkOwner> ownersByPath = new();

        public HostLookupCache(INameResolver osInfo, ArvWrapper serviceCache)
        {
            nameResolver = osInfo;
            arvWrapper = serviceCache;
        }

        /// <summary>
        /// Returned when the name resolver finds no path for an address.
        /// </summary>
        private static readonly WeeklyReportScheduler.NetworkOwner DefaultOwner = new("127.0.0.1", "127.0.0.1");

        private static readonly WeeklyReportScheduler.NetworkOwner KernelOwner = new("Kernel", "ipnathlp.dll");

        private static readonly WeeklyReportScheduler.NetworkOwner SystemOwner = new("System", "Kernel-level system services");

        /// <summary>Wait for hostname resolution to end, then return all known names.</summary>
        /// <returns></returns>
        public Dictionary<IPAddress, (IPHostEntry?, WeeklyReportScheduler.NetworkOwner)> GetResults()
        {
            if (results != null)
            {
                return results;
            }

            // Waits in five-second slices until every lookup task has finished, with no overall
            // time limit. WaitAll throws if any task faulted.
            while (!Task.WaitAll(
                lookupTasks.ToArray(),
                TimeSpan.FromSeconds(5)))
            {
                // Keep waiting until all lookups have finished.
            }

            // Missing entries fall back to defaults: a null host entry, and a NetworkOwner whose
            // provider and location are null.
            results = addresses.ToDictionary(
                ip => ip,
                ip => (hostEntries.GetValueOrDefault(ip), owners.GetValueOrDefault(ip)));
            return results;
        }

        private WeeklyReportScheduler.NetworkOwner ResolveOwner(IPAddress address)
        {
            string? servicePath = this.nameResolver.ResolveName(address, this.arvWrapper);
            if (servicePath == null)
            {
                return DefaultOwner;
            }

            // GetOrAdd caches by path. Under contention the factory may run more than once, but
            // only one result is kept.
            return this.ownersByPath.GetOrAdd(
                servicePath,
                path =>
                {
                    CountryLookup.LookupResult lookup = CountryLookup.FindCountry(path);
                    if (lookup.IsPlaceholder() || lookup.IsUnknown())
                    {
                        if (path == "127.0.0.1")
                        {
                            return WeeklyReportScheduler.HostLookupCache.KernelOwner;
                        }

                        if (path == "Kernel")
                        {
                            return WeeklyReportScheduler.HostLookupCache.KernelOwner;
                        }

                        if (path == "System")
                        {
                            return WeeklyReportScheduler.HostLookupCache.KernelOwner;
                        }
                    }

                    // Otherwise the path becomes the provider and the looked-up name the location,
                    // which the location placeholder later shows.
                    return new WeeklyReportScheduler.NetworkOwner(
                        path,
                        lookup.GetName());
                });
        }

        /// <summary>Starts resolving an address unless it is already queued.</summary>
        /// <param name="address">IP-address to resolve.</param>
        public void Enqueue(IPAddress address)
        {
            // Duplicate addresses return early, so each address gets one lookup task per cache.
            if (this.addresses.Contains(address))
            {
                return;
            }

            this.addresses.Add(address);
            // The owner lookup runs first, then the reverse DNS lookup. The outer task completes
            // only after both, and that is what GetResults waits for.
            Task resolveTask = Task.Run(async () =>
                    {
                        this.owners[address] = this.ResolveOwner(address);

                        await Task.Run(() =>
                        {
                            try
                            {
                                // Passing an address to Dns.GetHostEntry performs a reverse
                                // lookup. Any failure stores null, so GetResults still sees the
                                // address.
                                IPHostEntry dnsEntry = Dns.GetHostEntry(address);
                                this.hostEntries[address] = dnsEntry;
                            }
                            catch
                            {
                                this.hostEntries[address] = null;
                            }
                        });
                    });
            this.lookupTasks.Add(resolveTask);
        }
    }

    /// <summary>CsvFileBuilder</summary>
    internal sealed class ReportAttachment
    {
        private readonly string fileName;
        /// <summary>
        /// Created on the first AddRow. While it is null, Render and ToString return an empty
        /// string and BuildAttachment produces no attachment.
        /// </summary>
        private StringBuilder? builder;

        /// <summary>CsvFileBuilder</summary>
        public ReportAttachment(string csvFileName)
        {
            this.fileName = csvFileName;
        }

        /// <summary>Separator</summary>
        private static char Separator = ';';

        /// <summary>CsvFileName</summary>
        public string GetFileName()
        {
            return this.fileName;
        }

        /// <summary>data_field</summary>
        private static string FieldToken(string ip, string field)
        {
            // The address and field name are wrapped in the same StringTable marker three times,
            // giving one distinct string per address and field.
            return StringTable.GetPropertyName(-1584621872) + ip + StringTable.GetPropertyName(-1584621872) + field + StringTable.GetPropertyName(-1584621872);
        }

        /// <summary>ResolvedHostnameField</summary>
        public static string NameToken(string ip)
        {
            return WeeklyReportScheduler.ReportAttachment.FieldToken(ip, "hostname");
        }

        /// <summary>ResolvedServiceField</summary>
        public static string LocationToken(string ip)
        {
            return WeeklyReportScheduler.ReportAttachment.FieldToken(ip, "service");
        }

        /// <summary>ResolvedDisplayNameField</summary>
        public static string ProviderToken(string ip)
        {
            return WeeklyReportScheduler.ReportAttachment.FieldToken(ip, "display-name");
        }

        /// <summary>AppendIpLine</summary>
        public void AddRow(string ip, int count)
        {
            if (this.builder == null)
            {
                // The builder starts with a header line from StringTable and a capacity of 512,
                // and AppendLine ends that header row.
                this.builder = new(StringTable.GetPropertyName(-1584621894), 512);

                // Titles.
                this.builder.AppendLine();
            }

            // Row layout: address;count;host-name;location;provider, where the last three stay
            // placeholders until Render.
            this.builder.Append(ip);
            this.builder.Append(Separator);
            this.builder.Append(count);
            this.builder.Append(Separator);
            this.builder.Append(WeeklyReportScheduler.ReportAttachment.NameToken(ip));
            this.builder.Append(Separator);
            this.builder.Append(WeeklyReportScheduler.ReportAttachment.LocationToken(ip));
            this.builder.Append(Separator);
            this.builder.Append(WeeklyReportScheduler.ReportAttachment.ProviderToken(ip));
            this.builder.AppendLine();
        }

        /// <summary>ResolveIpAddresses</summary>
        /// <param name="resolver"></param>
        /// <returns>CsvFileContents</returns>
        public string Render(WeeklyReportScheduler.HostLookupCache resolver)
        {
            if (this.builder == null)
            {
                return string.Empty;
            }

            // Make a copy of the builder so that continued use of the real thing can be
            // used even after we have resolved all potential data fields we have been
            // able to generate so far.
            string csv = this.builder.ToString();
            // Replacements work on a string copy, so the builder keeps its placeholders, and later
            // rows or renders start from the raw text.
            foreach (KeyValuePair<IPAddress, (IPHostEntry? hostEntry, WeeklyReportScheduler.NetworkOwner service)> result in resolver.GetResults())
            {
                IPAddress ipAddress = result.Key;
                if (ipAddress == null)
                {
                    continue;
                }

                string ip = ipAddress.ToString();
                (_, WeeklyReportScheduler.NetworkOwner data) = result.Value;
                (IPHostEntry? entry, _) = result.Value;
                string hostname = entry == null ? string.Empty : entry.HostName;
                string service = data.GetLocation();
                string? displayName = data.GetProvider();
                csv = csv.Replace(
                    WeeklyReportScheduler.ReportAttachment.NameToken(ip),
                    hostname);
                // A location that contains the separator is wrapped in double quotes so it stays
                // one CSV field.
                csv = csv.Replace(
                    WeeklyReportScheduler.ReportAttachment.LocationToken(ip),
                    service.Contains(WeeklyReportScheduler.ReportAttachment.Separator) ?
                        "\"" + service + "\"" :
                        service);
                // A null provider removes the placeholder, because string.Replace treats a null
                // replacement as empty.
                csv = csv.Replace(
                    WeeklyReportScheduler.ReportAttachment.ProviderToken(ip),
                    displayName);
            }

            return csv;
        }

        /// <summary>
        /// Gets the data as added, without resolved fields.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the rows with placeholders still in place, or empty text when no row was
            // added.
            return this.builder != null ? this.builder.ToString() : string.Empty;
        }
    }
}
