/// <summary>
/// The column sets of the KnownGeoIP, LargeKeyValueStorage and SQLLogonRules migrations, one property per
/// column in table order; Entity Framework takes the column names from these property names.
/// </summary>
internal sealed class GeoIpEntry<T1, T2, T3, T4, T5>
{
    public GeoIpEntry(T1 knownGeoIPID, T2 ipAddress, T3 countryCode, T4 countryName, T5 timestamp)
    {
        KnownGeoIPID = knownGeoIPID;
        IPAddress = ipAddress;
        CountryCode = countryCode;
        CountryName = countryName;
        Timestamp = timestamp;
    }

    public T1 KnownGeoIPID { get; private set; }
    public T2 IPAddress { get; private set; }
    public T3 CountryCode { get; private set; }
    public T4 CountryName { get; private set; }
    public T5 Timestamp { get; private set; }
}

internal sealed class StorageRecord<T1, T2, T3, T4>
{
    public StorageRecord(T1 largeKeyValueStorageID, T2 partition, T3 key, T4 value)
    {
        LargeKeyValueStorageID = largeKeyValueStorageID;
        Partition = partition;
        Key = key;
        Value = value;
    }

    public T1 LargeKeyValueStorageID { get; private set; }
    public T2 Partition { get; private set; }
    public T3 Key { get; private set; }
    public T4 Value { get; private set; }
}

internal sealed class LogonRule<T1, T2, T3, T4, T5, T6, T7>
{
    public LogonRule(T1 sqlLogonRuleID, T2 ruleName, T3 accounts, T4 lockoutDurationMinutes, T5 triggerDurationMinutes,
        T6 triggerThreshold, T7 priority)
    {
        SQLLogonRuleID = sqlLogonRuleID;
        RuleName = ruleName;
        Accounts = accounts;
        LockoutDurationMinutes = lockoutDurationMinutes;
        TriggerDurationMinutes = triggerDurationMinutes;
        TriggerThreshold = triggerThreshold;
        Priority = priority;
    }

    public T1 SQLLogonRuleID { get; private set; }
    public T2 RuleName { get; private set; }
    public T3 Accounts { get; private set; }
    public T4 LockoutDurationMinutes { get; private set; }
    public T5 TriggerDurationMinutes { get; private set; }
    public T6 TriggerThreshold { get; private set; }
    public T7 Priority { get; private set; }
}
