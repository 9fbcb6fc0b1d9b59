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

    public bool IsCurrent()
    {
        return isCurrent;
    }

    public bool IsSystemDefault()
    {
        return isSystemDefault;
    }
}
