using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Disposables;
using Obvilin.Common;

namespace Obvilin.ClientCommon
{

    /// <summary>
    /// A simple logger class. All public methods of the class are thread safe, i.e. can be called 
    /// from various different threads without any locking.
    /// 
    /// Typical usage:
    /// 
    /// The logger must first be created, and then written to or read from.
    /// Create a cancellation token source, preferably in Main of the console application or similar, which
    /// is never cancelled.
    /// Example: var globalWLogCancellationSource = new CancellationTokenSource();
    /// Call StartwLog, and supply a location for the log files and the cancellation token.
    /// Example: wLog2.StartwLog(
    ///     cancellationToken: globalWLogCancellationSource.Token,
    ///     logFolderPath: Path.Combine(logsFolderPath));
    ///     
    /// It is also possible to create a child cancellation source, and use that for the WLog cancelation token
    /// in order to be able to end WLog logging at will.
    /// Example: wLog2.StartwLog(
    ///     cancellationToken: childCancellationTokenSource.Token,
    ///     logFolderPath: logsFolderPath)
    ///     
    /// Also, a special log section is possible. To log messages to a specific part of the log, one or more
    /// full strings of those parts are specified when starting the log, after which (or related) methods with 
    /// a argument for the section can be called. They are used when it is primarily expected that no messages 
    /// will be logged to the section, but a part of the code focused on some special functionality may want to 
    /// log extra information, e.g. performance logs. In this case, no messages to that section needs to be logged
    /// at all during normal circumstances so that log files are not cluttered unnecessarily, but in order to 
    /// investigate a particular problem, logging can be "turned on" just for that purpose.
    /// 
    /// A special log section is different from filtering messages on severity since no messages will be logged
    /// at all to a special log section unless it is "turned on", whereas a message regardless of its severity will
    /// otherwise be logged to the usual "main" log file unless the severity for a message is below the set threshold.
    /// </summary>
    internal static class wLog2
    {
		private const int logLinesMaxInBatch = 250;

        public const string ExtremelyVerboseDebugSection = "xverbose";

        /// <summary>
        /// Severities for Log: INFO is kept at the default threshold's level, ERROR is the level
        /// that callers elsewhere use for important messages (DEBUG and IMPORTANT name the same two levels).
        /// </summary>
        public const int INFO = 0;
        public const int ERROR = 5;
        public const int DEBUG = INFO;
        public const int IMPORTANT = ERROR;

        public static class EventKind
        {
            public const int Error = ERROR;
        }

        public static class LogLevel
        {
            public const int DEBUG = wLog2.DEBUG;
            public const int ERROR = wLog2.ERROR;
        }

        /// <summary>
        /// Debug and Error go through Log(string, int), whose frame 2 is then their caller.
        /// </summary>
        public static void Debug(string logText)
        {
            Log(logText, INFO);
        }

        public static void Error(string logText)
        {
            Log(logText, ERROR);
        }

        /// <summary>
        /// This is a constant false, so _beforeStartEntries is never filled. Log calls made before
        /// StartwLog are dropped.
        /// </summary>
        private const bool _rememberBeforeStartEntries = false;

		static CancellationToken _cancellationToken = System.Threading.CancellationToken.None;

        #region internal types
        private struct wLogEntry
		{
			public string ClassName;
            public string Method;
            public int Severity;
            public string LogText;
            public int LineNumber;
            public string Timestamp;
		}

        /// <summary>
        /// Item that are queued for logging. If Entry is null, Bubble is a delegate 
        /// that should be called when logging reached this item. It is predominantly
        /// used if FlushAsync is called in order to get notified about the flush.
        /// </summary>
        private struct wLogQueueItem
        {
            public wLogQueueItem(wLogEntry entry) 
            {
                this = new wLogQueueItem();
                Entry = entry; 
            }
            public wLogQueueItem(Action bubble)
            {
                this = new wLogQueueItem();
                Bubble = bubble; 
            }
            public wLogEntry? Entry;
            public Action Bubble;
        }

        private class WriterInfo : IDisposable
        {
            private readonly StreamWriter _streamWriter;
            private readonly DateTime _date;
            private readonly string _driveRoot;

            public WriterInfo(DateTime date, string filename)
            {
                _date = date;

                // FileShare.ReadWrite | FileShare.Delete lets other processes read the file while
                // it is open, and lets DeleteOldLogFiles remove it.
                var fileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                _streamWriter = new StreamWriter(fileStream);
                // The drive root is only captured for paths like "c:\". The regex has no
                // IgnoreCase option, so "C:\" does not match and DriveRoot stays null. The disk
                // space check on failure is then skipped.
                var driveRootedPathMatch = _driveRootedPath.Match(filename);
                if (driveRootedPathMatch.Success)
                {
                    _driveRoot = driveRootedPathMatch.Value;
                }
            }

