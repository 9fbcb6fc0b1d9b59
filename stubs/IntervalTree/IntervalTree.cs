// Stand-in for the outside package that provides namespace IntervalTree (IntervalTree<TKey, TValue>; not served on
// NuGet): the members 005's IpListManager calls, Add(from, to, value), Query(point) and Clear(), over a plain list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntervalTree
{
    public class IntervalTree<TKey, TValue> where TKey : IComparable<TKey>
    {
        private readonly List<(TKey From, TKey To, TValue Value)> items = new List<(TKey, TKey, TValue)>();

        public void Add(TKey from, TKey to, TValue value) => items.Add((from, to, value));

        /// <summary>The values of every interval that contains the point, ends included.</summary>
        public IEnumerable<TValue> Query(TKey value) => items.Where(item => item.From.CompareTo(value) <= 0 && value.CompareTo(item.To) <= 0).Select(item => item.Value).ToList();

        public void Clear() => items.Clear();
    }
}
