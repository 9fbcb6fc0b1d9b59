/*
 * Reports the geographical database's readable type, its version and the optional time of the last
 * update check. These travel as a serializable service event with a fixed resolved type string,
 * are stored as given and are read back through getter methods.
 */
using System;
using System.Text;

namespace Obvilin.Client
{
    [Serializable]
    public sealed class GeographicalDatabaseInfoServiceEvent : ServiceEvent
    {
        private readonly string _readableDatabaseType;
        private readonly string _readableDatabaseVersion;
        /// <summary>
        /// Null when no update check time was supplied. The constructor stores whatever it
        /// receives, including null strings for the type and version.
        /// </summary>
        private readonly DateTime? _lastUpdateCheck;
        private string _eventID;

        public GeographicalDatabaseInfoServiceEvent(string readableDatabaseType, string readableDatabaseVersion, DateTime? lastUpdateCheck)
        {
            _readableDatabaseType = readableDatabaseType;
            _readableDatabaseVersion = readableDatabaseVersion;
            _lastUpdateCheck = lastUpdateCheck;
            _eventID = GuidHelper.CreateShortGuid();
        }

        public override string EventID
        {
            get { return _eventID; }
        }

        public override string ServiceEventType
        {
            get { return StringResolver.GetString(2036237325); }
        }

        public DateTime? GetLastUpdateCheck()
        {
            return _lastUpdateCheck;
        }

        public string GetReadableDatabaseType()
        {
            return _readableDatabaseType;
        }

        public string GetReadableDatabaseVersion()
        {
            return _readableDatabaseVersion;
        }
    }
}
