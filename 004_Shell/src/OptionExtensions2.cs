/*
 * Extension methods for two three-state wrapper types, Option and Maybe, with matching overloads
 * for each. Pluck passes Empty and Absent through unchanged and applies the selector only to a
 * present value. Match and MatchAsync choose one of three callbacks based on the status.
 */
using System;
using System.Threading.Tasks;

internal static class OptionExtensions2
{
    /// <summary>
    /// A null source yields Empty rather than throwing. The selector runs only when the status is
    /// neither Empty nor Absent. For example, a present 5 with x =&gt; x * 2 gives Of(10).
    /// </summary>
    internal static Option<TPlucked> Pluck<T, TPlucked>(this Option<T> source, Func<T, TPlucked> selector)
    => source is null
        ? Option<TPlucked>.Empty()
        : source.GetStatus() switch
        {
            OptionStatus.Empty => Option<TPlucked>.Empty(),
            OptionStatus.Absent => Option<TPlucked>.Absent(),
            _ => Option<TPlucked>.Of(selector(source.GetValue())),
        };

    /// <summary>
    /// Unlike Pluck, this method has no null check. Any status other than Absent or Empty is
    /// treated as present.
    /// </summary>
    internal static TResult Match<T, TResult>(
        this Option<T> source,
        Func<T, TResult> onPresent,
        Func<TResult> whenAbsent,
        Func<TResult> whenEmpty
    ) => source.GetStatus() switch
    {
        OptionStatus.Absent => whenAbsent(),
        OptionStatus.Empty => whenEmpty(),
        _ => onPresent(source.GetValue()),
    };

    /// <summary>
    /// Only the present branch awaits. The Absent and Empty callbacks run synchronously, and their
    /// results are returned through this method's task.
    /// </summary>
    internal static async Task<TResult> MatchAsync<T, TResult>(
        this Option<T> source,
        Func<T, Task<TResult>> onPresent,
        Func<TResult> whenAbsent,
        Func<TResult> whenEmpty
    ) => source.GetStatus() switch
    {
        OptionStatus.Absent => whenAbsent(),
        OptionStatus.Empty => whenEmpty(),
        _ => await onPresent(source.GetValue()),
    };

    /// <summary>
    /// Same mapping as the Option overload: null becomes Empty, and Empty and Absent pass through
    /// without calling the selector.
    /// </summary>
    internal static Maybe<TPlucked> Pluck<T, TPlucked>(this Maybe<T> source, Func<T, TPlucked> selector)
    => source is null
        ? Maybe<TPlucked>.Empty()
        : source.GetStatus() switch
        {
            MaybeStatus.Empty => Maybe<TPlucked>.Empty(),
            MaybeStatus.Absent => Maybe<TPlucked>.Absent(),
            _ => Maybe<TPlucked>.Of(selector(source.GetValue())),
        };

    internal static TResult Match<T, TResult>(
        this Maybe<T> source,
        Func<T, TResult> onPresent,
        Func<TResult> whenAbsent,
        Func<TResult> whenEmpty
    ) => source.GetStatus() switch
    {
        MaybeStatus.Absent => whenAbsent(),
        MaybeStatus.Empty => whenEmpty(),
        _ => onPresent(source.GetValue()),
    };

    internal static async Task<TResult> MatchAsync<T, TResult>(
        this Maybe<T> source,
        Func<T, Task<TResult>> onPresent,
        Func<TResult> whenAbsent,
        Func<TResult> whenEmpty
    ) => source.GetStatus() switch
    {
        MaybeStatus.Absent => whenAbsent(),
        MaybeStatus.Empty => whenEmpty(),
        _ => await onPresent(source.GetValue()),
    };
}
