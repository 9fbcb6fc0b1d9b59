/*
 * Casts a reference to one of two derived types as a task, completing with null when the input is
 * null or of another type.
 */
using System.Threading.Tasks;

public static class AsyncCasts
{
    /// <summary>
    /// With no await inside, the returned task has already completed when the method returns.
    /// </summary>
    internal static async Task<TFirst?> ConvertToFirst<TBase, TFirst>(TBase input, Latch latch)
        where TBase : class
        where TFirst : class, TBase
        => input as TFirst;

    internal static async Task<TSecond?> ConvertToSecond<TBase, TSecond>(TBase input, Latch latch)
        where TBase : class
        where TSecond : class, TBase
        => input as TSecond;
}