            private static Regex _driveRootedPath = new Regex(@"^[a-z]:\\", RegexOptions.Compiled);

            public DateTime Date { get { return _date; } }
            public string DriveRoot { get { return _driveRoot; } }
            public StreamWriter StreamWriter { get { return _streamWriter; } }

            public void Dispose()
            {
                _streamWriter.Dispose();
            }
        }
        #endregion

        #region fields
        static readonly TimeSpan _logInterval = TimeSpan.FromSeconds(3);

        static ISubject<wLogQueueItem, wLogQueueItem> _logSubject;
        static readonly TimeSpan _noRepeat = TimeSpan.FromMilliseconds(-1);
        static EventLoopScheduler _eventLoopScheduler;
        
        static ConcurrentQueue<wLogQueueItem> _itemsToLogQueue;
        static BlockingCollection<wLogQueueItem> _itemsToLog;

        static int _threshold;

        /// <summary>
        /// This counter is changed through Interlocked and is volatile so the log methods see it.
        /// Logging is suppressed while it is above zero. Extra Resume calls drive it negative, and
        /// then that many more Pause calls are needed before pausing takes effect.
        /// </summary>
        static volatile int _pauseLevel = 0;
        static bool _useBlockingCollection = false;

        /// <summary>
        /// There are up to 10 retries per batch, with the waits growing from 1 ms to 5 s. If every
        /// retry fails, the total wait is about 9.3 s, and all of it is spent sleeping on the
        /// writer thread.
        /// </summary>
        static readonly int[] _retryIntervalsMillisecondsWhenFailingLogWriting = { 1, 5, 5, 25, 250, 250, 800, 1300, 1500, 5000 };
        /// <summary>
        /// Failures that could not be retried are kept here. They are written after the next batch
        /// that succeeds, and the list is capped at 200 entries.
        /// </summary>
        static List<Tuple<DateTime, Exception>> _previouslyEncounteredExceptions = new List<Tuple<DateTime, Exception>>();

        private static WriterInfo _currentWriterInfo = null;
        private static readonly object _writerLock = new object();

        static bool _started = false;
        static string _logFolderPath = null;
        static string _filenamePrefix = null;

        /// <summary>
        /// The set is not synchronized. SetSpecialLogSections should run before other threads start
        /// reading it.
        /// </summary>
        static readonly HashSet<string> _specialLogSections = new HashSet<string>();

        static List<wLogQueueItem> _beforeStartEntries = new List<wLogQueueItem>();
        #endregion

        #region properties
        /// <summary>
        /// Every log call above or equal to this value will be logged.
        /// </summary>
        public static int Threshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }
        
        public static bool SpecialLogSectionIsEnabled(string section)
        {
            return _specialLogSections.Contains(section);
        }

        #endregion 

        #region public static methods
        /// <summary>
        /// Pause the logging. Must be followed by at least as many calls to Resume
        /// for any logging to be resumed.
        /// </summary>
        public static void Pause()
        {
            Interlocked.Increment(ref _pauseLevel);
        }

        /// <summary>
        /// Possibly resume logging. Will only have an affect if calls to
        /// Pause have been more frequent.
        /// </summary>
        public static void Resume()
        {
            Interlocked.Decrement(ref _pauseLevel);
        }

        public static void SetSpecialLogSections(IEnumerable<string> sections)
        {
            // This replaces the whole set; it does not merge with the previous sections.
            _specialLogSections.Clear();
            foreach (var section in sections)
            {
                _specialLogSections.Add(section);
            }
        }
        #endregion

        #region private helper methods
        private static void EnqueueItem(wLogQueueItem item) 
        {
            if (_useBlockingCollection)
            {
                _itemsToLogQueue.Enqueue(item);
            }
            else
            {
                _logSubject.OnNext(item);
            }
        }

