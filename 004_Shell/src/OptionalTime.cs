/// <summary>
/// A time that may be missing: either a zoned timestamp or, instead, a text saying why there is
/// none (never, unknown, ...).
/// </summary>
public sealed class OptionalTime
{
    private readonly ZonedTimestamp? time;

    public OptionalTime(ZonedTimestamp time)
    {
        this.time = time;
    }

    public OptionalTime(string text)
    {
        Text = text;
    }

    /// <summary>
    /// The text shown instead of a time; null when there is a time.
    /// </summary>
    public string? Text { get; }

    public ZonedTimestamp? GetZonedTimestamp() => time;

    /// <summary>
    /// A text that sorts as the times do: the time in round-trip form, else the text shown instead.
    /// </summary>
    public string GetSortText() => time is null ? Text ?? string.Empty : time.GetTimestamp().ToString("o", System.Globalization.CultureInfo.InvariantCulture);
}
