using System;

/// <summary>
/// The context a time condition is evaluated in.
/// </summary>
public abstract class CallerContext
{
    public abstract MessageBase ToNode();
}

/// <summary>
/// A time context named by a tag: the tag names the time zone the time is seen in. An unknown
/// tag means UTC.
/// </summary>
public sealed class ContextTag : CallerContext
{
    private readonly string tag;

    public ContextTag(string tag)
    {
        this.tag = tag;
    }

    public string GetTag() => tag;

    public TimeZoneInfo GetTimeZone()
    {
        return TimeZoneInfo.TryFindSystemTimeZoneById(tag, out var zone) ? zone : TimeZoneInfo.Utc;
    }

    public override MessageBase ToNode() => new TextSetting2(tag);
}
