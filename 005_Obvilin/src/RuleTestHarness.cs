/*
 * Builds and runs a small rule test suite. RunSuiteAsync creates a dated data folder, a
 * file-backed logger factory and one RuleTestContext, registers named steps, then awaits
 * TestSuite.RunAsync. Each step sets a reference time through SetNow and checks EvaluateRule
 * results with ExpectTrue, ExpectFalse or Expect, and any failing check throws. RuleTestContext
 * turns each evaluation into an EvaluationRequest against its BlockDatabase, with RuleSetResolver
 * answering lookups for its single RuleSet. TestSuite runs steps in the order they were added,
 * stops at the first exception and rethrows it with the step and context names.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Threading.Tasks;

public static partial class RuleTestHarness {
    /// <summary>
    /// Steps run in the order they are added here. Each step lambda receives the context and must
    /// throw to signal failure, because RunAsync treats a step that returns as passed.
    /// </summary>
    internal static async Task RunSuiteAsync(AppContext input) {
        var suite = new TestSuite();
        Console.WriteLine("Starting test.");
        // TestSuite has no field initializers, so contexts and steps must be assigned here before
        // AddStep or RunAsync touch them.
        suite.contexts = new List<ITestContext>();
        DefaultDatabaseFactory databaseFactory = new DefaultDatabaseFactory();
        // The folder name is the fixed prefix followed by the current UTC day in yyyy-MM-dd form,
        // so runs on the same UTC day share one folder.
        string folderName = string.Format("SpeandProcess3\\{0:yyyy-MM-dd}", DateTime.UtcNow);
        FolderPath folder = input.GetDataFolder().Child(folderName);
        // The log file sits under this folder, so the directory has to exist before
        // FileLoggerFactory opens it on the next line.
        folder.EnsureDirectory();
        // Only one context is registered, so each step's lambda runs exactly once, against
        // RuleTestContext.
        suite.contexts.Add(new RuleTestContext(databaseFactory, folder, new FileLoggerFactory(folder.GetFile("TestLogs"))));
        suite.steps = new List<(string, Action<ITestContext>)>();
        // Uses the same ValueSet {5} and TypeSpecific1 on both sides of 14:00:00. At 13:59:59 the
        // HighSetting and TestAction tags must both match, and at 14:00:01 TestAction must not.
        suite.AddStep("Defaults", context => {
            AccountItem before = new AccountItem(null, MakeUtcDate(2021, 8, 27, 13, 59, 59));
            // SetNow always gets the same time as the item evaluated next, so the record fed to
            // the database and the evaluated item agree.
            context.SetNow(before.GetTimeOrDefault());
            context.ExpectTrue(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("HighSetting")), string.Format("DayOfWeek is actually [{0}], because 13:59 of 27/08/2021 is a Saturday (6).", before));
            context.ExpectTrue(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("TestAction")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek is actually [{0}], because 13:59 of 27/08/2021 is a Saturday (6).", before));
            AccountItem after = new AccountItem(null, MakeUtcDate(2021, 8, 27, 14, 00, 01));
            context.SetNow(after.GetTimeOrDefault());
            context.ExpectFalse(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("TestAction")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek should be Saturday (6), did you really run this test at [{0}]?", after));
        });
        // Mirrors Defaults around 07:00:00. At 07:00:01 HighSetting and Speand1Action_17_42 must
        // match, and at 06:59:59 Speand1Action_17_42 must not.
        suite.AddStep("AgeCheck", context => {
            AccountItem after = new AccountItem(null, MakeUtcDate(2021, 8, 27, 7, 0, 1));
            context.SetNow(after.GetTimeOrDefault());
            context.ExpectTrue(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("HighSetting")), string.Format("DayOfWeek is actually [{0}], because 13:59 of 27/08/2021 is a Saturday (6).", after));
            context.ExpectTrue(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("Speand1Action_17_42")), string.Format("DayOfWeek is actually [{0}], because 13:59 of 27/08/2021 is a Saturday (6).", after));
            AccountItem before = new AccountItem(null, MakeUtcDate(2021, 8, 27, 6, 59, 59));
            context.SetNow(before.GetTimeOrDefault());
            context.ExpectFalse(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(5L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("Speand1Action_17_42")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek should be Saturday (6), did you really run this test at [{0}]?", before));
        });
        // Same shape as Defaults, with ValueSet {6} and TypeSpecific2, and the same 13:59:59
        // versus 14:00:01 split.
        suite.AddStep("TypeCheck1", context => {
            AccountItem before = new AccountItem(null, MakeUtcDate(2021, 6, 30, 13, 59, 59));
            context.SetNow(before.GetTimeOrDefault());
            context.ExpectTrue(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("DayOfWeek is actually [{0}], because 13:59 of 30/06/2021 is a Wednesday (3).", before));
            context.ExpectTrue(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("TestAction")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek is actually [{0}], because 13:59 of 30/06/2021 is a Wednesday (3).", before));
            AccountItem after = new AccountItem(null, MakeUtcDate(2021, 6, 30, 14, 00, 01));
            context.SetNow(after.GetTimeOrDefault());
            context.ExpectFalse(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("TestAction")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek should be Wednesday (3), did you really run this test at [{0}]?", after));
        });
        // The matching time here is exactly 07:00:00, so the expectations require that instant to
        // match while 06:59:59 does not.
        suite.AddStep("TypeCheck2", context => {
            AccountItem after = new AccountItem(null, MakeUtcDate(2021, 6, 1, 7, 0, 0));
            context.SetNow(after.GetTimeOrDefault());
            context.ExpectTrue(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("DayOfWeek is actually [{0}], because 13:59 of 30/06/2021 is a Wednesday (3).", after));
            context.ExpectTrue(context.EvaluateRule(after, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("Speand1Action_17_42")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek is actually [{0}], because 13:59 of 01/06/2021 is a Tuesday (3).", after));
            AccountItem before = new AccountItem(null, MakeUtcDate(2021, 6, 1, 6, 59, 59));
            context.SetNow(before.GetTimeOrDefault());
            context.ExpectFalse(context.EvaluateRule(before, ComparisonOperator.MultiIsOneOf, new AccountItem(new ValueSet(ImmutableHashSet<long>.Empty.Add(6L))), DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("Speand1Action_17_42")), string.Format("DayOfWeek shouldn't be changed for time-zone reasons, DayOfWeek should be Wednesday (3), did you really run this test at [{0}]?", before));
        });
        // Compares with FilterFlags.None. At 07:15 both the 08:15 target (HighSetting) and the
        // 17:15 target (TestAction) must count as Equals. From the earlier time, the 08:15 target
        // must fail Equals but pass LessThan.
        suite.AddStep("In", context => {
            AccountItem now = new AccountItem(null, MakeUtcDate(2021, 8, 27, 7, 15, 0));
            AccountItem morning = new AccountItem(null, MakeUtcTimestamp(2021, 8, 27, 8, 15, 0));
            AccountItem evening = new AccountItem(null, MakeUtcTimestamp(2021, 8, 27, 17, 15, 0));
            context.SetNow(now.GetTimeOrDefault());
            context.ExpectTrue(context.EvaluateRule(now, ComparisonOperator.Equals, morning, DefaultCalendar.GetObservedAt(), FilterFlags.None, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals.", now, morning));
            context.ExpectTrue(context.EvaluateRule(now, ComparisonOperator.Equals, evening, DefaultCalendar.GetObservedAt(), FilterFlags.None, new ContextTag("TestAction")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals.", now, evening));
            AccountItem earlier = new AccountItem(null, MakeUtcDate(2021, 6, 1, 6, 59, 59));
            context.SetNow(earlier.GetTimeOrDefault());
            context.ExpectFalse(context.EvaluateRule(earlier, ComparisonOperator.Equals, morning, DefaultCalendar.GetObservedAt(), FilterFlags.None, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals.", earlier, morning));
            context.ExpectTrue(context.EvaluateRule(earlier, ComparisonOperator.LessThan, morning, DefaultCalendar.GetObservedAt(), FilterFlags.None, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison LessThan.", earlier, morning));
        });
        suite.AddStep("In Date", context => {
            AccountItem now = new AccountItem(null, MakeUtcDate(2021, 8, 27, 7, 15, 0));
            // TruncateToDate leaves midnight targets on the 27th (same day as now), the 29th and
            // the 26th.
            AccountItem sameDay = new AccountItem(null, TruncateToDate(MakeUtcDate(2021, 8, 27, 7, 42, 0)));
            AccountItem laterDay = new AccountItem(null, TruncateToDate(MakeUtcDate(2021, 8, 29, 7, 42, 0)));
            AccountItem earlierDay = new AccountItem(null, TruncateToDate(MakeUtcDate(2021, 8, 26, 7, 42, 0)));
            // These targets keep only the time of day on the fixed 2000-01-01 base: 07:15, 07:03
            // and 07:58.
            AccountItem sameTime = new AccountItem(null, TimeOfDayFromEpoch(MakeUtcDate(2021, 8, 18, 7, 15, 0)));
            AccountItem earlierTime = new AccountItem(null, TimeOfDayFromEpoch(MakeUtcDate(2021, 8, 18, 7, 3, 0)));
            AccountItem laterTime = new AccountItem(null, TimeOfDayFromEpoch(MakeUtcDate(2021, 8, 18, 7, 58, 0)));
            context.SetNow(now.GetTimeOrDefault());
            // Under TypeSpecific2, a 07:15 now must compare equal to the same day's midnight. That
            // is the reason all three operators that include equality must hold against sameDay.
            foreach (ComparisonOperator comparison in new[] { ComparisonOperator.Equals, ComparisonOperator.LessThanOrEquals, ComparisonOperator.GreaterThanOrEquals }) {
                context.ExpectTrue(context.EvaluateRule(now, comparison, sameDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, sameDay, comparison));
                // For laterDay the expected value is true only for LessThanOrEquals. For Equals
                // and GreaterThanOrEquals the evaluation must return false.
                context.Expect(comparison == ComparisonOperator.LessThanOrEquals, context.EvaluateRule(now, comparison, laterDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("IgnoreDate not respected for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, laterDay, comparison));
                // Symmetric to the line above: earlierDay may match only under
                // GreaterThanOrEquals.
                context.Expect(comparison == ComparisonOperator.GreaterThanOrEquals, context.EvaluateRule(now, comparison, earlierDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("IgnoreDate not respected for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, earlierDay, comparison));
            }
            // Both "less" operators must accept the later day and reject the earlier one.
            foreach (ComparisonOperator comparison in new[] { ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEquals }) {
                context.ExpectTrue(context.EvaluateRule(now, comparison, laterDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, laterDay, comparison));
                context.ExpectFalse(context.EvaluateRule(now, comparison, earlierDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("IgnoreDate not respected for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, earlierDay, comparison));
            }
            // Both "greater" operators must reject the later day and accept the earlier one.
            foreach (ComparisonOperator comparison in new[] { ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEquals }) {
                context.ExpectFalse(context.EvaluateRule(now, comparison, laterDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, laterDay, comparison));
                context.ExpectTrue(context.EvaluateRule(now, comparison, earlierDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("HighSetting")), string.Format("IgnoreDate not respected for CurrentTime [{0}], TargetTime [{1}], Comparison {2}.", now, earlierDay, comparison));
            }
            // Identical inputs with two different tags must give opposite results, so the tag
            // alone decides the outcome here.
            context.ExpectTrue(context.EvaluateRule(now, ComparisonOperator.Equals, sameDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("Speand1Action_17_42")), string.Format("IgnoreDate not respected for CurrentTime [{0}], TargetTime [{1}].", now, sameDay));
            context.ExpectFalse(context.EvaluateRule(now, ComparisonOperator.Equals, sameDay, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific2, new ContextTag("Speand1_2_NotIn_3_4Action")), string.Format("IgnoreDate respected for CurrentTime [{0}], TargetTime [{1}].", now, sameDay));
            // Under TypeSpecific1 the base date differs (2000-01-01 against now's date), yet 07:15
            // must equal 07:15, while 07:03 and 07:58 must not.
            context.ExpectTrue(context.EvaluateRule(now, ComparisonOperator.Equals, sameTime, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals, BaseDate different, should be ignored.", now, sameTime));
            context.ExpectFalse(context.EvaluateRule(now, ComparisonOperator.Equals, earlierTime, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals.", now, earlierTime));
            context.ExpectFalse(context.EvaluateRule(now, ComparisonOperator.Equals, laterTime, DefaultCalendar.GetObservedAt(), FilterFlags.TypeSpecific1, new ContextTag("HighSetting")), string.Format("Check failed for CurrentTime [{0}], TargetTime [{1}], Comparison Equals.", now, laterTime));
        });
        // Assert(false, ...) always throws, so RunAsync reports this step and rethrows. As the
        // last step, it makes the awaited suite end with an exception after the earlier steps have
        // passed.
        suite.AddStep("Failure", context => {
            context.Assert(false, "Failure");
        });
        // Any step failure surfaces here as the exception thrown by RunAsync and propagates to the
        // caller.
        await suite.RunAsync();
    }
    /// <summary>
    /// Kind is Utc. Out-of-range parts, such as a month of 13, make the DateTime constructor throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static DateTime MakeUtcDate(int year, int month, int day, int hour, int minute, int second) {
        return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
    }
    /// <summary>
    /// Builds the same UTC DateTime as MakeUtcDate from the same arguments.
    /// </summary>
    internal static DateTime MakeUtcTimestamp(int year, int month, int day, int hour, int minute, int second) {
        return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
    }
    /// <summary>
    /// Date keeps the Kind and zeroes the time, so 07:42 on a given day becomes 00:00:00 of that
    /// day.
    /// </summary>
    internal static DateTime TruncateToDate(DateTime value) {
        return value.Date;
    }
    /// <summary>
    /// Moves the time of day onto a fixed base. For example, 07:15:00 on any day becomes 2000-01-01
    /// 07:15:00 UTC, so two values differ only in time of day.
    /// </summary>
    internal static DateTime TimeOfDayFromEpoch(DateTime value) {
        return new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc) + value.TimeOfDay;
    }
    /// <summary>
    /// All loggers it creates share one LogFileWriter, so every category writes to the same file.
    /// </summary>
    private sealed class FileLoggerFactory: ILoggerFactory, IDisposable {
        private AppConfig config;
        private LogFileWriter writer;
        /// <summary>
        /// Every created logger is kept here. Repeated CreateLogger calls add new entries and never
        /// reuse earlier ones.
        /// </summary>
        private List<FileLogger> loggers = new List<FileLogger>();
        public FileLoggerFactory(AppConfig config) {
            this.config = config;
            writer = new LogFileWriter(this.config);
        }
        public void Dispose() { }
        /// <summary>
        /// The category name is not used, so loggers cannot be told apart in the output.
        /// </summary>
        public ILogger CreateLogger(string categoryName) {
            FileLogger logger = new FileLogger(writer);
            loggers.Add(logger);
            return logger;
        }
        /// <summary>
        /// Providers passed in are ignored, and output only goes through FileLogger.
        /// </summary>
        public void AddProvider(ILoggerProvider provider) { }
    }
    /// <summary>
    /// Alternative ITestContext that evaluates rules by calling RuleEvaluator.Evaluate directly,
    /// with no database, clock or message handling.
    /// </summary>
    private sealed class StubTestContext: ITestContext {
        public StubTestContext() { }
        public string Name {
            get {
                return "TestFile";
            }
        }
        /// <summary>
        /// The prefix is prepended to the caller's message, and Assert throws only when the
        /// condition is false.
        /// </summary>
        public void ExpectTrue(bool condition, string message) {
            Assert(condition, "Expectation Met. Message: " + message);
        }
        public void ExpectFalse(bool condition, string message) {
            Assert(!condition, "Expectation Not Met. Message: " + message);
        }
        /// <summary>
        /// Dispatches on the expected value. For example, expected=false with actual=true ends in
        /// ExpectFalse and throws.
        /// </summary>
        public void Expect(bool expected, bool actual, string message) {
            if (expected) {
                ExpectTrue(actual, message);
                return;
            }
            ExpectFalse(actual, message);
        }
        /// <summary>
        /// Failure is signalled only by throwing a plain Exception, which is what
        /// TestSuite.RunAsync catches.
        /// </summary>
        public void Assert(bool condition, string message) {
            if (!condition) {
                throw new Exception("Failure. Message: " + message);
            }
        }
        /// <summary>
        /// No-op, so any time passed in has no effect on evaluations here.
        /// </summary>
        public void SetNow(DateTime now) { }
        public Task ProcessMessageAsync(string message) {
            return Task.CompletedTask;
        }
        public bool EvaluateRule(AccountItem current, ComparisonOperator comparison, AccountItem target, IFilterSource source, FilterFlags flags, CallerContext caller) {
            return RuleEvaluator.Evaluate(current, comparison, target, source, flags, caller);
        }
    }
    /// <summary>
    /// Serialises writes from every FileLogger onto one UTF-8 file stream.
    /// </summary>
    private sealed class LogFileWriter {
        private readonly AppConfig config;
        private readonly FileStream stream;
        private readonly StreamWriter writer;
        private readonly object sync = new object();
        public LogFileWriter(AppConfig config) {
            this.config = config;
            // File.OpenWrite creates the file if it does not exist and writes from offset zero.
            stream = File.OpenWrite(config.GetFullPath());
            writer = new StreamWriter(stream, TextEncodings.Utf8());
        }
        /// <summary>
        /// The lock keeps lines from concurrent loggers whole. Flushing after each line puts text
        /// on disk before a later step throws and ends the run.
        /// </summary>
        public void WriteLine(string line) {
            lock (sync) {
                writer.WriteLine(line);
                writer.Flush();
            }
        }
    }
    private sealed partial class RuleTestContext: ITestContext {
        /// <summary>
        /// The database field is what SetNow writes to and EvaluateRule queries, so both calls
        /// depend on it.
        /// </summary>
        private readonly DefaultDatabaseFactory databaseFactory;
        private readonly FolderPath folder;
        private readonly ILogger logger;
        private BlockDatabase database;
        private readonly RuleSet ruleSet;
        private readonly System.Net.IPAddress address;
        private readonly RuleSetResolver resolver;
        private readonly ILoggerFactory loggerFactory;
        /// <summary>
        /// Builds a rule set with the id pair TestId / Test File and no items or groups, wraps it
        /// in a resolver and fixes the address used for every record SetNow adds.
        /// </summary>
        public RuleTestContext(DefaultDatabaseFactory databaseFactory, FolderPath folder, ILoggerFactory loggerFactory) {
            this.databaseFactory = databaseFactory;
            this.folder = folder;
            this.loggerFactory = loggerFactory;
            // Created with an empty category, and handed to the RuleSet.
            logger = loggerFactory.CreateLogger(string.Empty);
            RuleSet rules = new RuleSet(new NamePair("TestId", "Test File"), Array.Empty<ConfigItem>(), Array.Empty<ConfigGroup>(), logger);
            ruleSet = rules;
            // The resolver and ruleSet wrap the same instance, so lookups through the resolver see
            // exactly this rule set.
            resolver = new RuleSetResolver(rules);
            address = System.Net.IPAddress.Parse("12.34.56.78");
        }
        public string Name {
            get {
                return "OnlineFile";
            }
        }
        /// <summary>
        /// Same contract as in StubTestContext: the message is prefixed, and Assert throws when the
        /// condition is false.
        /// </summary>
        public void ExpectTrue(bool condition, string message) {
            Assert(condition, "Expectation Met. Message: " + message);
        }
        public void ExpectFalse(bool condition, string message) {
            Assert(!condition, "Expectation Not Met. Message: " + message);
        }
        public void Expect(bool expected, bool actual, string message) {
            if (expected) {
                ExpectTrue(actual, message);
                return;
            }
            ExpectFalse(actual, message);
        }
        public void Assert(bool condition, string message) {
            if (!condition) {
                throw new Exception("Failure. Message: " + message);
            }
        }
        /// <summary>
        /// Called by each step before evaluating. It adds one record owned by ruleSet.mfa() for
        /// user TestUser, stamped with the given time and the fixed address.
        /// </summary>
        public void SetNow(DateTime now) {
            // Runs before uhs, so the new record is added only after this call has been made on
            // the database.
            database.unh();
            database.uhs(new RangeList<BlipObservationRecord>(new BlipObservationRecord(ruleSet.mfa(), "TestUser", now, false, address, null)));
        }
        /// <summary>
        /// Sends the request to database.uia, with the same resolver instance filling both resolver
        /// arguments.
        /// </summary>
        public bool EvaluateRule(AccountItem current, ComparisonOperator comparison, AccountItem target, IFilterSource source, FilterFlags flags, CallerContext caller) {
            EvaluationRequest request = new EvaluationRequest(source, target, comparison, flags, caller);
            (ImmutableList<(long, BlipObservationRecord)> Matches, ImmutableList<string> Failures, string Messages) result = database.uia(request, resolver, resolver, -1);
            // Assert(false, ...) throws here, so listed failures surface as an exception carrying
            // the joined failures and messages, not as a false result.
            if (!result.Failures.IsEmpty) {
                Assert(false, "Conditions not passed: " + string.Join(", ", result.Failures) + Environment.NewLine + "Messages: " + result.Messages);
                return false;
            }
            // Any match at all counts as true. The match count and contents are not checked
            // further.
            if (result.Matches.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Answers lookups for a single rule set. Each method compares the requested name, or the
        /// record owner's first value, with ruleSet.mfa().GetFirst() and returns null on a
        /// mismatch.
        /// </summary>
        internal sealed class RuleSetResolver: SiteResolverBase, ConsistencyPolicy {
            private readonly RuleSet ruleSet;
            public RuleSetResolver(RuleSet ruleSet) {
                this.ruleSet = ruleSet;
            }
            /// <summary>
            /// Returns the rule set's own name pair when its first value equals the name given.
            /// </summary>
            public NamePair __n8a169229a4beae3dd8d8322e(string name) {
                if (ruleSet.mfa().GetFirst() == name) {
                    return ruleSet.mfa();
                }
                return null;
            }
            /// <summary>
            /// Delegates to the rule set's method of the same name only for records whose owner
            /// matches this rule set.
            /// </summary>
            public string __neba5ae338aaaaf3ec4fe5d05(BlipObservationRecord record) {
                if (ruleSet.mfa().GetFirst() == record.GetOwner().GetFirst()) {
                    return ruleSet.__neba5ae338aaaaf3ec4fe5d05(record);
                }
                return null;
            }
            /// <summary>
            /// Same owner check as above, then delegates to the rule set's
            /// __n6d07bb56f36bb483f1704820.
            /// </summary>
            public string ResolveCanonical(BlipObservationRecord record) {
                if (ruleSet.mfa().GetFirst() == record.GetOwner().GetFirst()) {
                    return ruleSet.__n6d07bb56f36bb483f1704820(record);
                }
                return null;
            }
            /// <summary>
            /// Because the context's rule set is built with no items, this lookup finds nothing
            /// until items are supplied.
            /// </summary>
            public IFilterSource FindSiteRule(string siteName, string ruleName) {
                if (ruleSet.mfa().GetFirst() == siteName) {
                    // Items are searched in the rule set's order, and the first one whose GetIdentifier
                    // equals ruleName wins. Null comes back for an unknown site or rule.
                    foreach (ConfigItem item in ruleSet.mey()) {
                        if (item.GetIdentifier() == ruleName) {
                            return item.ToFilterSource(ruleSet.mfa());
                        }
                    }
                }
                return null;
            }
        }
    }
    /// <summary>
    /// Holds the steps in insertion order and the contexts each step runs against. Both lists are
    /// set by RunSuiteAsync.
    /// </summary>
    private sealed class TestSuite {
        public List<(string, Action<ITestContext>)> steps;
        public List<ITestContext> contexts;
        public TestSuite() { }
        /// <summary>
        /// For each step, every context first gets ProcessMessageAsync with the step name and then
        /// runs the action. The first exception stops the whole run, so later steps are not
        /// executed.
        /// </summary>
        internal async Task RunAsync() {
            foreach ((string name, Action<ITestContext> action) in steps) {
                // Tracks the context in use so the error message can name it. It stays null only
                // if there are no contexts, in which case nothing can throw.
                ITestContext current = null;
                try {
                    foreach (ITestContext context in contexts) {
                        current = context;
                        // Awaited before the action, so the message is handled before the step's
                        // checks run.
                        await current.ProcessMessageAsync(name);
                        action(context);
                    }
                } catch (Exception ex) {
                    // Includes the context name, the step name and the full exception text, and is
                    // written to standard error before being rethrown.
                    string message = string.Format("Test execution failure. TestName: [{0}], ActionName: [{1}], Exception:\n{2}", current?.Name, name, ex);
                    Console.Error.WriteLine(message);
                    // The new exception carries the original only as text, not as an inner
                    // exception.
                    throw new Exception(message);
                }
                // Printed only after the step has passed for every context.
                Console.WriteLine("Test Action execution completed successfully: " + name + ".");
            }
        }
        /// <summary>
        /// Appends to steps, which must already be assigned.
        /// </summary>
        internal void AddStep(string name, Action<ITestContext> action) {
            steps.Add((name, action));
        }
    }
    /// <summary>
    /// Writes each entry as one line through the shared writer. For example, an Information entry
    /// with event id 0 becomes the UTC timestamp, then "[Information] [0]" and the formatted text.
    /// </summary>
    private sealed class FileLogger: ILogger {
        private readonly LogFileWriter writer;
        public FileLogger(LogFileWriter writer) {
            this.writer = writer;
        }
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) {
            // The formatter decides whether exception details appear, because the exception is
            // otherwise only passed to it.
            string text = formatter(state, exception);
            writer.WriteLine(string.Format("{0:yyyy-MM-dd_HH.mm.ss} [{1}] [{2}] {3}", DateTime.UtcNow, logLevel, eventId.Id, text));
        }
        /// <summary>
        /// Returns true for every level, so every Log call reaches the file.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) {
            return true;
        }
        /// <summary>
        /// Scopes carry no data: the returned empty disposable does nothing when disposed.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) {
            return System.Reactive.Disposables.Disposable.Empty;
        }
    }
    /// <summary>
    /// The contract every step lambda is written against. Failed checks report by throwing, and
    /// SetNow fixes the time used by the EvaluateRule calls that follow.
    /// </summary>
    private interface ITestContext {
        string Name { get; }
        void ExpectTrue(bool condition, string message);
        void ExpectFalse(bool condition, string message);
        void Expect(bool expected, bool actual, string message);
        void Assert(bool condition, string message);
        void SetNow(DateTime now);
        Task ProcessMessageAsync(string message);
        bool EvaluateRule(AccountItem current, ComparisonOperator comparison, AccountItem target, IFilterSource source, FilterFlags flags, CallerContext caller);
    }
}
