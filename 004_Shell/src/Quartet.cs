/*
 * Holds four values with value equality. Equals compares each component with its default comparer.
 * GetHashCode folds the component hashes from a fixed seed, and ToString formats the components'
 * strings through a looked-up format string. The second and third values are exposed as minOSVer
 * and maxOSVer, though they are plain generic components.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Obvilin.Console.Windows.Controls;

#pragma warning disable CS8618
internal sealed class Quartet<T0, T1, T2, T3>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 third;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T3 fourth;
    [DebuggerHidden]
    public Quartet(T0 a, T1 b, T2 c, T3 d)
    {
        first = a;
        second = b;
        third = c;
        fourth = d;
    }
    public T0 First { get { return first; } }
    public T1 minOSVer { get { return second; } }
    public T2 maxOSVer { get { return third; } }
    public T3 Fourth { get { return fourth; } }
    [DebuggerHidden]
    public override bool Equals(object a)
    {
        Quartet<T0, T1, T2, T3> b = a as Quartet<T0, T1, T2, T3>;
        // The "as" cast yields null for any other type, including a Quartet with different type
        // arguments, so such a comparison is false.
        return (object)this == (object)b || (b != null && EqualityComparer<T0>.Default.Equals(first, b.first) && EqualityComparer<T1>.Default.Equals(second, b.second) && EqualityComparer<T2>.Default.Equals(third, b.third) && EqualityComparer<T3>.Default.Equals(fourth, b.fourth));
    }
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Starting from the seed, each step multiplies by the constant and adds the next
        // component's hash. Swapping two components therefore usually changes the result, and a
        // null component contributes 0.
        return ((((-490254428 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(third)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(fourth));
    }
    [DebuggerHidden]
    public override string ToString()
    {
        string format = StringTable.Lookup(-274346661);
        object[] args = new object[4];
        {
            object[] _args = args;
            int _index = 0;
            T0 local = first;
            // A null component becomes a null argument, which string.Format writes as an empty
            // string.
            _args[_index] = (object)local != null ? local.ToString() : null;
        }
        {
            object[] _args = args;
            int _index = 1;
            T1 local = second;
            _args[_index] = (object)local != null ? local.ToString() : null;
        }
        {
            object[] _args = args;
            int _index = 2;
            T2 local = third;
            _args[_index] = (object)local != null ? local.ToString() : null;
        }
        {
            object[] _args = args;
            int _index = 3;
            T3 local = fourth;
            _args[_index] = (object)local != null ? local.ToString() : null;
        }
        // A null provider makes the formatting use the current culture.
        return string.Format(null, format, args);
    }
}
#pragma warning restore CS8618
