/// <summary>
/// How an IP list or country entry is applied.
/// </summary>
public enum GeoIPMode
{
    Disabled,
    Blacklist,
    Whitelist,
    Blocklist,
    Safelist,
    GeoIPOverrideList
}
