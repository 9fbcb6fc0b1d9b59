/*
 * Pairs a display label with a comparable value. Sorting and comparison look only at the value,
 * while ToString and DisplayString return the label.
 */
using System;

public sealed class LabeledValue<TValue> : IComparable, IComparable<LabeledValue<TValue>>, IComparable<TValue> where TValue : IComparable
{
    private readonly string label;
    private readonly TValue value;

    public LabeledValue(string label, TValue value)
    {
        this.label = label;
        this.value = value;
    }

    /// <summary>
    /// Another wrapper is compared by its inner value and a bare TValue is compared directly;
    /// anything else is passed to the value's own CompareTo, which decides how to handle it.
    /// </summary>
    public int CompareTo(object other)
    {
        if (other is LabeledValue<TValue> otherWrapper)
        {
            return this.value.CompareTo(otherWrapper.value);
        }

        if (other is TValue otherComparable)
        {
            return this.value.CompareTo(otherComparable);
        }

        return this.value.CompareTo(other);
    }

    public int CompareTo(TValue other)
    {
        return this.value.CompareTo(other);
    }

    public string DisplayString
    {
        get
        {
            return this.label;
        }
    }

    public int CompareTo(LabeledValue<TValue> other)
    {
        return this.value.CompareTo(other.value);
    }

    public override string ToString()
    {
        return this.label;
    }
}
