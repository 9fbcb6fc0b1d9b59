/*
 * Defines an interval whose Start is strictly below its End, and tests overlap against another
 * interval or a single value using strict comparisons.
 */
using System;

namespace IntervalTree
{
    public struct Interval<T> where T : IComparable<T>
    {
        public T Start ;
        public T End ;

        public Interval (T start, T end)
        {
            // Equal bounds are rejected, so a zero-length interval cannot be built.
            if (start.CompareTo(end) >= 0) {
                    throw new ArgumentException("the start value of the interval must be smaller than the end value. null interval are not allowed");
            }

            Start = start;
            End = end;
        }

        public bool OverlapsWith(Interval<T> other)
        {

            // Touching intervals do not overlap: [1, 3] against [3, 5] gives 3 > 3, which is
            // false.
            return this.Start.CompareTo(other.End)< 0 && this.End.CompareTo(other.Start) > 0;
        }

        public bool OverlapsWith(T otherValue)
        {

            return this.Start.CompareTo(otherValue) < 0 && this.End.CompareTo(otherValue) >  0;
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Start.ToString(), End.ToString());
        }
    }
}
