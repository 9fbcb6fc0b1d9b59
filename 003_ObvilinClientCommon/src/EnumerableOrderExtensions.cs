namespace Obvilin.ClientCommon
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableOrderExtensions
    {
        /// <summary>
        /// Orders the items as their keys stand in example; items whose key is not there come
        /// last. Items with the same key keep their order.
        /// </summary>
        public static IEnumerable<T> OrderByExample<T, TKey>(this IEnumerable<T> source, IEnumerable<TKey> example, Func<T, TKey> keySelector)
        {
            var positions = example.ToList();
            return source.OrderBy(item =>
            {
                var position = positions.IndexOf(keySelector(item));
                return position < 0 ? int.MaxValue : position;
            });
        }
    }
}
