/*
 * Loads the app's data store and reports whether it holds a node identity, then removes and
 * compresses old files in the cache folder. InitializeAsync opens the store from the log folder
 * and initializes it. It hands the store to the settings holder, then completes the ready signal.
 * CleanupScheduler keeps one cleaner per file-name prefix and starts that cleaner in the
 * background the first time its prefix is scheduled; RunAllAsync runs every registered cleaner in
 * turn. Each cleaner works at most once per calendar day. It reads a date from each matching file
 * name, zips log files past one age and deletes anything past a greater age.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Shell
{
    public sealed partial class App : Application
    {
        /// <summary>
        /// The store is initialized before it reaches the settings holder or is asked for an
        /// identity. TrySetResult leaves an already completed signal unchanged instead of throwing.
        /// If any step throws, the signal is not completed here.
        /// </summary>
        private async Task InitializeAsync()
        {
            var loggerProvider = new LoggerProvider(logger);
            var opener = new ArchiveOpener();
            AppDataStore archive = opener.Open(GetServiceHost().GetLogFolder(), loggerProvider.CreateLogger(string.Empty));
            await archive.Initialize(loggerProvider);
            settingsHolder.Update(archive);
            bool hasIdentity = archive.LoadNodeIdentity() != null;
            readySignal.TrySetResult(hasIdentity);
        }

        internal sealed class CleanupScheduler
        {
            private readonly FolderPath paths;
            /// <summary>
            /// Keyed by prefix, so each prefix has one cleaner and one once-per-day state; every
            /// access goes through syncRoot.
            /// </summary>
            private readonly Dictionary<string, LogFolderCleaner> cleaners = new Dictionary<string, LogFolderCleaner>();
            private readonly object syncRoot = new object();

            public CleanupScheduler()
            {
                paths = GetServiceHost().GetCacheFolder();
            }

            /// <summary>
            /// The cleaners are copied under the lock, so Schedule can add entries while this
            /// method awaits. The cleaners run one after another.
            /// </summary>
            public async Task RunAllAsync()
            {
                LogFolderCleaner[] cleanerArray;
                lock (syncRoot)
                {
                    cleanerArray = cleaners.Values.ToArray();
                }
                foreach (LogFolderCleaner cleaner in cleanerArray)
                {
                    await cleaner.CleanAsync();
                }
            }

            /// <summary>
            /// A prefix already present is ignored. The first cleaning of a new prefix starts on
            /// the thread pool and is not awaited, so the caller does not wait for it.
            /// </summary>
            public void Schedule(string namePrefix)
            {
                lock (syncRoot)
                {
                    if (!cleaners.ContainsKey(namePrefix))
                    {
                        var cleaner = new LogFolderCleaner(paths, namePrefix);
                        cleaners[namePrefix] = cleaner;
                        Task.Run(async () => await cleaner.CleanAsync());
                    }
                }
            }

            internal sealed class LogFolderCleaner
            {
                private static readonly Regex archiveNamePattern = new Regex(StringTable.Lookup(-274371681), RegexOptions.IgnoreCase);

                private readonly FolderPath paths;
                private readonly string namePrefix;
                /// <summary>
                /// Ages in whole days. A log dated 5 days before today is zipped (5 &gt;= 4, 5 &lt;
                /// 10). Any matching entry 12 days old is deleted.
                /// </summary>
                private int zipAfterDays = 4;
                private int deleteAfterDays = 10;
                private DateTime lastRun = DateTime.MinValue;

                public LogFolderCleaner(FolderPath paths, string namePrefix)
                {
                    this.paths = paths;
                    this.namePrefix = namePrefix;
                }

                /// <summary>
                /// lastRun is set before the scan, so a scan that throws is not retried until the
                /// next day.
                /// </summary>
                public async Task CleanAsync()
                {
                    DateTime today = DateTime.Today;
                    if (lastRun == today)
                    {
                        return;
                    }
                    lastRun = today;

                    IEnumerable<string> entries = Directory.EnumerateFileSystemEntries(paths.GetFullPath(), StringTable.Lookup(-274371771), SearchOption.TopDirectoryOnly).Where(MatchesPrefix);
                    var toDelete = new List<string>();
                    var toZip = new List<string>();
                    foreach (string entry in entries)
                    {
                        var file = new AppConfig(paths, Path.GetFileName(entry));
                        string name = file.GetFileName();
                        bool isLog = name.EndsWith(StringTable.Lookup(-274371752), StringComparison.OrdinalIgnoreCase);
                        bool isArchive = name.EndsWith(StringTable.Lookup(-274371725), StringComparison.OrdinalIgnoreCase);
                        // Only names ending in the log or archive suffix go further; everything
                        // else is left untouched.
                        if (!(isLog || isArchive))
                        {
                            continue;
                        }

                        Match match = archiveNamePattern.Match(name);
                        if (!match.Success)
                        {
                            continue;
                        }

                        string yearText = match.Groups[StringTable.Lookup(-274371720)].Value;
                        string monthText = match.Groups[StringTable.Lookup(-274371739)].Value;
                        string dayText = match.Groups[StringTable.Lookup(-274371695)].Value;
                        // Entries whose name lacks a parsable date are skipped and kept.
                        if (int.TryParse(yearText, out int year) && int.TryParse(monthText, out int month) && int.TryParse(dayText, out int day))
                        {
                            string separator = StringTable.Lookup(-274366369);
                            if (DateTime.TryParse($"{year}{separator}{month}{separator}{day}", out DateTime date))
                            {
                                // Both dates are midnights. A file dated two days before today
                                // gives 2.0.
                                double age = (today - date).TotalDays;
                                // Deletion takes precedence, and archives are only ever deleted,
                                // never zipped again.
                                if (age >= deleteAfterDays)
                                {
                                    toDelete.Add(entry);
                                }
                                else if (age >= zipAfterDays && isLog)
                                {
                                    toZip.Add(entry);
                                }
                            }
                        }
                    }

                    foreach (string logFile in toZip)
                    {
                        // The exclusive open skips files another process still holds. If the
                        // archive already exists, Create mode throws and the original is kept. The
                        // original is queued for deletion only after its zip is written.
                        if (IsFileReadable(logFile))
                        {
                            try
                            {
                                using (ZipArchive zip = ZipFile.Open(logFile + StringTable.Lookup(-274371725), ZipArchiveMode.Create))
                                {
                                    zip.CreateEntryFromFile(logFile, Path.GetFileName(logFile), CompressionLevel.Fastest);
                                }
                                toDelete.Add(logFile);
                            }
                            catch
                            {
                            }
                        }
                    }

                    // The new zips are not in this list. A file that is locked or fails to delete
                    // is silently left for a later day.
                    foreach (string path in toDelete)
                    {
                        if (IsFileReadable(path))
                        {
                            try
                            {
                                File.Delete(path);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                private bool MatchesPrefix(string path)
                {
                    // The separator after the prefix keeps files out whose names only start with
                    // the prefix's characters.
                    return Path.GetFileName(path).StartsWith(namePrefix + StringTable.Lookup(-274366369));
                }

                /// <summary>
                /// Opening with FileShare.None fails while any other handle is open. An empty file
                /// still counts as readable, because ReadByte just returns -1. A directory cannot
                /// be opened this way, so it reports false and is never zipped or deleted.
                /// </summary>
                internal static bool IsFileReadable(string path)
                {
                    try
                    {
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            stream.ReadByte();
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Record equality compares the property map by reference, not by its contents.
        /// </summary>
        internal sealed record NamedProperties(string Name, IReadOnlyDictionary<string, string> Properties);

        /// <summary>
        /// Pairs a node id with an optional parent id, compared by value.
        /// </summary>
        public sealed record NodeReference(Guid NodeID, Guid? ParentId);

        internal sealed partial record ActionHolder(Action<ActionArgs> Handler);
    }
}
