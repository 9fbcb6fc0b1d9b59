using System;
using Obvilin.Service.Shared;

/// <summary>
/// How times are shown: the system's own format or the app's, and which zone.
/// </summary>
public sealed record TimeSettings(bool UseSystemFormat, TimeReference TimeZoneToShow);

/// <summary>
/// The clock settings the time views follow, with the hook that tells them when the system clock
/// changed.
/// </summary>
public sealed class TimeService
{
    private readonly ICurrentValue<TimeSettings> settings;
    private readonly Action<Action> subscribeTimeChanged;

    internal TimeService(ICurrentValue<TimeSettings> settings, Action<Action> subscribeTimeChanged)
    {
        this.settings = settings;
        this.subscribeTimeChanged = subscribeTimeChanged;
    }

    public TimeSettings CurrentTimeSettings => settings.Value;

    /// <summary>
    /// A time as the views show it in the given zone (Origin: the zone the time was taken in,
    /// UTC, or this machine's): the time text, and the zone's offset. The system format is the
    /// culture's; otherwise the console's sortable one, with seconds in the long form.
    /// </summary>
    internal (string, string) FormatTimestamp(ZonedTimestamp timestamp, TimeReference zone, bool longForm)
    {
        var utc = DateTime.SpecifyKind(timestamp.GetTimestamp(), DateTimeKind.Utc);
        DateTime shown;
        TimeSpan offset;
        switch (zone)
        {
            case TimeReference.Origin:
                offset = timestamp.GetTimeZone().GetUtcOffset(NodaTime.Instant.FromDateTimeUtc(utc)).ToTimeSpan();
                shown = utc + offset;
                break;
            case TimeReference.UTC:
                offset = TimeSpan.Zero;
                shown = utc;
                break;
            default:
                shown = utc.ToLocalTime();
                offset = TimeZoneInfo.Local.GetUtcOffset(utc);
                break;
        }

        var text = CurrentTimeSettings.UseSystemFormat
            ? shown.ToString(longForm ? "G" : "g", System.Globalization.CultureInfo.CurrentCulture)
            : shown.ToString(longForm ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        return (text, (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm"));
    }
}
