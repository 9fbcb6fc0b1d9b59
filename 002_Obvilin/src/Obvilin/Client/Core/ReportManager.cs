/*
 * Builds daily and weekly plain-text email reports of recorded blocks, grouped by source IP
 * address, plus a semicolon-separated CSV attachment. CreateDailyReport and CreateWeeklyReport
 * first ask CreateReportForDates whether a report is due and for which days, based on the stored
 * settings. GetDateRangeReport then queries the blocks and writes text and CSV rows whose host and
 * country fields are placeholders. While it does so, it hands each address to an ExtraInfoLookup
 * that starts DNS and GeoIP lookups in the background. MergeInExtraInfo and
 * CSVReportBuilder.ToReportString later block until those lookups finish and swap the placeholders
 * for real values, so every Add must happen before the first GetResults call.
 */
using System;
using System.Text;
using Obvilin.Client.LocalDatabase;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using ReadOnlyCollectionsInterfaces;
using System.Net;
using System.Net.Mail;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface.Annotations;



namespace Obvilin.Client.Core
{
    /// <summary>
    /// Keeps no state of its own; each report call creates its own ExtraInfoLookup and
    /// CSVReportBuilder.
    /// </summary>
    class ReportManager
    {
        /// <summary>
        /// Chooses which settings CreateReportForDates reads and which date window it builds.
        /// </summary>
        private enum ReportMode
        {
            Daily,
            Weekly
        }

        /// <summary>
        /// Only affects forced sends for the daily report. LastPeriod picks yesterday; anything
        /// else picks today. For the weekly report it is checked even when the send is not forced:
        /// CurrentPeriod picks the current Monday-based week, and anything else picks the previous
        /// week.
        /// </summary>
        public enum ForceSendingMode
        {
            LastPeriod,
            CurrentPeriod
        }

        /// <summary>
        /// Orders arrays lexicographically element by element, so [10,0,0,1] sorts before
        /// [10,0,0,2] because index 3 differs first. A shorter array whose elements all match sorts
        /// first, so [1,2] comes before [1,2,3].
        /// </summary>
        public sealed class ArrayComparer<T> : IComparer<T[]> where T : IComparable<T>
        {
            public static readonly ArrayComparer<T> Instance = new ArrayComparer<T>();

            public static int Compare(T[] x, T[] y)
            {
                if (ReferenceEquals(x, y))
                    return 0;

                // A null array sorts after any non-null array.
                if (x == null)
                    return 1;

                if (y == null)
                    return -1;

                var lengthX = x.Length;
                var lengthY = y.Length;

                var length = lengthX < lengthY ? lengthX : lengthY;

                for (var i = 0; i < length; i++)
                {
                    var compare = x[i].CompareTo(y[i]);
                    if (compare != 0)
                        return compare;
                }

                if (lengthX == lengthY)
                    return 0;

                // The common prefix is equal here, so the shorter array comes first.
                return (lengthX < lengthY) ? -1 : 1;
            }

            /// <summary>
            /// Private, so the shared Instance is the only object of this type.
            /// </summary>
            private ArrayComparer()
            {
            }

            int IComparer<T[]>.Compare(T[] x, T[] y)
            {
                return Compare(x, y);
            }
        }

        /// <summary>
        /// Gives the byte form of an address for sorting. An unparsable string gives an empty
        /// array, which sorts before every real address. IPv4 gives 4 bytes and IPv6 gives 16, and
        /// the two are compared by their leading bytes, so mixed families interleave.
        /// </summary>
        private byte[] SortKey(string ipaddr)
        {
            var addr = IPInterning.TryParse(ipaddr);
            if (addr == null)
                return new byte[0];

            return addr.GetAddressBytes();
        }

        /// <summary>
        /// Covers one whole local day: a date at 15:30 becomes the range 00:00 to 00:00 of the next
        /// day. The hourly breakdown is always included.
        /// </summary>
        private string GetDailyReport(Universe universe, DateTime date,
            ExtraInfoLookup extraInfoLookup, CSVReportBuilder csvReportBuilder)
        {
            var dtFrom = date.Date;
            var dtTo = dtFrom.AddDays(1);
            var includePerHour = true;
            return GetDateRangeReport(universe, dtFrom, dtTo, extraInfoLookup, csvReportBuilder, includePerHour);
        }

