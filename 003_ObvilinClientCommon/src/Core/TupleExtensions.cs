/*
 * Adds Splat, which unpacks a two-item tuple and passes both items to an action.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;

    public static class TupleExtensions
    {
        public static void Splat<T1, T2>(this Tuple<T1, T2> tuple, Action<T1, T2> act)
        {
            act(tuple.Item1, tuple.Item2);
        }
    }
}
