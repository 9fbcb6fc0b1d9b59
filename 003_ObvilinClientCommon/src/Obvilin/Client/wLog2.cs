/*
 * Buffers log entries in memory and writes them in batches to one text file per local day, from
 * the moment StartwLog runs until its cancellation token fires. StartwLog records the folder and
 * file prefix, registers a cancellation callback and creates a Subject. That Subject's Rx Buffer
 * hands LogInBatch a list every three seconds, or sooner once 250 entries have gathered. The Log
 * overloads drop entries while logging is not started or when the severity is below Threshold;
 * otherwise they stamp the time and caller and push the entry into the Subject. LogInBatch, the
 * cancellation callback and the daily writer roll-over share the current writer and folder path
 * under _writerLock, and DeleteOldLogFiles removes older files matching the same name pattern.
 */
using Obvilin.ClientCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Obvilin.Client
{
    /// <summary>
    /// A logging utility for debugging and error logging.
    /// </summary>
    internal static class wLog2
    {
        /// <summary>
        /// One queued line; LogTime is formatted when Log is called, not when the batch is written.
        /// </summary>
        private struct LogEntry
        {
            public string LogTime;
            public string ClassName;
            public string SourceMethod;
            public int Severity;
            public string LogText;
            public int LineNumber;
        }

        /// <summary>
        /// Pairs an append-mode writer with the day it was opened for, so GetCurrentStreamWriter
        /// can tell when the day has changed. FileMode.Append creates the file if it is missing.
        /// FileShare.ReadWrite | FileShare.Delete lets other readers open the file and lets it be
        /// deleted while this writer holds it.
        /// </summary>
        private sealed class StreamWriterInfo : IDisposable
        {
            private DateTime _date;
            private StreamWriter _writer;

            public StreamWriterInfo(DateTime date, string fileName)
            {
                _date = date;
                var fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                _writer = new StreamWriter(fs);
            }

            public DateTime Date()
            {
                return _date;
            }

            public StreamWriter Writer()
            {
                return _writer;
            }

            /// <summary>
            /// Disposing the StreamWriter also closes the FileStream it wraps.
            /// </summary>
            public void Dispose()
            {
                _writer.Dispose();
            }
        }

        /// <summary>
        /// Upper bound of entries per batch; a full batch is emitted without waiting for the
        /// three-second interval to end.
        /// </summary>
        private const int logLinesMaxInBatch = 250;

        private const bool _rememberBeforeStartEntries = false;

        private static Subject<LogEntry> _logSubject;
        private static int _threshold;

        private static readonly TimeSpan _logInterval = new TimeSpan(0, 0, 3);
        private static readonly TimeSpan _noRepeat = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Entries with severity below this value are dropped by Log and skip IfLogging; the
        /// default of zero lets severity 0 and above through.
        /// </summary>
        public static int Threshold { get { return _threshold; } set { _threshold = value; } }

        private static StreamWriterInfo _currentWriterInfo = null;
        private static bool _started = false;
        private static string _logFolderPath = null;
        private static string _filenamePrefix = null;
        private static CancellationToken _cancellationToken = CancellationToken.None;
        private static readonly object _writerLock = new object();

        /// <summary>
        /// Must run before _started is set, because Log calls OnNext on _logSubject as soon as it
        /// sees _started true. Buffer emits at every three-second tick even when nothing was
        /// logged, and the subscription is disposed when the start token is cancelled.
        /// </summary>
        private static void SetUpBlocks()
        {
            _logSubject = new Subject<LogEntry>();
            _logSubject.Buffer(_logInterval, logLinesMaxInBatch)
                        .Subscribe(a => LogInBatch(a), _cancellationToken);
        }

        private static List<LogEntry> _beforeStartEntries = new List<LogEntry>();

        /// <summary>
        /// Writes one tab-separated line per entry: log time, severity, class, method, line number,
        /// text, and the batch write time after a ¤ marker. The gap between the two times shows how
        /// long the entry waited in the buffer.
        /// </summary>
        private static void LogInBatch(IList<LogEntry> entries)
        {
            // Empty lists arrive on every quiet interval and are ignored without taking the lock.
            if (entries == null || !entries.Any())
            {
                return;
            }

            lock (_writerLock)
            {
                // A null folder path means cancellation has run, so the batch is dropped rather
                // than opening a new file after the writer was disposed.
                if (_logFolderPath == null)
                {
                    return;
                }

                var writer = GetCurrentStreamWriter();
                var now = DateTime.Now;

                foreach (var entry in entries)
                {
                    writer.WriteLine(String.Join("\t", new[] {
                                entry.LogTime,
                                entry.Severity.ToString(),
                                entry.ClassName,
                                entry.SourceMethod,
                                entry.LineNumber.ToString(),
                                entry.LogText,
                                "¤" + now.ToString("yyyy-MM-dd-HH:mm:ss:ffff")
                            }));
                }

                // One flush per batch pushes all of its lines to the file instead of flushing per
                // line.
                writer.Flush();
            }
        }

        /// <summary>
        /// Must be called while holding _writerLock. When the first batch of a new local day
        /// arrives, the old writer is disposed and a file for the new date is opened; for example,
        /// a writer dated day D is replaced when a batch is written on day D+1.
        /// </summary>
        private static StreamWriter GetCurrentStreamWriter()
        {
            var today = DateTime.Today; //Same for all threads that run or may start running on same day

            if (_currentWriterInfo == null || _currentWriterInfo.Date() != today)
            {
                if (_currentWriterInfo != null)
                {
                    _currentWriterInfo.Dispose();
                    _currentWriterInfo = null;
                }

                string fileName = GetFileName(today);
                var info = new StreamWriterInfo(today, fileName);
                _currentWriterInfo = info;
            }
            return _currentWriterInfo.Writer();
        }

        /// <summary>
        /// With prefix app the name is app_log_ followed by the yyyy-MM-dd date and .txt; with an
        /// empty prefix the prefix and its underscore are left out, giving log_ plus the date.
        /// </summary>
        private static string GetFileName(DateTime today)
        {
            string filename = ((_filenamePrefix == string.Empty) ? string.Empty : _filenamePrefix + "_") +
                                                   "log" + "_" +
                                                   today.ToString("yyyy-MM-dd") +
                                                   ".txt";
            if (_logFolderPath != null)
            {
                return Path.Combine(_logFolderPath, filename);
            }
            return filename;
        }

        #region "Avoiding detail work"

        /// <summary>
        /// If caller wants to prevent unnecessary work and allocations even if logging is started and logic would otherwise run.
        /// </summary>
        /// <param name="act"></param>
        public static void WhenLogging(Action act)
        {
            // Checks only that logging is started, not Threshold; Log still applies the threshold
            // to anything act logs.
            if (!_started)
                return;
            act();
        }

        #endregion

        public static bool IsStarted { get { return _started; } }

        /// <summary>
        /// Throws if the folder is null or logging is already started. After the token is
        /// cancelled, _started is false again, so a later call can start over with a new Subject. A
        /// null prefix is stored as empty, which drops the prefix from file names.
        /// </summary>
        public static void StartwLog(CancellationToken cancellationToken, string logFolderPath, string filenamePrefix = "")
        {
            if (logFolderPath == null)
            {
                throw new ArgumentNullException("logFolderPath");
            }

            if (_started)
            {
                throw new InvalidOperationException("Tried to start entities again.");
            }

            _cancellationToken = cancellationToken;
            _logFolderPath = logFolderPath;
            if (!Directory.Exists(logFolderPath))
            {
                Directory.CreateDirectory(logFolderPath);
            }
            _filenamePrefix = filenamePrefix ?? string.Empty;

            // On cancellation the writer is closed and the path is cleared under the same lock
            // LogInBatch takes, so a batch is either written completely before shutdown or dropped
            // after it.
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

            SetUpBlocks(); 
            _started = true;

        }

        /// <summary>
        /// Checks only Threshold, not whether logging is started, so act runs even before
        /// StartwLog.
        /// </summary>
        public static void IfLogging(Action act, int severity = 0)
        {
            if (severity < _threshold)
                return;
            act();
        }

        /// <summary>
        /// Takes the class name from the caller and gets method and line from compiler-supplied
        /// caller information, so no stack walk is needed. A call passing only text and severity
        /// binds to the overload below instead, because that one needs no default values.
        /// </summary>
        public static void Log(string logText, int severity = 0, string className = "", [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0)
        {
            //This is the extreme runtime overhead reduction mode
            if (!_started)
                return;
            if (severity < _threshold)
                return;

            var logEntry = new LogEntry()
            {
                ClassName = className,
                SourceMethod = method,
                Severity = severity,
                LogTime = DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss:ffff"),
                LogText = logText,
                LineNumber = lineNumber
            };
            // Only queues the entry; the file write happens later, on the Buffer's timer or once
            // 250 entries have gathered.
            _logSubject.OnNext(logEntry);
        }

        public static void Log(string logText, int severity = 0)
        {
            //This is the extreme runtime overhead reduction mode
            if (!_started)
                return;

            if (severity < _threshold)
                return;

            // Frame 1 is the method that called Log, so the class and method names come from that
            // frame's MethodBase.
            var stackFrame = new System.Diagnostics.StackFrame(1); //Skip this frame to reach the caller (caller has no possibility to set the information)
            var sourceLineNumber = stackFrame.GetFileLineNumber();

            var method = stackFrame.GetMethod();
            var sourceMethod = method.Name;
            var className = method.DeclaringType.ToString();
            var logEntry = new LogEntry()
            {
                ClassName = className,
                SourceMethod = sourceMethod,
                Severity = severity,
                LogTime = DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss:ffff"),
                LogText = logText,
                LineNumber = sourceLineNumber
            };
            _logSubject.OnNext(logEntry);
        }



        /// <summary>
        /// Deletes all log files that were created before today minus numberDays.
        /// This method needs to be called by not more than one thread at a time and wLog2 must have been started.
        /// </summary>
        /// <param name="numberDays"></param>
        internal static void DeleteOldLogFiles(int numberDays)
        {
            // Returns quietly when logging never started or was cancelled, since the folder path
            // is null then.
            if (_logFolderPath == null || !Directory.Exists(_logFolderPath))
            {
                return;
            }
            // Example: with numberDays 7 on day D, a file whose creation date is D-8 is deleted
            // and one created on D-7 is kept; the creation time decides, not the date in the file
            // name.
            var thresholdDate = DateTime.Today.AddDays(-numberDays);
            var allFilenames = Directory.GetFiles(_logFolderPath, "*.txt");
            // Uses the same prefix rule as GetFileName, so with an empty prefix any .txt file
            // whose name starts with log_ counts as one of these logs.
            var ourLogFiles = from longPath in allFilenames
                              let path = Path.GetFileName(longPath)
                              where path.StartsWith(((_filenamePrefix == string.Empty) ? string.Empty : _filenamePrefix + "_") + "log" + "_")
                              select longPath;
            foreach (var longPath in ourLogFiles)
            {
                if (_logFolderPath == null) //Searching could take time, immediate exit if writer stopped
                    break;
                // Errors on a single file are swallowed, so the remaining files are still checked.
                try
                {
                    var creationDate = File.GetCreationTime(longPath);
                    if (creationDate.Date < thresholdDate)
                    {
                        File.Delete(longPath);
                    }
                }
                catch { }
            }
        }

    }

}
