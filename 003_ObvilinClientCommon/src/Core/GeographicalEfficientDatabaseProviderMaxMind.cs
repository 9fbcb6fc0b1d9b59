/*
 * Loads a MaxMind country database for IP lookups, keeps it current and publishes each loaded
 * database to a subscriber. Initialize wires the callbacks, deletes files left over from earlier
 * replacements, watches an update-permission flag to schedule a one-shot download check, then
 * loads the database named in the shared key-value settings or falls back to a copy of the bundled
 * seed file. The settings hold the current filename, its MD5 and the last check time, so an
 * instance without update permission can follow changes written by the one that has it through
 * ResyncDatabase. The second class wraps one opened file, computing its fingerprint and hash and
 * answering country lookups.
 */
namespace Obvilin.ClientCommon.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Reactive.Linq;
	using MaxMind.Db;
    using System.Reactive.Threading.Tasks;
    using System.Collections.Immutable;
    using System.Globalization;

    internal class GeographicalEfficientDatabaseProviderMaxMind : IGeographicalEfficientDatabaseProvider
    {
        internal const string providerName = "com.maxmind";

        private IProviderKeyValueSettings _keyValueSettings;
        private Func<string, string> _pathToFile;

        /// <summary>
        /// Holds the database in use; assigning Value is how every newly loaded database reaches
        /// the databaseAvailable callback, and it stays null until some file loads.
        /// </summary>
        private MutableCurrentValue<IGeographicalEfficientLoadedDatabase> _loadedDatabases = new MutableCurrentValue<IGeographicalEfficientLoadedDatabase>(null);

        private IDisposable _currentTimerDisposable;

        /// <summary>
        /// The first check runs ten seconds after permission is first granted; any later grant
        /// waits eighteen hours.
        /// </summary>
        private static readonly TimeSpan _firstUpdateAfter = TimeSpan.FromSeconds(10.0);
        private static readonly TimeSpan _updateAfter = TimeSpan.FromHours(18.0);

        /// <summary>
        /// Set on the first scheduling, so only the first grant of permission gets the short delay.
        /// </summary>
        private bool _hasUpdatedFirst;

        private CurrentValue<bool> _canUpdateDatabaseCurrentValue;

        /// <summary>
        /// Appended to a replaced database file instead of deleting it at once; Initialize deletes
        /// every file with this suffix on the next start.
        /// </summary>
        private const string deleteWhenExtension = ".old-geoip-delete-later";
        private const string latestUpdatedDatabaseFilename = "GeoLite2-Country_latestupdate.mmdb";
        private const string seedDatabaseFilename = "GeoLite2-Country.mmdb";

        private const string currentDatabaseFilenameKey = "currentDatabaseFilename";
        private const string currentDatabaseMD5Key = "currentDatabaseMD5";

        private const string lastDatabaseUpdateCheckKey = "lastDatabaseUpdateCheck";

        /// <summary>
        /// Last raw setting string seen; it starts as a non-null literal so the first comparison,
        /// even against a missing (null) setting, never matches and the callback fires once.
        /// </summary>
        private string _lastKnownLastCheck = "Z^QG-9RM#~-.Z:FMGK;EMKD";

        private Action<DateTime?> _updateCheckHappened;

        public string ProviderName
        {
            get
            {
                return providerName;
            }
        }
        
        /// <summary>
        /// Order matters here: settings must be assigned before UpdateLastUpdateCheck reads them,
        /// and _pathToFile before the cleanup and the load use it.
        /// </summary>
        public void Initialize(Action<IGeographicalEfficientLoadedDatabase> databaseAvailable, Action<DateTime?> updateCheckHappened, IProviderKeyValueSettings keyValueSettings, Func<string, string> pathToFile, CurrentValue<bool> canUpdateDatabaseCurrentValue)
        {
            this._canUpdateDatabaseCurrentValue = canUpdateDatabaseCurrentValue;
            this._updateCheckHappened = updateCheckHappened;
            _loadedDatabases.Observable.Subscribe(databaseAvailable);
            _keyValueSettings = keyValueSettings;

            // Check when was last update check
            UpdateLastUpdateCheck();

            _pathToFile = pathToFile;

            // Clean up legacy files
            if (!string.IsNullOrWhiteSpace(deleteWhenExtension))
            {
                // Resolving a made-up file name only serves to find the storage directory.
                string path = Path.GetDirectoryName(_pathToFile("dummy.txt"));
                var files = Directory.GetFiles(path, "*");
                foreach (var f in files)
                {
                    // Deletion failures are ignored, so a file still in use simply waits for a
                    // later start.
                    if (f.StartsWith(path, StringComparison.InvariantCultureIgnoreCase) && f.EndsWith(deleteWhenExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            

            // Wait for permission
            bool knownUpdate = false;
            // knownUpdate starts false, so an initial false does nothing and only changes act;
            // each change cancels the pending timer, and a change to true starts a timer that
            // fires once and runs UpdateDatabase once.
            canUpdateDatabaseCurrentValue.Observable.Subscribe(canUpdate =>
            {
                if (knownUpdate == canUpdate) return;
                knownUpdate = canUpdate;

                // cancel previous timers
                if (_currentTimerDisposable != null)
                {
                    _currentTimerDisposable.Dispose();
                    _currentTimerDisposable = null;
                }

                // Allowed to update. Schedule the next update check.
                if (canUpdate)
                {
                    var waitTime = _hasUpdatedFirst ? _updateAfter : _firstUpdateAfter;
                    _hasUpdatedFirst = true;
                    _currentTimerDisposable = Observable.Timer(waitTime).Subscribe(_ =>
                    {
                        UpdateDatabase();
                    });
                }
            });

            LookForCurrentDatabase();
        }

        /// <summary>
        /// Reports the last check time only when the stored string changed; the value is UTC ticks
        /// written with invariant culture, and a missing or unparsable value is reported as null.
        /// </summary>
        private void UpdateLastUpdateCheck()
        {
            var currentLastCheckString = _keyValueSettings.GetValue(lastDatabaseUpdateCheckKey,null);
            if (_lastKnownLastCheck == currentLastCheckString) return;
            _lastKnownLastCheck = currentLastCheckString;
            long currentLastCheck;
            if (Int64.TryParse(currentLastCheckString,System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out currentLastCheck))
            {
                var date = new DateTime(currentLastCheck);
                this._updateCheckHappened(date);
            }
            else
            {
                this._updateCheckHappened(null);
            }
        }

        /// <summary>
        /// Only instances without update permission re-read the check time, since the permitted
        /// instance reports its own checks directly.
        /// </summary>
        private void ResyncKnownUpdate()
        {
            // this instance performs the update checks itself
            if (_canUpdateDatabaseCurrentValue.Value) return;

            // somebody else must be updating. Check if last check has changed.
            UpdateLastUpdateCheck();
        }


        

        /// <summary>
        /// Nothing happens unless a MaxMind database is loaded; its MD5 goes to the fetcher, a null
        /// updateFile means no newer file, and errors are swallowed so the check time is then not
        /// recorded.
        /// </summary>
        private void UpdateDatabase()
        {
            var loadedDatabaseMaxMind = _loadedDatabases.Value as GeographicalEfficientLoadedDatabaseMaxMind;
            wLog2.Log("Trying to update to a new Geographical database from {0}. Starting.".FormatInvariant(loadedDatabaseMaxMind==null ? "some database":loadedDatabaseMaxMind.CurrentDatabaseFingerprint));
            string md5 = null;
            if (loadedDatabaseMaxMind!=null)
            {
                md5 = loadedDatabaseMaxMind.MD5;
            }
            if (loadedDatabaseMaxMind == null) return;
            string loadedFileBeforeUpdate = loadedDatabaseMaxMind.DatabasePath;
            MaxMindUpdateFetcher.UpdateDatabaseAsync(md5).ToObservable().Subscribe(updateFile => 
            {
                // Mark when update check happened
                var checkDate = DateTime.UtcNow;
                // Stored as ticks so UpdateLastUpdateCheck, here or in another instance, can parse
                // it back.
                _keyValueSettings.SetValue(lastDatabaseUpdateCheckKey, checkDate.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture));
                wLog2.Log("Got a response for the update check. It has been saved!");

                this._updateCheckHappened(checkDate);

                if (updateFile != null)
                {
                    // if an update was downloaded, save it
                    var maybeNewPath = _pathToFile(latestUpdatedDatabaseFilename);
                    // The download always goes to the same staging name and is only adopted after
                    // it opens successfully.
                    File.WriteAllBytes(maybeNewPath, updateFile.Bytes);
                    wLog2.Log("The downloaded database {0} has been saved".FormatInvariant(latestUpdatedDatabaseFilename)); 

                    // see that it can be opened
                    var maybeNewDatabase = GeographicalEfficientLoadedDatabaseMaxMind.TryLoad(maybeNewPath);
                    if (maybeNewDatabase != null)
                    {
                        // validated, so move into app data storage
                        // Calculate path
                        var newDbPath = maybeNewDatabase.CurrentDatabaseFingerprint+"_"+Guid.NewGuid().ToString().Split('-')[0] + Path.GetExtension(maybeNewPath);
                        wLog2.Log("It's valid! Let's put it in the right place {0}".FormatInvariant(newDbPath));
                        var pathToStore = _pathToFile(newDbPath);
                        var newDb = maybeNewDatabase.CopyDatabase(pathToStore);

                        // close original database
                        maybeNewDatabase.Dispose();

                        // free up the original loaded database while we mark it for cleanup.
                        loadedDatabaseMaxMind.Dispose();

                        // mark it for cleanup
                        File.Move(loadedFileBeforeUpdate, loadedFileBeforeUpdate + deleteWhenExtension);

                        // store and load as the new database

                        {
                            // Only the file name is stored, not the full path;
                            // LookForCurrentDatabase resolves it again through _pathToFile.
                            var list = ImmutableDictionary.CreateBuilder<string, string>();
                            list[currentDatabaseFilenameKey] = newDbPath;
                            list[currentDatabaseMD5Key] = newDb.MD5;
                            _keyValueSettings.SetValues(list);
                        }

                        wLog2.Log("The path {0} and md5 {1} have been saved".FormatInvariant(newDbPath, newDb.MD5));
                        // Publishing here hands the new database to the databaseAvailable
                        // callback.
                        _loadedDatabases.Value = newDb;
                    }
                }
            }, ex=>{});
        }

       

        /// <summary>
        /// Callers pass the type and version they expect; on a mismatch the database is reloaded
        /// from the settings, which may now name a file downloaded elsewhere.
        /// </summary>
        public void ResyncDatabase(string readableType, string readableVersion)
        {
            ResyncKnownUpdate();

            var loadedDatabase = _loadedDatabases.Value;
            if (loadedDatabase == null) return;

            // currently loaded database matches the argument, so do nothing
            if (loadedDatabase.ReadableDatabaseType == readableType && loadedDatabase.ReadableDatabaseVersion == readableVersion) return;

            // We are not matching the supplied database identifier. Redo.
            LookForCurrentDatabase();
        }

        /// <summary>
        /// A missing filename or MD5 setting, or a file that fails to open, falls back to the seed;
        /// the stored MD5 is only checked for presence here.
        /// </summary>
        private void LookForCurrentDatabase()
        {
            var currentDatabaseFilename = _keyValueSettings.GetValue(currentDatabaseFilenameKey, null);
            var currentDatabaseMD5 = _keyValueSettings.GetValue(currentDatabaseMD5Key, null);

            wLog2.Log("Trying to look for geographic database {0}, with md5 {1}".FormatInvariant(currentDatabaseFilename, currentDatabaseMD5));

            if (currentDatabaseFilename == null || currentDatabaseMD5 == null)
            {
                LoadFromSeedDatabase();
                return;
            }

            string path = _pathToFile(currentDatabaseFilename);
            wLog2.Log("Trying to load the geographic database from {0}".FormatInvariant(path));

            var database = GeographicalEfficientLoadedDatabaseMaxMind.TryLoad(path);
            if (database!=null)
            {
                wLog2.Log("Successful! Loaded geographic database identifier {0}".FormatInvariant(database.CurrentDatabaseFingerprint));
                _loadedDatabases.Value = database;
            }
            else
            {
                wLog2.Log("Failed to load the geographic database.");
                LoadFromSeedDatabase();
            }
        }

        /// <summary>
        /// The seed is copied under a fresh unique name so the bundled file itself is never the one
        /// later renamed for deletion; if the seed fails to load, nothing is published.
        /// </summary>
        private void LoadFromSeedDatabase()
        {
            var seedDbPath = _pathToFile(seedDatabaseFilename);
            wLog2.Log("Loading seed database from {0}".FormatInvariant(seedDbPath)); 

            var loadedDatabase = GeographicalEfficientLoadedDatabaseMaxMind.TryLoad(seedDbPath);
            if (loadedDatabase != null)
            {
                // Copy it to new filename
                var newDbPath = loadedDatabase.CurrentDatabaseFingerprint + "_" + Guid.NewGuid().ToString().Split('-')[0] + Path.GetExtension(seedDbPath);
                wLog2.Log("Copy the seed database to the local folder ( {0} )".FormatInvariant(newDbPath));
                var pathToStore = _pathToFile(newDbPath);

                var newDb = loadedDatabase.CopyDatabase(pathToStore);
                loadedDatabase.Dispose();

                // Store settings if we are supposed to
                if (_canUpdateDatabaseCurrentValue.Value == true)
                {
                    var list = ImmutableDictionary.CreateBuilder<string, string>();
                    list[currentDatabaseFilenameKey] = newDbPath;
                    list[currentDatabaseMD5Key] = newDb.MD5;
                    _keyValueSettings.SetValues(list);
                    wLog2.Log("The path {0} and md5 {1} have been saved".FormatInvariant(newDbPath, newDb.MD5));
                }
                

                _loadedDatabases.Value = newDb;
            }
        }


        
    }


    /// <summary>
    /// Owns one open Reader for one file; Dispose closes the reader, and the path, fingerprint and
    /// hash are fixed at construction.
    /// </summary>
    internal class GeographicalEfficientLoadedDatabaseMaxMind : IGeographicalEfficientLoadedDatabase, IGeographicalCountryLookup, IDisposable
    {
        private const string databaseType = "com.maxmind";

        private readonly string _databaseFingerprint;

        private readonly Reader _reader;

        private readonly string _databasePath;
        private readonly string _md5;
        private readonly string _readableDatabaseVersion;
        public string MD5
        {
            get
            {
                return this._md5;
            }
        }
        public string DatabasePath
        {
            get
            {
                return this._databasePath;
            }
        }

        private GeographicalEfficientLoadedDatabaseMaxMind(Reader reader, string databasePath, string databaseFingerprint)
        {
            this._reader = reader;
            this._databasePath = databasePath;
            this._databaseFingerprint = databaseFingerprint;
            // Combines the metadata type and the build date in the current culture's short date
            // format.
            this._readableDatabaseVersion = this._reader.Metadata.DatabaseType + "/" + this._reader.Metadata.BuildDate.ToString("d");

            // The hash covers the whole file, read again from disk after the reader opened it.
            var bytes = File.ReadAllBytes(this._databasePath);
            this._md5 = MD.GetMD5Hash(bytes);
        }

        /// <summary>
        /// File.Copy does not overwrite, so callers pass unique names; the result is null if the
        /// copy cannot be opened.
        /// </summary>
        public GeographicalEfficientLoadedDatabaseMaxMind CopyDatabase(string newDatabasePath)
        {
            File.Copy(this._databasePath, newDatabasePath);
            return TryLoad(newDatabasePath);
        }

        /// <summary>
        /// Returns null when the file is missing or the Reader throws; the exception is only
        /// logged.
        /// </summary>
        public static GeographicalEfficientLoadedDatabaseMaxMind TryLoad(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    var reader = new Reader(path);
                    // Used as the fingerprint and as the prefix of stored filenames, so it
                    // includes the build date in a fixed, separator-free format.
                    var dbId = "built " + reader.Metadata.BuildDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "_" + reader.Metadata.DatabaseType;
                    return new GeographicalEfficientLoadedDatabaseMaxMind(reader, path, dbId);
                }
                catch (Exception ex)
                {
                    wLog2.Log("Failed to load the geographic database {0} because {1}.".FormatInvariant(path, ex));
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the address has no record or the record has no country map; the ISO
        /// code is read from that map's "iso_code" entry.
        /// </summary>
        public string LookupCountryCodeForIPAddress(IPAddress address)
        {
            var result = _reader.Find<Dictionary<string, object>>(address);
            if (result == null)
                return null;
            
            object countryObj;
            if (!result.TryGetValue("country", out countryObj))
                return null;

            var countryDict = countryObj as Dictionary<string, object>;
            if (countryDict == null)
                return null;

            var isoCode = countryDict["iso_code"] as string;
            if (isoCode == null)
                return null;
            return isoCode;
        }

        /// <summary>
        /// Reports the provider name, so a loaded database can be matched to the provider that
        /// produced it.
        /// </summary>
        public string DatabaseType
        {
            get
            {
                return GeographicalEfficientDatabaseProviderMaxMind.providerName;
            }
        }

        public string CurrentDatabaseFingerprint
        {
            get
            {
                return this._databaseFingerprint;
            }
        }

        public string ReadableDatabaseVersion
        {
            get
            {
                return this._readableDatabaseVersion;
            }
        }

        public string ReadableDatabaseType
        {
            get
            {
                // Fixed for every file; ResyncDatabase compares it together with
                // ReadableDatabaseVersion.
                return "GeoIP2 Lite";
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }

}