        private string GetDateRangeReport(Universe universe, DateTime startDate, DateTime endDate,
            [NotNull] ExtraInfoLookup lookup,
            [CanBeNull] CSVReportBuilder csvReportBuilder,
            bool includePerHour = false)
        {
            var sb = new StringBuilder();

            // The query runs in UTC. ToUniversalTime treats Local and Unspecified inputs as local
            // time, so the range boundaries are local midnights.
            var dtFrom = startDate.ToUniversalTime();
            var dtTo = endDate.ToUniversalTime();

            var recordedBlocksService = new RecordedBlocksService(universe.RepositoryFactory);

            var cbs = recordedBlocksService.GetContinuousBlocks(dtFrom, dtTo, onlyReportableSingleIPs: true);

            // When there are no blocks, nothing is added to the lookup or the CSV builder. The
            // builder then stays empty, and the report gets no attachment.
            if (!cbs.Any())
            {
                sb.AppendLine("No activity");
                sb.AppendLine();
                sb.AppendLine();


                return sb.ToString();
            }


            sb.AppendLine();
            sb.AppendFormat(
                "{0} {1} {2}",
                "IP address".PadRight(20),
                "Times",
                "Host name and country");

            sb.AppendLine();
            sb.AppendFormat(
                "{0} {1} {2}",
                string.Empty.PadRight(20, '-'),
                string.Empty.PadLeft(5, '-'),
                "-------------------------------");
            sb.AppendLine();

            var grouped = cbs
                .GroupBy(p => p.IPAddressEnd)
                .OrderBy(gr => SortKey(gr.Key), ArrayComparer<byte>.Instance);

            // Collects one (timestamp, parsed address) pair per block. Only the timestamps feed
            // the hourly breakdown.
            var xx = new List<Tuple<DateTime, IPAddress>>();

            foreach (var gr in grouped)
            {
                var ip = gr.Key;
                var count = gr.Count();
                wLog2.Log(string.Format("Assembling for {0}", ip));


                sb.AppendFormat("{0} {1} {2}; {3} ({4})",
                    ip.PadRight(20),
                    count.ToString().PadLeft(5),
                    CSVReportBuilder.HostnamePlaceholderForIP(ip),
                    CSVReportBuilder.CountryNamePlaceholderForIP(ip),
                    CSVReportBuilder.CountryCodePlaceholderForIP(ip));
                sb.AppendLine();

                var address = gr.Key;
                // The result can be null when the string does not parse; ExtraInfoLookup.Add then
                // only logs it.
                var ipa = IPInterning.TryParse(address);

                // Gather up all date/time to IP mappings for extra table
                xx.AddRange(gr.Select(cb => Tuple.Create(cb.LineageCreatedTimestamp, ipa)));

                // Starts background lookups the first time an address is seen. The weekly report
                // shares one lookup across its seven daily sections and the whole-week section, so
                // each address is resolved once.
                lookup.Add(ipa);

                // Daily sections inside the weekly report pass a null builder, so that CSV holds
                // only the whole-week totals.
                if (csvReportBuilder != null)
                    csvReportBuilder.WriteReportRow(ip, count);
            }

            if (includePerHour)
            {
                // Per-hour daily report

                sb.AppendLine();
                sb.AppendLine("Hourly breakdown (blocks per hour)");

                // Buckets blocks by hour of local time. ToLocalTime treats an Unspecified
                // timestamp as UTC and leaves a Local one unchanged.
                var d = xx.GroupBy(p =>
                {
                    var localTime = p.Item1;
                    localTime = localTime.ToLocalTime();
                    return localTime.Hour;
                }).ToDictionary(p => p.Key, p => p.Count());

                // Prints all 24 hours zero-padded, so hour 7 with three blocks prints "07  x3". An
                // hour with no blocks prints its label only.
                foreach (var i in Enumerable.Range(0, 24))
                {
                    var count = d.ContainsKey(i) ? d[i] : 0;

                    sb.AppendFormat(
                        "{0}  {1}",
                        i.ToString().PadLeft(2, '0'),
                        count == 0 ? "" : "x" + count);
                    sb.AppendLine();
                }
            }

            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Stamped with local time, the machine's FQDN and the executing assembly's version.
        /// </summary>
        private string GetFooter()
        {
            return "Generated " +
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                " for machine " + Utilities.GetLocalhostFQDN() +
                " by Obvilin v" +
                Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Returns null when no report is due or no recipient is known. When the weekly report has
        /// never been sent and the send is not forced, it returns a Report with no mail, carrying
        /// only NextDate.
        /// </summary>
        public Report CreateWeeklyReport(Universe universe,
            [CanBeNull] string forceSendToRecipient = null,
            ForceSendingMode? forceSendingMode = null)
        {
            var forceSend = forceSendToRecipient != null;
            var reportScope = CreateReportForDates(universe, ReportMode.Weekly, forceSend, forceSendingMode);

            // Dates is null only in the never-sent, unforced weekly case of CreateReportForDates.
            if ((reportScope != null) && (reportScope.Dates == null))
            {
                return new Report(null, reportScope.NextDate, null, null);
            }

            // Check if time for report
            var noDataInTimePeriod = reportScope == null || !reportScope.Dates.Any();

            // Weekly scopes always carry seven dates, so no data here means the scope itself was
            // null. Forced or not, the result is null.
            if (noDataInTimePeriod && !forceSend)
                return null;

            if (forceSend && noDataInTimePeriod)
                return null;

            // Check that we have recipient for report
            var emailToUse = forceSend ? forceSendToRecipient : reportScope.OriginalEmailRecipient;

            if (string.IsNullOrEmpty(emailToUse))
                return null;


            var extraInfoLookup = new ExtraInfoLookup(universe);


            var dates = reportScope.Dates;
            var nl = Environment.NewLine;

            // Report for each date
            var dayReports = dates.Select(date =>
                "- " +
                date.ToString("yyyy-MM-dd") + " ---" + nl +
                GetDailyReport(universe, date, extraInfoLookup, null)
            ).ToArray();

            // Report for whole weeek
            // Include detailed as part of weekly CSV report
            var weekRange =
                dates.First().ToString("yyyy-MM-dd") + " - " +
                dates.Last().ToString("yyyy-MM-dd");

            // The file is named after the first and last day, for example
            // WeeklyObvilinReport_<first>_<last>.csv.
            var csvFile = "WeeklyObvilinReport_" +
                          dates.First().ToString("yyyy-MM-dd") + "_" +
                          dates.Last().ToString("yyyy-MM-dd") + ".csv";

            // Dates is sorted ascending by ReportScope, so First is the week's Monday and Last is
            // its Sunday.
            var dtFrom = dates.First();
            var dtTo = dates.Last();
            const bool includePerHour = true;

            var csvReportBuilder = new CSVReportBuilder(csvFile);
            // Passing the last day plus one makes the range end at the following Monday 00:00, so
            // Sunday is fully included.
            var weekReport =
                "-- All Week ------ " + nl +
                GetDateRangeReport(universe, dtFrom, dtTo.AddDays(1), extraInfoLookup, csvReportBuilder, includePerHour);

            var combinedReport = "Report for week " + weekRange + nl + nl +
                                 weekReport + nl +
                                 string.Join(nl, dayReports) + nl + nl +
                                 GetFooter();

            // Blocks until every lookup started above has finished, then fills in the host and
            // country placeholders.
            combinedReport = MergeInExtraInfo(extraInfoLookup, combinedReport);

            var mm = new MailMessage
            {
                Subject = string.Format("Weekly Obvilin report ({0}, {1})", Utilities.GetLocalhostFQDN(), weekRange),
                Body = combinedReport
            };

            // Accepts commas or semicolons as separators and skips blank entries, so "a@x;;b@y"
            // yields two recipients.
            var recipients = emailToUse.Split(',', ';');

            foreach (var recipient in recipients)
                if (!string.IsNullOrWhiteSpace(recipient))
                    mm.To.Add(recipient);

            // The Report constructor renders the CSV through the same lookup; its results are
            // cached by then, so no further waiting happens.
            return new Report(mm, reportScope.NextDate, csvReportBuilder, extraInfoLookup);
        }

        /// <summary>
        /// Replaces the three placeholders for each looked-up address. A missing DNS entry becomes
        /// an empty host name; a missing GeoIP result becomes "??" for the country name and
        /// "Unknown" for the code. Placeholders only match when the IPAddress text equals the
        /// string they were written with.
        /// </summary>
        private static string MergeInExtraInfo(ExtraInfoLookup extraInfoLookup, string weeklyReport)
        {
            var combinedReport = weeklyReport;

            var results = extraInfoLookup.GetResults();

            foreach (var result in results)
            {
                var address = result.Key.ToString();

                var tuple = result.Value;

                var geoIPResult = tuple.Item2;
                var hostEntry = tuple.Item1;

                var ipHostEntryHostName = hostEntry == null ? "" : hostEntry.HostName;
                var geoIPResultCountryName = geoIPResult == null ? "??" : geoIPResult.CountryName;
                var geoIPResultCountryCode = geoIPResult == null ? "Unknown" : geoIPResult.CountryCode;

                combinedReport = combinedReport.Replace(
                    CSVReportBuilder.HostnamePlaceholderForIP(address),
                    ipHostEntryHostName);

                combinedReport = combinedReport.Replace(
                    CSVReportBuilder.CountryNamePlaceholderForIP(address),
                    geoIPResultCountryName);

                combinedReport = combinedReport.Replace(
                    CSVReportBuilder.CountryCodePlaceholderForIP(address),
                    geoIPResultCountryCode);
            }

            return combinedReport;
        }

        /// <summary>
        /// Follows the same due, data and recipient checks as the weekly report, but covers a
        /// single day and writes CSV rows for it.
        /// </summary>
        public Report CreateDailyReport(Universe universe,
            [CanBeNull] string forceSendToRecipient = null,
            ForceSendingMode? forceSendingMode = null)
        {
            var forceSend = forceSendToRecipient != null;
            var reportScope = CreateReportForDates(universe, ReportMode.Daily, forceSend, forceSendingMode);

            wLog2.Log(string.Format("CreateDailyReport, report scope, {0}", reportScope));

            // Check that it's time to send report, and that we have data for period
            var noDataInTimePeriod = reportScope == null || !reportScope.Dates.Any();

            wLog2.Log(string.Format("CreateDailyReport, forceSend {0} nodata {1}", forceSendToRecipient, noDataInTimePeriod));

            if (noDataInTimePeriod && !forceSend)
                return null;

            if (forceSend && noDataInTimePeriod)
                return null;

            // Check that we have recipient for report
            var emailToUse = forceSend ? forceSendToRecipient : reportScope.OriginalEmailRecipient;

            wLog2.Log(string.Format("CreateDailyReport, emailToUse {0}", emailToUse));

            if (string.IsNullOrEmpty(emailToUse))
                return null;


            var extraInfoLookup = new ExtraInfoLookup(universe);
            var nl = Environment.NewLine;
            // The daily scope always holds exactly one date, so First is that day.
            var date = reportScope.Dates.First(); // Only 1 date when daily
            var dateString = date.ToString("yyyy-MM-dd");
            var csvReportBuilder = new CSVReportBuilder("DailyObvilinReport_" + dateString + ".csv");
            var dayReport = GetDailyReport(universe, date, extraInfoLookup, csvReportBuilder);
            wLog2.Log(string.Format("CreateDailyReport, dayReport length {0}", dayReport == null ? "null" : dayReport.Length.ToString()));
            var combinedReport = "Report for " + dateString + nl + nl
                                 + dayReport + nl + nl + GetFooter();

            combinedReport = MergeInExtraInfo(extraInfoLookup, combinedReport);

            var mm = new MailMessage();

            mm.Subject = string.Format("Daily Obvilin report ({0}, {1})", Utilities.GetLocalhostFQDN(), dateString);
            mm.Body = combinedReport;

            // Recipients are split by the MailSender helper, unlike the weekly report's own
            // comma-or-semicolon split.
            foreach (var recipient in MailSender.RecipientsFromSemicolonSeparatedString(emailToUse))
                mm.To.Add(recipient);

            return new Report(mm, reportScope.NextDate, csvReportBuilder, extraInfoLookup);
        }

        /// <summary>
        /// Only checks that the value is non-blank and contains '@'. It returns the string
        /// unchanged, so one setting can still hold several addresses.
        /// </summary>
        private static string ValidEmailAddressGiven(string email)
        {
            if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
                return null;

            return email;
        }

        /// <summary>
        /// Reads the settings on every call. For a daily report, a forced send covers today, or
        /// yesterday with LastPeriod. Otherwise the report covers yesterday once today has passed
        /// the day of the last send, or today if nothing was ever sent. For a weekly report, the
        /// previous full week is due once the last send is on or before the previous Monday.
        /// </summary>
        private ReportScope CreateReportForDates(Universe universe, ReportMode reportMode, bool force,
            ForceSendingMode? forceSendingMode = null)
        {
            var settings = new Settings(universe.RepositoryFactory);
            var sendDailyReportTo = settings.SendDailyReportTo;
            var sendDailyReportLast = settings.SendDailyReportLast;
            var sendWeeklyReportTo = settings.SendWeeklyReportTo;
            var sendWeeklyReportLast = settings.SendWeeklyReportLast;
            var today = DateTime.Today;

            switch (reportMode)
            {
                case ReportMode.Daily:
                {
                    var email = sendDailyReportTo == null ? null : ValidEmailAddressGiven(sendDailyReportTo);

                    if (force)
                    {
                        if (forceSendingMode == ForceSendingMode.LastPeriod)
                            return new ReportScope(today, email, today.AddDays(-1));

                        return new ReportScope(today, email, today);
                    }

                    if (sendDailyReportLast.HasValue)
                    {
                        // For example, a last send on a Monday makes Tuesday the first day a new
                        // report is due. That report then covers Monday.
                        var nextReportDate = sendDailyReportLast.Value.Date.AddDays(1);
                        var yesterday = today.AddDays(-1);

                        if (today >= nextReportDate)
                            return new ReportScope(today, email, yesterday);

                        return null;
                    }

                    // Never sent before, so the first report covers the current, still-running
                    // day.
                    return new ReportScope(today, email, today);
                }

                case ReportMode.Weekly:
                {
                    var email = sendWeeklyReportTo == null ? null : ValidEmailAddressGiven(sendWeeklyReportTo);

                    // A forced weekly send ignores the stored last-send date entirely.
                    DateTime? lastSent = null;
                    if (!force)
                    {
                        lastSent = sendWeeklyReportLast.HasValue
                            ? sendWeeklyReportLast.Value.Date
                            : (DateTime?)null;
                    }

                    var monday = FindMonday(today);
                    var previousMonday = monday.AddDays(-7);
                    // The default window runs from the previous Monday through the Sunday just
                    // before this Monday.
                    var firstDate = previousMonday;

                    if (forceSendingMode == ForceSendingMode.CurrentPeriod)
                        firstDate = monday;

                    var dates = new List<DateTime>();
                    for (var i = 0; i < 7; i++)
                        dates.Add(firstDate.AddDays(i));

                    if (force)
                        return new ReportScope(monday, email, dates.ToArray());

                    // For example, on a Wednesday with the last send on the previous week's Monday
                    // or earlier, last week is reported and NextDate becomes this Monday.
                    if (lastSent.HasValue && lastSent.Value <= previousMonday)
                        return new ReportScope(monday, email, dates.ToArray());

                    // Never sent: the scope carries null dates, and CreateWeeklyReport turns that
                    // into a Report with no mail.
                    if (!lastSent.HasValue)
                        return new ReportScope(monday, email, null);

                    return null;
                }

                default:
                    throw new ArgumentOutOfRangeException("reportMode");
            }
        }

        /// <summary>
        /// Returns the Monday on or before the date, treating Sunday as the last day of the week: a
        /// Sunday maps back six days.
        /// </summary>
        private DateTime FindMonday(DateTime todayX)
        {
            var date = todayX.Date;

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
        /// Collects CSV rows with placeholders in memory. The header is written only when the first
        /// row arrives, so a builder with no rows renders as an empty string.
        /// </summary>
        internal class CSVReportBuilder
        {
            private static char Semicolon = ';';

            [NotNull] private readonly string _filename;
            [CanBeNull] private StringBuilder _sb; // CSV

            public string Filename
            {
                get
                {
                    return _filename;
                }
            }

            public CSVReportBuilder(string filename)
            {
                _filename = filename;
            }

            /// <summary>
            /// Produces keys of the form "$&lt;ip&gt;$&lt;type&gt;$". The text report and the CSV
            /// both use this form, so one lookup result can fill both.
            /// </summary>
            private static string PlaceholderForIP(string ip, string type)
            {
                return "$" + ip + "$" + type + "$";
            }

            [NotNull]
            [Pure]
            public static string HostnamePlaceholderForIP(string ip)
            {
                return PlaceholderForIP(ip, "Hostname");
            }

            [NotNull]
            [Pure]
            public static string CountryNamePlaceholderForIP(string ip)
            {
                return PlaceholderForIP(ip, "CountryName");
            }

            [NotNull]
            [Pure]
            public static string CountryCodePlaceholderForIP(string ip)
            {
                return PlaceholderForIP(ip, "CountryCode");
            }

            public void WriteReportRow([NotNull] string ipAddress, int count)
            {
                if (_sb == null)
                {
                    _sb = new StringBuilder("IP address;Occurrences;Hostname;Country;Country code", 512);
                    _sb.AppendLine();
                }

                _sb.Append(ipAddress);
                _sb.Append(Semicolon);
                _sb.Append(count);
                _sb.Append(Semicolon);
                _sb.Append(HostnamePlaceholderForIP(ipAddress));
                _sb.Append(Semicolon);
                _sb.Append(CountryNamePlaceholderForIP(ipAddress));
                _sb.Append(Semicolon);
                _sb.Append(CountryCodePlaceholderForIP(ipAddress));
                _sb.AppendLine();
            }

            /// <summary>
            /// Blocks on the lookup's results, then fills in the placeholders. Country names
            /// containing a semicolon are wrapped in double quotes so they stay one field; host
            /// names and codes are inserted as they are.
            /// </summary>
            [NotNull]
            public string ToReportString([NotNull] ExtraInfoLookup lookup)
            {
                if (_sb == null)
                    return "";

                var csvReport = _sb.ToString();

                var results = lookup.GetResults();

                foreach (var result in results)
                {
                    var address = result.Key;

                    if (address == null)
                    {
                        continue;
                    }

                    var stringAddress = address.ToString();

                    var tuple = result.Value;

                    var geoIPResult = tuple.Item2 ?? new GeoIPResult(stringAddress, "??", "Unknown");
                    var hostEntry = tuple.Item1;

                    var ipHostEntryHostName = hostEntry == null ? "" : hostEntry.HostName;
                    var geoIPResultCountryName = geoIPResult.CountryName;
                    var geoIPResultCountryCode = geoIPResult.CountryCode;

                    csvReport = csvReport.Replace(
                        HostnamePlaceholderForIP(stringAddress),
                        ipHostEntryHostName);

                    csvReport = csvReport.Replace(
                        CountryNamePlaceholderForIP(stringAddress),
                        (geoIPResultCountryName.Contains(Semicolon)) ? "\"" + geoIPResultCountryName + "\"" : geoIPResultCountryName);

                    csvReport = csvReport.Replace(
                        CountryCodePlaceholderForIP(stringAddress),
                        geoIPResultCountryCode);
                }

                return csvReport;
            }

            /// <summary>
            /// Returns the rows with placeholders still in them.
            /// </summary>
            [NotNull]
            [Pure]
            public override string ToString()
            {
                if (_sb == null)
                    return "";

                return _sb.ToString();
            }
        }

        /// <summary>
        /// Resolves host names and GeoIP data for each address of one report in the background. Add
        /// starts the work and GetResults collects it.
        /// </summary>
        internal class ExtraInfoLookup
        {
            private Universe _universe;
            private readonly HashSet<IPAddress> _addresses = new HashSet<IPAddress>();
            private readonly ConcurrentDictionary<IPAddress, IPHostEntry> _hostEntries = new ConcurrentDictionary<IPAddress, IPHostEntry>();
            private readonly ConcurrentDictionary<IPAddress, GeoIPResult> _geoIPResults = new ConcurrentDictionary<IPAddress, GeoIPResult>();
            private readonly ConcurrentBag<Task> _tasks = new ConcurrentBag<Task>();
            /// <summary>
            /// Stays null until the first GetResults call; after that, the snapshot is fixed and
            /// later Adds are not reflected.
            /// </summary>
            private Dictionary<IPAddress, Tuple<IPHostEntry, GeoIPResult>> _results = null;

            public ExtraInfoLookup(Universe universe)
            {
                _universe = universe;
            }

            /// <summary>
            /// Waits in five-second slices with no overall limit until every task registered by Add
            /// has finished. It then builds the result map and reuses it on every later call.
            /// </summary>
            public Dictionary<IPAddress, Tuple<IPHostEntry, GeoIPResult>> GetResults()
            {
                if (_results != null)
                    return _results;

                while (!Task.WaitAll(_tasks.ToArray(), TimeSpan.FromSeconds(5))) ;

                // Every added non-null address gets an entry, even when its lookups produced nothing; a
                // missing host entry or GeoIP result appears as null inside the tuple and callers
                // substitute defaults.
                _results = _addresses.Where(i => i != null).ToDictionary(i => i, i => Tuple.Create(
                    _hostEntries.GetOrDefault(i), _geoIPResults.GetOrDefault(i)));
                return _results;
            }

            public void Add(IPAddress address)
            {
                // Each distinct address is looked up only once, however often it is added.
                if (_addresses.Contains(address)) return;
                _addresses.Add(address);

                // A null address is still recorded in the set before this check; GetResults leaves
                // it out of its results.
                if (address == null)
                {
                    wLog2.Log("Address is null!?!?", LogSeverity.Error);
                    return;
                }

                // The outer task runs the GeoIP lookup and a DNS reverse lookup side by side, and
                // finishes once both of those tasks have completed.
                var task = Task.Factory.StartNew(() =>
                {
                    var lookupTask = GeoIPClient.Lookup(address, _universe);
                    lookupTask.ContinueWith(t => _geoIPResults[address] = t.Result);

                    var dnsTask = Task.Factory.StartNew(() =>
                    {
                        // A failed DNS lookup gives a null entry, which later becomes an empty
                        // host name.
                        try
                        {
                            return Dns.GetHostEntry(address);
                        }
                        catch
                        {
                            return null;
                        }
                    });
                    dnsTask.ContinueWith(t => {
                        if (address == null)
                        {
                            wLog2.Log("DNS Task; Address is null!?!?", LogSeverity.Error);
                            return;
                        }
                        _hostEntries[address] = t.Result;
                    });

                    var innerTasks = new Task[] { lookupTask, dnsTask };

                    // Waits in five-second slices until both lookups are done.
                    while (!Task.WaitAll(innerTasks, TimeSpan.FromSeconds(5)))
                    {
                    }
                });
                // Registered so that GetResults waits for this address.
                _tasks.Add(task);
            }
        }

        /// <summary>
        /// Holds the finished mail, the CSV text and the date passed in as the scope's NextDate.
        /// The mail is null for the never-sent weekly case, and the CSV fields are null when no
        /// builder was given.
        /// </summary>
        public class Report
        {
            [CanBeNull] private readonly MailMessage _mailMessage;
            [CanBeNull] private readonly string _csvReportFilename;
            [CanBeNull] private readonly string _csvReportContents;
            private readonly DateTime _latestDateTime;

            [CanBeNull]
            public string CSVReportContents
            {
                get
                {
                    return _csvReportContents;
                }
            }

            [CanBeNull]
            public string CSVReportFilename
            {
                get
                {
                    return _csvReportFilename;
                }
            }

            [CanBeNull]
            public MailMessage MailMessage
            {
                get
                {
                    return _mailMessage;
                }
            }

            public DateTime LatestDateTime
            {
                get
                {
                    return _latestDateTime;
                }
            }

            /// <summary>
            /// Stores the values as given; the internal overload derives the CSV filename and
            /// contents from a builder and lookup.
            /// </summary>
            private Report([CanBeNull] MailMessage mailMessage, DateTime latestDateTime,
                [CanBeNull] string csvReportFilename, [CanBeNull] string csvReportContents)
            {
                _mailMessage = mailMessage;
                _latestDateTime = latestDateTime;
                _csvReportFilename = csvReportFilename;
                _csvReportContents = csvReportContents;
            }

            // ReSharper disable once ParameterTypeCanBeEnumerable.Local
            internal Report([CanBeNull] MailMessage mailMessage, DateTime latestDateTime,
                [CanBeNull] CSVReportBuilder csvReportBuilder, [NotNull] ExtraInfoLookup lookup)
                : this(mailMessage, latestDateTime,
                    csvReportBuilder == null ? null : csvReportBuilder.Filename,
                    csvReportBuilder == null ? null : csvReportBuilder.ToReportString(lookup))
            {
            }

            /// <summary>
            /// First CSV attachment
            /// </summary>
            [CanBeNull]
            public System.Net.Mail.Attachment CSVReportAsAttachment
            {
                // Creates a new attachment over a fresh MemoryStream of UTF-8 bytes on each
                // access. It returns null when there is no filename, or when the CSV is empty
                // because no rows were written.
                get
                {
                    if (_csvReportFilename == null)
                        return null;

                    // CSV
                    if (!string.IsNullOrEmpty(_csvReportContents))
                    {
                        var bytes = Encoding.UTF8.GetBytes(_csvReportContents);
                        var ms3 = new MemoryStream(bytes);
                        var attachment3 = new System.Net.Mail.Attachment(ms3, _csvReportFilename, "text/csv");

                        return attachment3;
                    }

                    return null;
                }
            }
        }

        // ReSharper disable once ClassNeverInstantiated.Global
        public class ReportScope
        {
            /// <summary>
            /// NextDate is today for daily scopes and the current week's Monday for weekly ones.
            /// Dates is an ascending copy, or null.
            /// </summary>
            private readonly DateTime _nextDate;
            private readonly DateTime[] _dates;
            private readonly string _originalEmailRecipient;

            /// <summary>
            /// Passing null explicitly as the params array keeps Dates null, which is how the
            /// never-sent weekly case is signalled.
            /// </summary>
            public ReportScope(DateTime nextDate, string originalEmailRecipient, params DateTime[] dates)
            {
                _originalEmailRecipient = originalEmailRecipient;
                _nextDate = nextDate;
                // Sorted so callers can treat First and Last as the earliest and latest day.
                _dates = dates == null
                    ? null
                    : dates.OrderBy(dt => dt).ToArray();
            }

            public DateTime NextDate
            {
                [UsedImplicitly]
                get
                {
                    return _nextDate;
                }
            }

            [CanBeNull]
            public DateTime[] Dates
            {
                get
                {
                    return _dates;
                }
            }

            [CanBeNull]
            public string OriginalEmailRecipient
            {
                get
                {
                    return _originalEmailRecipient;
                }
            }

            [Pure]
            public override string ToString()
            {
                // Used for logging the scope in CreateDailyReport.
                return string.Format("<ReportScope OriginalEmailRecipient: {0}, Dates: {1}, NextDate: {2}>",
                    _originalEmailRecipient, string.Join(", ", _dates), _nextDate);
            }
        }

        
    }
}