        private static void SetUpBlocks()
        {
            if (_useBlockingCollection)
            {
				_itemsToLogQueue = new ConcurrentQueue<wLogQueueItem>();
                _itemsToLog = new BlockingCollection<wLogQueueItem>(_itemsToLogQueue);
                var thread = new Thread(() =>
                    {
                        try
                        {
                            wLogQueueItem nextItem;
                            // This blocks until an item arrives or the token is cancelled.
                            // Cancellation throws OperationCanceledException, which lands in the
                            // catch below and ends the thread.
                            while (_itemsToLog.TryTake(out nextItem, Timeout.Infinite, _cancellationToken))
                            {
                                ImmutableList<wLogQueueItem>.Builder allExtraItems = null;
                                int counter = 0;
                                wLogQueueItem extraItem;
                                // This drains whatever else arrives within 1 ms of the first item.
                                // The loop stops after 20 extra items, so a batch holds at most 21
                                // items.
                                while (_itemsToLog.TryTake(out extraItem, 1, _cancellationToken))
                                {
                                    if (allExtraItems == null)
                                    {
                                        allExtraItems = ImmutableList<wLogQueueItem>.Empty.ToBuilder();
                                        allExtraItems.Add(nextItem);
                                    }
                                    allExtraItems.Add(extraItem);
                                    counter++;
                                    if (counter == 20)
                                    {
                                        break;
                                    }
                                }

                                // When nothing else was waiting, a single-item list is built, so
                                // the common case allocates no builder.
                                var entriesToLog = allExtraItems == null ?
                                    ImmutableList<wLogQueueItem>.Empty.Add(nextItem) :
                                    allExtraItems.ToImmutable();
                                LogInBatch(entriesToLog);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The catch writes the exception that ended the dispatcher loop, and
                            // it is written on the dying thread itself. After this, queued items
                            // are no longer taken from the collection.
                            LogInBatch(new[] { new wLogQueueItem(new wLogEntry()
                            {
                                ClassName = "wLog",
                                Severity = 5,
                                LogText = "An exception has occurred: " + ex.ToString(),
                                Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
                                LineNumber = -1,
                                Method = "LogIfSectionInner"
                            }) });
                        }
                    });

                thread.Name = "wLogDispatcher";
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                _eventLoopScheduler = new EventLoopScheduler();
                // Subject.Synchronize serializes OnNext calls coming from many logging threads. A
                // plain Subject does not allow concurrent OnNext calls.
                _logSubject = Subject.Synchronize(new Subject<wLogQueueItem>());
                // Entries are buffered for up to 3 seconds or until 250 have arrived, whichever
                // comes first, and then written as one batch. ObserveOn moves the writes onto the
                // single event loop thread, so file access is never concurrent.
                _logSubject.Buffer(_logInterval, logLinesMaxInBatch)
                .ObserveOn(_eventLoopScheduler)
                .Subscribe(LogInBatch, _cancellationToken);
            }
        }
        #endregion

        #region public static method
        /// <summary>
        /// Empty batches are common, because Buffer emits a list every 3 seconds even when nothing
        /// was logged, and they return here without opening a file.
        /// </summary>
        private static void LogInBatch(IList<wLogQueueItem> entries)
        {
            if (entries == null || !entries.Any())
            {
                return;
            }
            lock (_writerLock)
            {
                if (_logFolderPath == null)
                {
                    return;
                }
                StreamWriter streamWriter = null;
                DoLogWriting(entries, extraLogEngineEntries: ImmutableList<wLogQueueItem>.Empty, retryCount: 0, streamWriter: streamWriter);
            }
        }

        /// <summary>
        /// This writes the batch, then earlier retry notes, then saved failures. The writer is
        /// flushed before any bubble runs, so FlushAsync completes only after the data reached the
        /// stream.
        /// </summary>
        private static void DoLogWriting(IList<wLogQueueItem> entries, ImmutableList<wLogQueueItem> extraLogEngineEntries, int retryCount, StreamWriter streamWriter)
        {
            try
            {
                if (streamWriter == null)
                {
                    streamWriter = GetCurrentStreamWriter();
                }
                var bubbles = ImmutableList<Action>.Empty;
                // Every line also gets the write time in brackets after the call time. The gap
                // between the two shows how long the entry waited in the queue.
                var now = DateTime.Now; // The current time, for filling info about log engine development entries
                // The extraLogEngineEntries hold entries about earlier failed attempts to write
                // the current entries; they are written after the current entries.
                var actionToLog = new Action<wLogQueueItem>(e => 
                    {
                        if (e.Entry.HasValue)
                        {
                            var value = e.Entry.Value;
                            streamWriter.WriteLine(string.Join(" ",
                                value.Timestamp, value.Severity, value.ClassName, value.Method, value.LineNumber, value.LogText,
                                "\t\t\t[" + now.ToString("yyyy-MM-dd H:mm:ss.ffffff")
                                ));
                        }
                        else
                        {
                            // Flush markers produce no line. They are collected here and invoked
                            // only after Flush succeeds.
                            bubbles = bubbles.Add(e.Bubble);
                        }
                    });
                foreach (var e in entries)
                {
                    actionToLog(e);
                }
                if (!extraLogEngineEntries.IsEmpty)
                {
                    foreach (var e in extraLogEngineEntries)
                    {
                        actionToLog(e);
                    }
                }
                if (_previouslyEncounteredExceptions.Count > 0)
                {
                    foreach (var e in _previouslyEncounteredExceptions)
                    {
                        var item = new wLogQueueItem(new wLogEntry()
                        {
                            ClassName = "wLog",
                            LineNumber = -1,
                            Method = "DoLogWriting",
                            LogText = "Exception preencounter: " + e.Item2.ToString() + "\r\nException occurred: " + e.Item1.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
                            Severity = 5,
                            Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff")
                        });
                        actionToLog(item);
                    }
                    _previouslyEncounteredExceptions.Clear();
                }
                streamWriter.Flush();
                if (!bubbles.IsEmpty)
                {
                    // Bubbles run on a pool task so that continuations of FlushAsync never execute
                    // on the writer thread.
                    Task.Factory.StartNew(() =>
                        {
                            foreach (var bubble in bubbles)
                            {
                                bubble();
                            }
                        });
                }
            }
            // Note that this branch is highly unlikely to occur when running as a 
            // service under LocalService, NetworkService or LocalSystem.
            // Administrator rights are for example needed to create the appropriate
            // log folder in which the service subsequently can write to.
            catch (Exception ex)
            {
                var loggedException = false;
                // The retry writes the same batch again, so lines that were written before the
                // failure can appear twice. Each failed attempt adds one note, and the notes are
                // written only after the retry succeeds.
                if (retryCount < _retryIntervalsMillisecondsWhenFailingLogWriting.Length)
                {
                    var waitMs = _retryIntervalsMillisecondsWhenFailingLogWriting[retryCount];
                    // Check if there's plenty of space available: we might be being made futile attempts to write to disk
                    var driveHasOK = true;
                    // _currentWriterInfo can be null here if opening the file failed.
                    var writerInfo = _currentWriterInfo;
                    var driveRoot = writerInfo != null ? writerInfo.DriveRoot : null;
                    if (driveRoot != null)
                    {
                        var drive = new System.IO.DriveInfo(driveRoot);
                        // Really 0 or negative would probably work, but we want accounting for clusters and other overhead
                        var minimumThreshold = 200 * 1024 * 1024;
                        if (drive.AvailableFreeSpace < minimumThreshold)
                        {
                            driveHasOK = false;
                        }
                        else
                        {
                            driveHasOK = true;
                        }
                    }
                    if (driveHasOK)
                    {
                        loggedException = true;
                        // Prepare an item for logging of the exception that just occurred. It will be included when (or if) the next attempt succeeds.
                        var item = new wLogQueueItem(new wLogEntry()
                        {
                            ClassName = "wLog",
                            LineNumber = -1,
                            Method = "DoLogWriting",
                            LogText = "Attempted log writing raised the exception:\r\n" + ex.ToString() + "\r\nAll buffered items are queued up to retry in " + waitMs + " ms",
                            Severity = 5,
                            Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff")
                        });
                        System.Threading.Thread.Sleep(waitMs);
                        DoLogWriting(entries, extraLogEngineEntries.Add(item), retryCount + 1, streamWriter);
                    }
                }
                // This is reached when the retries are used up or the disk is low. It is also
                // reached after a successful nested retry, but loggedException is true in that
                // case, so nothing is saved.
                if (!loggedException)
                {
                    // Saving up exceptions interfering with logging which will then be included
                    // at the end of the next successful log writing batch. (However no more than
                    // 200 such exceptions are saved as a storage precaution.)
                    _previouslyEncounteredExceptions.Add(Tuple.Create(DateTime.Now, ex));
                    if (_previouslyEncounteredExceptions.Count > 200)
                    {
                        _previouslyEncounteredExceptions.RemoveAt(0);
                    }
                }
            }
        }

        private static StreamWriter GetCurrentStreamWriter()
        {
            var today = DateTime.Today;
            // The date is compared with today so that the first batch after midnight closes the
            // old file and opens a new one named for the new day.
            if (_currentWriterInfo == null || _currentWriterInfo.Date != today)
            {
                if (_currentWriterInfo != null)
                {
                    _currentWriterInfo.Dispose();
                    _currentWriterInfo = null;
                }

                var filename = GetFileName(today);
                _currentWriterInfo = new WriterInfo(today, filename);
                return _currentWriterInfo.StreamWriter;
            }
            else
            {
                return _currentWriterInfo.StreamWriter;
            }
        }

        private static string GetFileName(DateTime today)
        {
            // The prefix "app" gives "app-log-20240115.txt", and an empty prefix gives
            // "log-20240115.txt". DeleteOldLogFiles must match this same pattern.
            var moreStuff = (_filenamePrefix == string.Empty ? string.Empty : _filenamePrefix + "-") + "log-" + today.ToString("yyyyMMdd") + ".txt";
            if (_logFolderPath != null)
            {
                return Path.Combine(_logFolderPath, moreStuff);
            }
            else
            {
                return moreStuff;
            }
        }

        #endregion

        public static void WhenLogging(Action act)
        {
            if (_started)
            {
                act();
            }
        }

		public static bool IsStarted { get { return _started; } }

		/// <summary>
		/// Creates the log folder if needed and starts the logger.
		/// </summary>
		/// <param name="cancellationToken">Stops the logging when cancelled.</param>
		/// <param name="logFolderPath"></param>
		/// <param name="filenamePrefix">Optional prefix for the log file names.</param>
		public static void StartwLog(CancellationToken cancellationToken, string logFolderPath, string filenamePrefix = "")
        {
            if (logFolderPath == null)
			{ 
				throw new ArgumentNullException("logFolderPath"); 
			}

			if (_started)
			{
				throw new InvalidOperationException("Log has already been started.");
			}

            _cancellationToken = cancellationToken;

            _logFolderPath = logFolderPath;

            if (!Directory.Exists(logFolderPath))
            {
                Directory.CreateDirectory(logFolderPath);
            }
			
            _filenamePrefix = filenamePrefix ?? string.Empty;

			// On cancellation the file is closed and the logger is marked as not started, so later
			// Log calls return early. StartwLog may be called again after that.
			cancellationToken.Register(() =>
												{
													lock (_writerLock)
													{
														if (_currentWriterInfo != null)
														{
															_currentWriterInfo.Dispose();
															_currentWriterInfo = null;
														}
														_logFolderPath = null;
														_started = false;
													}
												});

			// The pipeline is set up before _started is set, so that no Log call enqueues into a
			// subject that does not exist yet.
			SetUpBlocks();

			_started = true;
        }

        /// <summary>
        /// Flushes the current batch of log messages and resolves the returned task
        /// once all items queued prior to calling this method were processed.
        /// If the logger has not been started, the task is resolved right away.
        /// 
        /// Note! If using this method from within the WLog logging process, there is a risk 
        /// for a deadlock.
        /// </summary>
        public static Task FlushAsync()
        {
            var tcs = new TaskCompletionSource<bool>();
            // If FlushAsync is called from within the logging process, the returned task is
            // completed by the writer thread, so waiting on it there can deadlock.
            Action bubble = () => tcs.SetResult(true);
            var wLogQueueItem = new wLogQueueItem(bubble);
            if (_started)
            {
                EnqueueItem(wLogQueueItem);
            }
            else
            {
                // If called before the logger have started, we won't be logging anything
                // ever then so let's not leave a TaskCompletionSource unresolved.
                Task.Factory.StartNew(() => wLogQueueItem.Bubble());
            }
            return tcs.Task;
        }

        /// <summary>
        /// Filtering happens before act runs, so expensive message building is skipped when the
        /// severity is too low or the section is off. A null section means the main log, which is
        /// always on.
        /// </summary>
        public static void IfLogging(Action act, int severity = 0, string section = null)
        {
            if (severity < _threshold)
            {
                return;
            }

            if (section != null && !_specialLogSections.Contains(section))
            {
                return;
            }

            act();
        }

		/// <summary>
		/// All log methods with two or three arguments automatically includes information regarding 
		/// which class, method and line the call was executed from. This method requires that class name,
		/// method name and line number is provided. It is thus focused on performance.
		/// </summary>
		public static void Log(string logText, int severity = 0, string className = "", 
			[CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!_started)
			{
				return;
			}

			if (0 < _pauseLevel)
			{
				return;
			}

			if (severity < _threshold)
			{
				return;
			}

			var entry = new wLogEntry
			{
				ClassName = className,
				Method = method,
				Severity = severity,
				Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
				LogText = logText,
				LineNumber = lineNumber
			};

			var wLogQueueItem = new wLogQueueItem(entry);
			EnqueueItem(wLogQueueItem);
		}        

        /// <summary>
        /// All log methods with two or three arguments automatically includes information regarding 
        /// which class, method and line the call was executed from. This method determine it at run time,
        /// so it is less performant than the direct parameter version.
        /// </summary>
        public static void Log(string logText, int severity)
        {
			if (!_started)
			{
				return;
			}

			if (0 < _pauseLevel)
			{
				return;
			}

            if (severity < _threshold)
            {
                return;
            }

			// Frame 1 is the direct caller of this method. Inlining or missing PDBs
			// can shift the frame or give a line number of 0.
			var stackFrame = new StackFrame(1, true);
			var lineNumber = stackFrame.GetFileLineNumber();
			var methodBase = stackFrame.GetMethod();
			string methodName = methodBase.Name;
			string className = methodBase.DeclaringType.ToString();

            var entry = new wLogEntry
            {
				ClassName = className,
				Method = methodName,
                Severity = severity,
                Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
                LogText = logText,
				LineNumber = lineNumber
            };

            var wLogQueueItem = new wLogQueueItem(entry);
            EnqueueItem(wLogQueueItem);
        }

        /// <summary>
        /// All log methods with two or three arguments automatically includes information regarding 
        /// which class, method and line the call was executed from. This method requires that class name,
        /// method name and line number is provided. It is thus focused on performance.
        /// </summary>
        public static void LogIfSection(string section, string logText, int severity = 0, string className = "",
			[CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (!_started)
            {
                return;
            }

            // A null section behaves like plain Log. A non-null section logs only if it was
            // enabled with SetSpecialLogSections.
            if (section != null && !_specialLogSections.Contains(section))
            {
                return;
            }
            
            if (0 < _pauseLevel)
			{
				return;
			}

                if (severity < _threshold)
                {
                    return;
                }

            var entry = new wLogEntry
            {
                ClassName = className,
                Method = method,
                Severity = severity,
                Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
                LogText = logText,
                LineNumber = lineNumber
            };

            var wLogQueueItem = new wLogQueueItem(entry);
            EnqueueItem(wLogQueueItem);
        }

        public static bool IfSection(string section)
        {
            return section != null && _specialLogSections.Contains(section);
        }

        /// <summary>
        /// All log methods with two or three arguments automatically includes information regarding 
        /// which class, method and line the call was executed from. This method determine it at run time,
        /// so it is less performant than the direct parameter version.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="logText"></param>
        public static void LogIfSection(string section, string logText, int severity)
        {
            if (!_started)
            {
                return;
            }

            if (section != null && !_specialLogSections.Contains(section))
            {
                return;
            }
            
            if (0 < _pauseLevel)
			{
				return;
			}

                if (severity < _threshold)
                {
                    return;
                }

            var stackFrame = new StackFrame(1, true);
            var lineNumber = stackFrame.GetFileLineNumber();
            var methodBase = stackFrame.GetMethod();
            string methodName = methodBase.Name;
            string className = methodBase.DeclaringType.ToString();

            var entry = new wLogEntry
            {
                ClassName = className,
                Method = methodName,
                Severity = severity,
                Timestamp = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.ffffff"),
                LogText = logText,
                LineNumber = lineNumber
            };

            var wLogQueueItem = new wLogQueueItem(entry);
            EnqueueItem(wLogQueueItem);
        }

        internal static void DeleteOldLogFiles(int numberDays)
        {
            if (_logFolderPath == null || !Directory.Exists(_logFolderPath))
            {
                return;
            }

            // Delete old logfiles (older than the given number of days)
            var createdBefore = DateTime.Today.AddDays(-numberDays);

            var filesToConsider = Directory.GetFiles(_logFolderPath, "*.txt")
                .Where(longPath => 
                    Path.GetFileName(longPath).StartsWith(
                    (_filenamePrefix == string.Empty ? string.Empty : _filenamePrefix + "-") + "log-"));
            foreach (string file in filesToConsider)
            {
                // Cancellation during the loop nulls the path, so the deletion stops early.
                if (_logFolderPath == null)
                {                    
                    return;
                }
                try
                {
                    var creationTime = File.GetCreationTime(file);
                    if (creationTime.Date < createdBefore)
                    {
                        File.Delete(file);
                    }                    
                }
                catch
                {
                    // Invisible to the user, it will be attempted again once the log is started next time
                }
            }
        }
    }
}
