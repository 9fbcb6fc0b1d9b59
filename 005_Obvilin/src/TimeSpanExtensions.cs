/*
 * Extension methods that compute a duration and pass it to ScheduleContext.Delay. The duration is
 * a fixed number of hours, minutes or seconds, or it is worked out from the context's current UTC
 * time: the gap to the next whole minute, hour or day, or to a given clock time today or tomorrow.
 * The two patterns are built once per type.
 */
using System;
using System.Text.RegularExpressions;

#nullable enable

internal static class TimeSpanExtensions
{
    private static Regex timeOfDayPattern = new Regex(StringTable.GetPropertyName(-1584601905));

    private static Regex timeWithSecondsPattern = new Regex(StringTable.GetPropertyName(-1584601952));

    /// <summary>
    /// Tries the pattern without seconds first, then the one with seconds; input matching neither
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static void DelayUntilTime(this ScheduleContext context, string time, bool nextDay)
    {
        Match match = timeOfDayPattern.Match(time);
        DateTime dateTime = context.GetUtcNow();
        TimeSpan? nullable = default(TimeSpan?);
        if (match.Success)
        {
            int hours = int.Parse(match.Groups[StringTable.GetPropertyName(-1584602012)].Value);
            int minutes = int.Parse(match.Groups[StringTable.GetPropertyName(-1584601991)].Value);
            nullable = new TimeSpan(hours, minutes, 0);
        }
        else
        {
            Match match2 = timeWithSecondsPattern.Match(time);
            if (match2.Success)
            {
                int hours2 = int.Parse(match2.Groups[StringTable.GetPropertyName(-1584602012)].Value);
                int minutes2 = int.Parse(match2.Groups[StringTable.GetPropertyName(-1584601991)].Value);
                int seconds = int.Parse(match2.Groups[StringTable.GetPropertyName(-1584601997)].Value);
                nullable = new TimeSpan(hours2, minutes2, seconds);
            }
            else
            {
                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584602043), StringTable.GetPropertyName(-1584602018) + time + StringTable.GetPropertyName(-1584602030));
            }
        }
        if (nullable.HasValue)
        {
            TimeSpan valueOrDefault = nullable.GetValueOrDefault();
            // With nextDay, the target is tomorrow's midnight plus the parsed time. For example,
            // at 22:30 with 06:15 the delay is 7h45m.
            if (nextDay)
            {
                DateTime dateTime2 = dateTime.Date.AddDays(1.0) + valueOrDefault;
                if (dateTime2 > dateTime)
                {
                    TimeSpan duration = dateTime2 - dateTime;
                    context.Delay(duration);
                    return;
                }
                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584602087), StringTable.GetPropertyName(-1584602094));
            }
            // Without nextDay, the time must still lie ahead today: at 10:00, 10:45 delays 45
            // minutes, while 09:30 or exactly 10:00 throws.
            if (valueOrDefault > dateTime.TimeOfDay)
            {
                TimeSpan duration2 = valueOrDefault - dateTime.TimeOfDay;
                context.Delay(duration2);
                return;
            }
            throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584601148), StringTable.GetPropertyName(-1584602094));
        }
    }

    public static void DelayHours(this ScheduleContext context, int hours)
    {
        context.Delay(TimeSpan.FromHours(hours));
    }

    public static void DelayMinutes(this ScheduleContext context, int minutes)
    {
        context.Delay(TimeSpan.FromMinutes(minutes));
    }

    public static void DelaySeconds(this ScheduleContext context, int seconds)
    {
        context.Delay(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>
    /// Adds a minute and truncates to whole minutes, so 12:34:20.5 gives 12:35:00 and a 39.5 s
    /// delay; exactly 12:34:00 waits a full 60 s.
    /// </summary>
    public static void DelayToNextMinute(this ScheduleContext context)
    {
        DateTime dateTime = context.GetUtcNow();
        DateTime dateTime2 = dateTime.AddMinutes(1.0);
        TimeSpan duration = new DateTime(dateTime2.Year, dateTime2.Month, dateTime2.Day, dateTime2.Hour, dateTime2.Minute, 0, DateTimeKind.Utc) - dateTime;
        context.Delay(duration);
    }

    /// <summary>
    /// AddHours rolls the date, so 23:10 targets the next day's 00:00 and waits 50 minutes; exactly
    /// on the hour waits a full hour.
    /// </summary>
    public static void DelayToNextHour(this ScheduleContext context)
    {
        DateTime dateTime = context.GetUtcNow();
        DateTime dateTime2 = dateTime.AddHours(1.0);
        TimeSpan duration = new DateTime(dateTime2.Year, dateTime2.Month, dateTime2.Day, dateTime2.Hour, 0, 0, DateTimeKind.Utc) - dateTime;
        context.Delay(duration);
    }

    /// <summary>
    /// Targets the next midnight: at 12:00 it waits 12 hours, and at exactly midnight it waits 24
    /// hours.
    /// </summary>
    public static void DelayToNextDay(this ScheduleContext context)
    {
        DateTime dateTime = context.GetUtcNow();
        DateTime dateTime2 = dateTime.AddDays(1.0);
        TimeSpan duration = new DateTime(dateTime2.Year, dateTime2.Month, dateTime2.Day, 0, 0, 0, DateTimeKind.Utc) - dateTime;
        context.Delay(duration);
    }
}
