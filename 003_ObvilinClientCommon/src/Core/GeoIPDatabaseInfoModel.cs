/*
 * Holds a readable database type, a readable database version and an optional time of the last
 * update check. All three are set once in the constructor and exposed only through read-only
 * properties.
 */
using System;

namespace Obvilin.ClientCommon.Core
{
    public class GeoIPDatabaseInfoModel
    {
        private readonly string _readableDatabaseType;
        private readonly string _readableDatabaseVersion;
        /// <summary>
        /// Nullable, so a missing check time is carried as null.
        /// </summary>
        private readonly DateTime? _lastUpdateCheck;

        public GeoIPDatabaseInfoModel(string readableDatabaseType, string readableDatabaseVersion, DateTime? lastUpdateCheck)
        {
            _readableDatabaseType = readableDatabaseType;
            _readableDatabaseVersion = readableDatabaseVersion;
            _lastUpdateCheck = lastUpdateCheck;
        }

        public DateTime? LastUpdateCheck { get { return _lastUpdateCheck; } }
        public string ReadableDatabaseType { get { return _readableDatabaseType; } }
        public string ReadableDatabaseVersion { get { return _readableDatabaseVersion; } }
    }
}
