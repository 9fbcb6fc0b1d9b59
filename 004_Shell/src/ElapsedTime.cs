using MessagePack;

/// <summary>
/// Carries a duration as a raw tick count under key 0.
/// </summary>
[MessagePackObject(false)]
public sealed class ElapsedTime : ServiceMessage
{
    private readonly long ticks;

    public ElapsedTime(long a)
    {
        ticks = a;
    }

    [Key(0)]
    public long Ticks
    {
        get
        {
            return ticks;
        }
    }
}
