/// <summary>
/// The node list's columns, as its rows are sorted by them.
/// </summary>
public enum ColumnKey
{
    Name,
    BlockDetail,
    EngineStatus,
    LicenseStatus,
    OSDetail,
    VersionDetail,
    IPv4Address,
    IPv6Address,
    MachineName,
    LampStatus,
}
