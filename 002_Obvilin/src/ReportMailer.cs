/*
 * Builds the text of the daily and weekly report mails. GetSchedule reads the stored settings and
 * works out which days are due and who receives them. The public Create methods pass each day
 * range to CreateReport, which queries block records through CompactBlockQuery, groups them by end
 * address and writes a fixed-width table with an optional per-hour count. Each table row holds
 * placeholder tokens, and a GeoLookupCache shared by the whole mail starts DNS and geo-IP lookups
 * as the rows are written. Only after the full body is built are the lookups awaited and the
 * tokens swapped for host and country text, so every lookup must be queued before the results are
 * first read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;

internal sealed partial class ReportMailer
{
    public ReportMailer()
    {
    }

    /// <summary>
    /// Gives the sort key for an address group. Text that IPInterning cannot parse yields an empty
    /// array, which ArrayComparer places before every parsed address.
    /// </summary>
    private byte[] GetAddressBytes(string address)
    {
        IPAddress ip = IPInterning.TryParse(address);
        if (ip == null)
            return new byte[0];

        return ip.GetAddressBytes();
    }

    /// <summary>
    /// Covers one whole calendar day from local midnight up to, but not including, the next
    /// midnight, and always adds the hourly section.
    /// </summary>
    private string CreateDayReport(ClientServiceHost host, DateTime day, GeoLookupCache geoCache, IpActivityLog log)
    {
        DateTime from = day.Date;
        DateTime to = from.AddDays(1);
        return CreateReport(host, from, to, geoCache, log, true);
    }

    /// <summary>
    /// The range is half-open, from `from` up to `to`, in local time. The text it returns still
    /// holds placeholders, which ReplacePlaceholders or IpActivityLog.ApplyGeoLookups must resolve
    /// later using the same geoCache. When there are no blocks it returns only a short notice, so
    /// no lookups are queued and log gets no entries.
    /// </summary>
    private string CreateReport(ClientServiceHost host, DateTime from, DateTime to, GeoLookupCache geoCache, IpActivityLog log, bool includeHourly)
    {
        StringBuilder sb = new StringBuilder();
        // The block query works in UTC, so both local bounds are converted before the lookup.
        DateTime fromUtc = from.ToUniversalTime();
        DateTime toUtc = to.ToUniversalTime();
        CompactBlockQuery query = new CompactBlockQuery(host.bqm());

        CompactContinuousBlock[] blocks = query.QueryCompactBlocks(fromUtc, toUtc, true);
        if (!blocks.Any())
        {
            sb.AppendLine(StringResolver.GetString(2036246148));
            sb.AppendLine();
            sb.AppendLine();
            return sb.ToString();
        }

        // The header row and the dashed row under it use the same format string as the data rows,
        // so the columns line up: 20 characters for the address and 5 for the count.
        sb.AppendLine();
        sb.AppendFormat(
            StringResolver.GetString(2036246166),
            StringResolver.GetString(2036246176).PadRight(20),
            StringResolver.GetString(2036246195),
            StringResolver.GetString(2036246215));
        sb.AppendLine();
        sb.AppendFormat(
            StringResolver.GetString(2036246166),
            string.Empty.PadRight(20, '-'),
            string.Empty.PadLeft(5, '-'),
            StringResolver.GetString(2036246235));
        sb.AppendLine();

        var groups = blocks
            .GroupBy(b => b.IPAddressEnd)
            .OrderBy(g => GetAddressBytes(g.Key), ArrayComparer<byte>.Instance);

        List<Tuple<DateTime, IPAddress>> timestamps = new List<Tuple<DateTime, IPAddress>>();

        foreach (var group in groups)
        {
            string address = group.Key;
            int count = group.Count();
            wLog2.Log(string.Format(StringResolver.GetString(2036246273), address), 0);

            // Only the address and count are final values. The three placeholders stand in for
            // host name, country name and country code until the lookups finish.
            sb.AppendFormat(
                StringResolver.GetString(2036246296),
                address.PadRight(20),
                count.ToString().PadLeft(5),
                IpActivityLog.IpPlaceholder(address),
                IpActivityLog.CountryNamePlaceholder(address),
                IpActivityLog.CountryCodePlaceholder(address));
            sb.AppendLine();

            // An address that cannot be parsed gives null here. QueueLookup records it and logs it
            // but starts no lookup, so its placeholders are never found in the resolved results.
            IPAddress parsedAddress = IPInterning.TryParse(group.Key);
            // Every block's timestamp is kept, paired with its address, so the hourly section
            // counts blocks, not distinct addresses.
            timestamps.AddRange(group.Select(b => Tuple.Create(b.LineageCreatedTimestamp, parsedAddress)));
            geoCache.QueueLookup(parsedAddress);

            // The weekly per-day reports pass a null log, so only the report that is given a log
            // fills the attachment.
            if (log != null)
                log.RecordEntry(address, count);
        }

        if (includeHourly)
        {
            sb.AppendLine();
            sb.AppendLine(StringResolver.GetString(2036246335));

            // Hours are taken after converting each timestamp to local time, so the histogram
            // matches the local day in the heading. For example, a block stamped 13:30 UTC on a
            // machine at UTC+2 is counted under hour 15.
            Dictionary<int, int> hourly = timestamps
                .GroupBy(t => t.Item1.ToLocalTime().Hour)
                .ToDictionary(g => g.Key, g => g.Count());

            // All 24 hours are printed, even those with no blocks. A zero count leaves the value
            // column empty instead of showing 0.
            foreach (int hour in Enumerable.Range(0, 24))
            {
                int hourCount = hourly.ContainsKey(hour) ? hourly[hour] : 0;
                sb.AppendFormat(
                    StringResolver.GetString(2036246374),
                    hour.ToString().PadLeft(2, '0'),
                    hourCount == 0 ? string.Empty : StringResolver.GetString(2036246391) + hourCount);
                sb.AppendLine();
            }
        }

        sb.AppendLine();
        return sb.ToString();
    }

    /// <summary>
    /// The footer is built fresh on each call from the current local time, the full host name and
    /// the version of the running assembly.
    /// </summary>
    private string CreateFooter()
    {
        return string.Concat(
            StringResolver.GetString(2036246399),
            DateTime.Now.ToString(StringResolver.GetString(2036258816)),
            StringResolver.GetString(2036246414),
            EnvironmentInfo.GetFullHostName(),
            StringResolver.GetString(2036246426),
            Assembly.GetExecutingAssembly().GetName().Version);
    }

    /// <summary>
    /// recipientsOverride being non-null is what makes the run manual. Manual runs ignore the
    /// last-sent setting and send to the override instead of the stored recipients. The result is
    /// null when nothing is due or no recipients are set.
    /// </summary>
    public MailReport CreateWeeklyReport(ClientServiceHost host, string recipientsOverride, ReportPeriodKind? period)
    {
        bool isManual = recipientsOverride != null;
        ReportSchedule schedule = GetSchedule(host, ReportKind.Weekly, isManual, period);

        // A schedule with null dates means the weekly report was never sent. The caller gets a
        // MailReport with no message that carries only the week-start date. This check has to come
        // before the Any() test below, which would throw on a null array.
        if (schedule != null && schedule.GetDates() == null)
            return new MailReport(null, schedule.GetDate(), null, null);

        bool noDates = schedule == null || !schedule.GetDates().Any();
        if (noDates)
            return null;

        string recipients = isManual ? recipientsOverride : schedule.GetRecipients();
        if (string.IsNullOrEmpty(recipients))
            return null;

        // One cache serves the summary and every day section, so each address is looked up only
        // once for the whole mail.
        GeoLookupCache geoCache = new GeoLookupCache(host);
        // ReportSchedule sorts its dates, so First and Last are the earliest and latest day of the
        // week range.
        DateTime[] dates = schedule.GetDates();
        string newLine = Environment.NewLine;

        string[] dayReports = dates
            .Select(day => string.Concat(
                StringResolver.GetString(2036245802),
                day.ToString(StringResolver.GetString(2036245821)),
                StringResolver.GetString(2036245836),
                newLine,
                CreateDayReport(host, day, geoCache, null)))
            .ToArray();

        string periodText = dates.First().ToString(StringResolver.GetString(2036245821))
            + StringResolver.GetString(2036246449)
            + dates.Last().ToString(StringResolver.GetString(2036245821));

        string logName = string.Concat(
            StringResolver.GetString(2036246459),
            dates.First().ToString(StringResolver.GetString(2036245821)),
            StringResolver.GetString(2036248823),
            dates.Last().ToString(StringResolver.GetString(2036245821)),
            StringResolver.GetString(2036246495));

        DateTime firstDay = dates.First();
        DateTime lastDay = dates.Last();
        // Only the summary is given the log, so the attachment lists each address once with its
        // count for the whole week, not once for each day.
        IpActivityLog log = new IpActivityLog(logName);

        // The summary range ends at the day after the last date, because CreateReport excludes its
        // end. For Monday to Sunday, `to` is midnight at the start of the following Monday, so
        // Sunday is included.
        string summary = StringResolver.GetString(2036246496) + newLine + CreateReport(host, firstDay, lastDay.AddDays(1), geoCache, log, true);

        string body = string.Concat(
            StringResolver.GetString(2036246522),
            periodText,
            newLine,
            newLine,
            summary,
            newLine,
            string.Join(newLine, dayReports),
            newLine,
            newLine,
            CreateFooter());
        // All day sections and the summary have queued their lookups by this point, so this single
        // pass waits for every lookup and fills in every token in the body.
        body = ReplacePlaceholders(geoCache, body);

        MailMessage message = new MailMessage();
        message.Subject = string.Format(StringResolver.GetString(2036244499), EnvironmentInfo.GetFullHostName(), periodText);
        message.Body = body;

        // Recipients may be separated by commas or semicolons. Empty pieces such as those from a
        // trailing separator are dropped.
        foreach (string recipient in recipients.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            message.To.Add(recipient);

        // The MailReport constructor calls ApplyGeoLookups on the log, so the attachment text is
        // resolved from the same cache as the body.
        return new MailReport(message, schedule.GetDate(), log, geoCache);
    }

    /// <summary>
    /// For each resolved address the three tokens are replaced throughout the text. A missing DNS
    /// entry becomes an empty host name and a missing geo result becomes fixed fallback texts.
    /// Tokens for addresses missing from the resolved set stay in the text unchanged.
    /// </summary>
    private static string ReplacePlaceholders(GeoLookupCache geoCache, string text)
    {
        string result = text;

        foreach (KeyValuePair<IPAddress, Tuple<IPHostEntry, GeoIPResult>> entry in geoCache.GetResolvedResults())
        {
            string address = entry.Key.ToString();
            GeoIPResult geo = entry.Value.Item2;
            IPHostEntry hostEntry = entry.Value.Item1;

            string hostName = hostEntry == null ? string.Empty : hostEntry.HostName;
            string countryName = geo == null ? StringResolver.GetString(2036245967) : geo.CountryName;
            string countryCode = geo == null ? StringResolver.GetString(2036245974) : geo.CountryCode;

            result = result.Replace(IpActivityLog.IpPlaceholder(address), hostName);
            result = result.Replace(IpActivityLog.CountryNamePlaceholder(address), countryName);
            result = result.Replace(IpActivityLog.CountryCodePlaceholder(address), countryCode);
        }

        return result;
    }

    /// <summary>
    /// Follows the same steps as the weekly report but for a single day, and logs each step. The
    /// log is passed into the day report itself, so the attachment lists that day's addresses.
    /// </summary>
    public MailReport CreateDailyReport(ClientServiceHost host, string recipientsOverride, ReportPeriodKind? period)
    {
        bool isManual = recipientsOverride != null;
        ReportSchedule schedule = GetSchedule(host, ReportKind.Daily, isManual, period);
        wLog2.Log(string.Format(StringResolver.GetString(2036244539), schedule), 0);

        // A daily schedule always has a date array because it is built through the params
        // constructor, so only a null schedule or an empty array ends the run here.
        bool noDates = schedule == null || !schedule.GetDates().Any();
        wLog2.Log(string.Format(StringResolver.GetString(2036244588), recipientsOverride, noDates), 0);

        if (noDates)
            return null;

        string recipients = isManual ? recipientsOverride : schedule.GetRecipients();
        wLog2.Log(string.Format(StringResolver.GetString(2036244638), recipients), 0);

        if (string.IsNullOrEmpty(recipients))
            return null;

        GeoLookupCache geoCache = new GeoLookupCache(host);
        string newLine = Environment.NewLine;
        // Daily schedules hold exactly one date, which is today or yesterday depending on the
        // branch GetSchedule took.
        DateTime day = schedule.GetDates().First();
        string dayText = day.ToString(StringResolver.GetString(2036245821));

        IpActivityLog log = new IpActivityLog(StringResolver.GetString(2036244678) + dayText + StringResolver.GetString(2036246495));
        string report = CreateDayReport(host, day, geoCache, log);
        wLog2.Log(string.Format(StringResolver.GetString(2036244699), report == null ? StringResolver.GetString(2036244745) : report.Length.ToString()), 0);

        string body = string.Concat(
            StringResolver.GetString(2036244754),
            dayText,
            newLine,
            newLine,
            report,
            newLine,
            newLine,
            CreateFooter());
        body = ReplacePlaceholders(geoCache, body);

        MailMessage message = new MailMessage();
        message.Subject = string.Format(StringResolver.GetString(2036244780), EnvironmentInfo.GetFullHostName(), dayText);
        message.Body = body;

        // This path splits recipients through MailDispatcher.SplitRecipients, not the inline comma
        // and semicolon split used by the weekly report.
        foreach (string recipient in MailDispatcher.SplitRecipients(recipients))
            message.To.Add(recipient);

        return new MailReport(message, schedule.GetDate(), log, geoCache);
    }

    /// <summary>
    /// A stored recipient list counts only when it is not blank and contains the marker text from
    /// the resolver. Otherwise the schedule carries null recipients, and an automatic run then
    /// stops for lack of recipients.
    /// </summary>
    private static string ValidRecipientsOrNull(string value)
    {
        return !string.IsNullOrWhiteSpace(value) && value.Contains(StringResolver.GetString(2036256715)) ? value : null;
    }

    /// <summary>
    /// Returns null when nothing is due. For daily reports, a manual run covers today, or yesterday
    /// when period is Previous. An automatic run with no last-sent date covers today. Otherwise it
    /// covers yesterday once today has reached the day after the last send: last sent Monday means
    /// from Tuesday on the report covers the previous day, while on Monday itself it returns null.
    /// </summary>
    private ReportSchedule GetSchedule(ClientServiceHost host, ReportKind kind, bool isManual, ReportPeriodKind? period)
    {
        Settings settings = new Settings(host.bqm());
        string dailyTo = settings.SendDailyReportTo;
        DateTime? dailyLast = settings.SendDailyReportLast;
        string weeklyTo = settings.SendWeeklyReportTo;
        DateTime? weeklyLast = settings.SendWeeklyReportLast;
        DateTime today = DateTime.Today;
        string recipients;

        switch (kind)
        {
            case ReportKind.Daily:
                recipients = dailyTo == null ? null : ValidRecipientsOrNull(dailyTo);

                if (isManual)
                {
                    if (period.HasValue && period.Value == ReportPeriodKind.Previous)
                        return new ReportSchedule(today, recipients, today.AddDays(-1));

                    return new ReportSchedule(today, recipients, today);
                }

                if (dailyLast.HasValue)
                {
                    DateTime nextDue = dailyLast.Value.Date.AddDays(1);
                    DateTime yesterday = today.AddDays(-1);

                    if (today >= nextDue)
                        return new ReportSchedule(today, recipients, yesterday);

                    return null;
                }

                return new ReportSchedule(today, recipients, today);

            // For weekly reports, the range is the previous Monday-to-Sunday week, or the current
            // week when period is Current. A manual run always gets the range. An automatic run
            // gets it when the last send was on or before the previous week's Monday. It gets a
            // null-date schedule when there was never a send, and null otherwise.
            case ReportKind.Weekly:
                recipients = weeklyTo == null ? null : ValidRecipientsOrNull(weeklyTo);

                DateTime? lastSent = null;
                if (!isManual)
                    lastSent = weeklyLast.HasValue ? weeklyLast.Value.Date : (DateTime?)null;

                // Worked example: on a Wednesday, weekStart is the Monday two days earlier and
                // previousWeekStart is the Monday nine days earlier. A send recorded on that
                // earlier Monday or before makes the week due, while a send on the most recent
                // Monday does not.
                DateTime weekStart = GetWeekStart(today);
                DateTime previousWeekStart = weekStart.AddDays(-7);
                DateTime firstDay = previousWeekStart;

                if (period.HasValue && period.Value == ReportPeriodKind.Current)
                    firstDay = weekStart;

                List<DateTime> days = new List<DateTime>();
                for (int i = 0; i < 7; i++)
                    days.Add(firstDay.AddDays(i));

                // lastSent stays null for manual runs. That is why the manual case has to return
                // here, before the null-lastSent branch below would give it no dates.
                if (isManual)
                    return new ReportSchedule(weekStart, recipients, days.ToArray());

                if (lastSent.HasValue && lastSent.Value <= previousWeekStart)
                    return new ReportSchedule(weekStart, recipients, days.ToArray());

                if (!lastSent.HasValue)
                    return new ReportSchedule(weekStart, recipients, (DateTime[])null);

                return null;

            default:
                throw new ArgumentOutOfRangeException(StringResolver.GetString(2036244821));
        }
    }

    /// <summary>
    /// Returns the Monday on or before the given date, with the time of day dropped. A Sunday goes
    /// back six days because weeks start on Monday.
    /// </summary>
    private DateTime GetWeekStart(DateTime value)
    {
        DateTime date = value.Date;

        switch (date.DayOfWeek)
        {
            case DayOfWeek.Monday:
                return date;
            case DayOfWeek.Tuesday:
                return date.AddDays(-1);
            case DayOfWeek.Wednesday:
                return date.AddDays(-2);
            case DayOfWeek.Thursday:
                return date.AddDays(-3);
            case DayOfWeek.Friday:
                return date.AddDays(-4);
            case DayOfWeek.Saturday:
                return date.AddDays(-5);
            case DayOfWeek.Sunday:
                return date.AddDays(-6);
            default:
                return date;
        }
    }

    /// <summary>
    /// Holds the date recorded for the report, the recipients, and the days to cover. The days are
    /// stored as a sorted copy, or as null when a null array is passed explicitly.
    /// </summary>
    public sealed class ReportSchedule
    {
        private readonly DateTime m_Date;
        private readonly DateTime[] m_Dates;
        private readonly string m_Recipients;

        public ReportSchedule(DateTime date, string recipients, params DateTime[] dates)
        {
            m_Recipients = recipients;
            m_Date = date;
            // Sorting here lets callers treat the first and last elements as the start and end of
            // the range.
            m_Dates = dates == null ? null : dates.OrderBy(d => d).ToArray();
        }

        public DateTime GetDate()
        {
            return m_Date;
        }

        public DateTime[] GetDates()
        {
            return m_Dates;
        }

        public string GetRecipients()
        {
            return m_Recipients;
        }

        public override string ToString()
        {
            return string.Format(
                StringResolver.GetString(2036246067),
                m_Recipients,
                string.Join(StringResolver.GetString(2036264066), m_Dates),
                m_Date);
        }
    }

    /// <summary>
    /// Collects one line per address for the attachment. Its name is used as the attachment file
    /// name. Lines are stored with placeholders and resolved only when ApplyGeoLookups is given the
    /// filled cache.
    /// </summary>
    internal sealed class IpActivityLog
    {
        private readonly string m_Name;
        /// <summary>
        /// Stays null until the first entry is recorded, so a log with no entries yields no
        /// attachment.
        /// </summary>
        private StringBuilder m_Entries;
        private static char Separator = ';';

        public IpActivityLog(string name)
        {
            m_Name = name;
        }

        public string GetReportText()
        {
            return m_Name;
        }

        /// <summary>
        /// Wraps the address and kind between copies of the same delimiter. Each address and kind
        /// pair therefore gets its own token, which plain Replace calls can find later.
        /// </summary>
        private static string Placeholder(string address, string kind)
        {
            return string.Concat(
                StringResolver.GetString(2036245841),
                address,
                StringResolver.GetString(2036245841),
                kind,
                StringResolver.GetString(2036245841));
        }

        public static string IpPlaceholder(string address)
        {
            return Placeholder(address, StringResolver.GetString(2036245849));
        }

        public static string CountryNamePlaceholder(string address)
        {
            return Placeholder(address, StringResolver.GetString(2036245870));
        }

        public static string CountryCodePlaceholder(string address)
        {
            return Placeholder(address, StringResolver.GetString(2036245880));
        }

        /// <summary>
        /// The first call writes a header line. Each call then appends address, count and the three
        /// placeholders, separated by semicolons and ending with a line break.
        /// </summary>
        public void RecordEntry(string address, int count)
        {
            if (m_Entries == null)
            {
                m_Entries = new StringBuilder(StringResolver.GetString(2036245898), 512);
                m_Entries.AppendLine();
            }

            m_Entries.Append(address);
            m_Entries.Append(Separator);
            m_Entries.Append(count);
            m_Entries.Append(Separator);
            m_Entries.Append(IpPlaceholder(address));
            m_Entries.Append(Separator);
            m_Entries.Append(CountryNamePlaceholder(address));
            m_Entries.Append(Separator);
            m_Entries.Append(CountryCodePlaceholder(address));
            m_Entries.AppendLine();
        }

        /// <summary>
        /// Returns an empty string when nothing was recorded. Missing geo results get fallback
        /// texts, and a missing DNS entry gives an empty host name. Calling this waits for all
        /// queued lookups through GetResolvedResults.
        /// </summary>
        public string ApplyGeoLookups(GeoLookupCache geoCache)
        {
            if (m_Entries == null)
                return string.Empty;

            string result = m_Entries.ToString();

            foreach (KeyValuePair<IPAddress, Tuple<IPHostEntry, GeoIPResult>> entry in geoCache.GetResolvedResults())
            {
                IPAddress ip = entry.Key;
                if (ip == null)
                    continue;

                string address = ip.ToString();
                GeoIPResult geo = entry.Value.Item2;
                IPHostEntry hostEntry = entry.Value.Item1;

                if (geo == null)
                    geo = new GeoIPResult(address, StringResolver.GetString(2036245967), StringResolver.GetString(2036245974));

                string hostName = hostEntry == null ? string.Empty : hostEntry.HostName;
                string countryName = geo.CountryName;
                string countryCode = geo.CountryCode;

                result = result.Replace(IpPlaceholder(address), hostName);
                // A country name that itself contains the semicolon separator is wrapped in quote
                // texts, so it stays a single field in the separated line.
                result = result.Replace(
                    CountryNamePlaceholder(address),
                    countryName.Contains(Separator)
                        ? string.Concat(StringResolver.GetString(2036245988), countryName, StringResolver.GetString(2036245988))
                        : countryName);
                result = result.Replace(CountryCodePlaceholder(address), countryCode);
            }

            return result;
        }

        public override string ToString()
        {
            if (m_Entries == null)
                return string.Empty;

            return m_Entries.ToString();
        }
    }

    /// <summary>
    /// Starts lookups in the background as addresses are queued, and collects them once when
    /// GetResolvedResults is first called. m_Addresses is a plain HashSet and is touched only by
    /// QueueLookup and GetResolvedResults. The background tasks write only to the two concurrent
    /// dictionaries.
    /// </summary>
    internal sealed class GeoLookupCache
    {
        private ClientServiceHost m_Host;
        private readonly HashSet<IPAddress> m_Addresses = new HashSet<IPAddress>();
        private readonly ConcurrentDictionary<IPAddress, IPHostEntry> m_HostEntries = new ConcurrentDictionary<IPAddress, IPHostEntry>();
        private readonly ConcurrentDictionary<IPAddress, GeoIPResult> m_GeoResults = new ConcurrentDictionary<IPAddress, GeoIPResult>();
        private readonly ConcurrentBag<Task> m_Tasks = new ConcurrentBag<Task>();
        private Dictionary<IPAddress, Tuple<IPHostEntry, GeoIPResult>> m_Results = null;

        public GeoLookupCache(ClientServiceHost host)
        {
            m_Host = host;
        }

        /// <summary>
        /// The first call waits for every queued task, checking again every five seconds with no
        /// overall limit, then builds the address-to-results map and caches it. Later calls return
        /// that same map, so addresses queued after the first call never appear in it. Null
        /// addresses are left out.
        /// </summary>
        public Dictionary<IPAddress, Tuple<IPHostEntry, GeoIPResult>> GetResolvedResults()
        {
            if (m_Results != null)
                return m_Results;

            while (!Task.WaitAll(m_Tasks.ToArray(), TimeSpan.FromSeconds(5)))
            {
            }

            // GetOrDefault gives a missing entry where a lookup stored nothing, so an address can
            // map to a null host entry, a null geo result, or both.
            m_Results = m_Addresses.Where(a => a != null).ToDictionary(
                a => a,
                a => Tuple.Create(m_HostEntries.GetOrDefault(a), m_GeoResults.GetOrDefault(a)));

            return m_Results;
        }

        /// <summary>
        /// Each address is queued at most once, because repeats return at the Contains check. A
        /// null address is still added to the set, which keeps later nulls from being logged again,
        /// but no lookup is started for it.
        /// </summary>
        public void QueueLookup(IPAddress address)
        {
            if (m_Addresses.Contains(address))
                return;

            m_Addresses.Add(address);

            if (address == null)
            {
                wLog2.Log(StringResolver.GetString(2036246024), 5);
                return;
            }

            // The outer task runs the geo-IP lookup and the reverse DNS lookup side by side. It
            // finishes only once both results have been stored, which is what GetResolvedResults
            // waits for.
            Task task = Task.Factory.StartNew(() =>
            {
                Task<GeoIPResult> geoTask = GeoIPLookup.LookupGeoIP(address, m_Host);
                Task geoStored = geoTask.ContinueWith(t => { m_GeoResults[address] = t.Result; });

                Task<IPHostEntry> dnsTask = Task<IPHostEntry>.Factory.StartNew(() =>
                {
                    try
                    {
                        // A DNS failure of any kind is turned into a null entry, so an address
                        // without a reverse name still resolves with an empty host name.
                        return Dns.GetHostEntry(address);
                    }
                    catch
                    {
                        return null;
                    }
                });
                Task dnsStored = dnsTask.ContinueWith(t =>
                {
                    if (address == null)
                        wLog2.Log(StringResolver.GetString(2036245996), 5);
                    else
                        m_HostEntries[address] = t.Result;
                });

                Task[] pending = new Task[] { geoStored, dnsStored };
                while (!Task.WaitAll(pending, TimeSpan.FromSeconds(5)))
                {
                }
            });

            m_Tasks.Add(task);
        }
    }

    /// <summary>
    /// Orders arrays element by element, as in lexicographic order. A shorter array that matches
    /// the start of a longer one sorts first, and null sorts after every non-null array.
    /// </summary>
    public sealed class ArrayComparer<T> : IComparer<T[]> where T : IComparable<T>
    {
        private ArrayComparer()
        {
        }

        public static readonly ArrayComparer<T> Instance = new ArrayComparer<T>();

        int IComparer<T[]>.Compare(T[] x, T[] y)
        {
            return CompareSequences(x, y);
        }

        /// <summary>
        /// Example: [10,0,0,1] against [10,0,0,2] stops at the last element and returns a negative
        /// value. An empty array against [10] runs the loop zero times and returns -1 because it is
        /// shorter.
        /// </summary>
        public static int CompareSequences(T[] x, T[] y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return 1;
            if (y == null)
                return -1;

            int xLength = x.Length;
            int yLength = y.Length;
            int length = xLength < yLength ? xLength : yLength;

            for (int i = 0; i < length; i++)
            {
                int result = x[i].CompareTo(y[i]);
                if (result != 0)
                    return result;
            }

            if (xLength == yLength)
                return 0;

            return xLength < yLength ? -1 : 1;
        }
    }

    /// <summary>
    /// Carries everything the sender needs: the mail, the date recorded by the schedule, and an
    /// optional attachment with its name and text. A report with a null message only carries the
    /// date.
    /// </summary>
    public sealed class MailReport
    {
        private readonly MailMessage m_Message;
        private readonly DateTime m_ReportDate;
        private readonly string m_AttachmentName;
        private readonly string m_AttachmentText;

        private MailReport(MailMessage message, DateTime reportDate, string attachmentName, string attachmentText)
        {
            m_Message = message;
            m_ReportDate = reportDate;
            m_AttachmentName = attachmentName;
            m_AttachmentText = attachmentText;
        }

        /// <summary>
        /// Resolves the log's text at construction, which blocks until all lookups in geoCache have
        /// finished. A null log leaves both attachment fields null.
        /// </summary>
        internal MailReport(MailMessage message, DateTime reportDate, IpActivityLog log, GeoLookupCache geoCache)
            : this(message, reportDate, log == null ? null : log.GetReportText(), log == null ? null : log.ApplyGeoLookups(geoCache))
        {
        }

        /// <summary>
        /// Returns the resolved attachment text, despite the method's name.
        /// </summary>
        public string GetGeoSummary()
        {
            return m_AttachmentText;
        }

        /// <summary>
        /// Returns the attachment name taken from the log.
        /// </summary>
        public string GetReportText()
        {
            return m_AttachmentName;
        }

        public MailMessage GetMessage()
        {
            return m_Message;
        }

        public DateTime GetReportDate()
        {
            return m_ReportDate;
        }

        /// <summary>
        /// Builds a UTF-8 attachment from the stored text under the log's name. It returns null
        /// when there was no log or the log recorded no entries, so callers must check for null
        /// before adding it to the message.
        /// </summary>
        public Attachment CreateAttachment()
        {
            if (m_AttachmentName != null && !string.IsNullOrEmpty(m_AttachmentText))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(m_AttachmentText);
                MemoryStream stream = new MemoryStream(bytes);
                return new Attachment(stream, m_AttachmentName, StringResolver.GetString(2036246050));
            }

            return null;
        }
    }
}
