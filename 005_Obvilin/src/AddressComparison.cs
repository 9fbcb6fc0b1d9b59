using System.Net;

/// <summary>
/// Orders IP addresses by value, as AddressComparer does.
/// </summary>
public static class AddressComparison
{
    public static bool LessThan(IPAddress a, IPAddress b) => AddressComparer.GetInstance().Compare(a, b) < 0;

    public static bool LessOrEqualTo(IPAddress a, IPAddress b) => AddressComparer.GetInstance().Compare(a, b) <= 0;

    public static bool GreaterThan(IPAddress a, IPAddress b) => AddressComparer.GetInstance().Compare(a, b) > 0;

    public static bool GreaterOrEqualTo(IPAddress a, IPAddress b) => AddressComparer.GetInstance().Compare(a, b) >= 0;
}
