using NodaTime;

/// <summary>
/// One entry of the time zone list; a null zone stands for the system default.
/// </summary>
internal sealed class TimeZoneItem
{
    private readonly bool isCurrent;
    private readonly bool isSystemDefault;

    public TimeZoneItem(DateTimeZone? zone, bool isCurrent, bool isSystemDefault)
    {
        Zone = zone;
        this.isCurrent = isCurrent;
        this.isSystemDefault = isSystemDefault;
    }

    public DateTimeZone? Zone { get; }

    /// <summary>
    /// The zone's id; the zone-less entry (the system's zone) shows the text the popup shows for it.
    /// </summary>
    public string DisplayName => Zone?.Id ?? StringTable.Lookup(-274391551);

    /// <summary>
    /// The zone's offset from UTC now.
    /// </summary>
    public string Description => Zone?.GetUtcOffset(SystemClock.Instance.GetCurrentInstant()).ToString() ?? string.Empty;

    /// <summary>
    /// The id stored for the zone; empty for the zone-less entry, as the setting stores the system's zone.
    /// </summary>
    public string GetZoneId() => Zone?.Id ?? string.Empty;

    public bool IsCurrent()
    {
        return isCurrent;
    }

    public bool IsSystemDefault()
    {
        return isSystemDefault;
    }
}
