/// <summary>
/// Byte-backed metric kinds: counts of logs, accounts and IPs, plus account names and IP addresses.
/// </summary>
public enum MetricKind : byte
{
    LogCount,
    AccountCount,
    AccountName,
    IPCount,
    IPAddress,
}
