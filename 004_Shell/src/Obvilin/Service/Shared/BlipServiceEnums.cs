/*
 * Service-side enums: IP list kinds with the same names and values as IPListType, byte-sized log
 * levels numbered from Trace up to None, operational commands, and byte-sized subscription types
 * for logs, metrics and observations.
 */
namespace Obvilin.Service.Shared;

public enum BlipIPListType
{
    Safelist = 0,
    Blocklist = 1,
    GeoIPOverrideList = 2,
}

public enum BlipLogLevel : byte
{
    Trace = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Critical = 5,
    None = 6,
}

public enum BlipOperationalCommand
{
    Stop = 0,
    Restart = 1,
    TriggerMetrics = 2,
    Upgrade = 3,
    TriggerLicenseCheck = 4,
}

public enum BlipSubscribeToMessageToServiceSubscriptionType : byte
{
    Log = 0,
    Metric = 1,
    Observation = 2,
}
