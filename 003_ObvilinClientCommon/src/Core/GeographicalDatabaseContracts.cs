namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Net;

    /// <summary>
    /// A loaded country database: its lookups and what identifies it.
    /// </summary>
    public interface IGeographicalEfficientLoadedDatabase
    {
        string LookupCountryCodeForIPAddress(IPAddress address);
        string ReadableDatabaseVersion { get; }
        string ReadableDatabaseType { get; }
        string DatabaseType { get; }
        string CurrentDatabaseFingerprint { get; }
    }

    /// <summary>
    /// Loads a country database, keeps it up to date and hands each newly loaded one to the
    /// callback given to Initialize.
    /// </summary>
    internal interface IGeographicalEfficientDatabaseProvider
    {
        string ProviderName { get; }
        void Initialize(Action<IGeographicalEfficientLoadedDatabase> databaseAvailable, Action<DateTime?> updateCheckHappened, IProviderKeyValueSettings keyValueSettings, Func<string, string> pathToFile, CurrentValue<bool> canUpdateDatabaseCurrentValue);
        void ResyncDatabase(string readableType, string readableVersion);
    }

    public interface IGeographicalBlacklistStatisticsEntry
    {
        string CountryCode { get; }
        uint RangeCount { get; }
        uint AddressCount { get; }
    }
}
