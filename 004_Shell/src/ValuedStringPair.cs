/*
 * Record type derived from RecordBase that adds one ServiceInfo value to the base state. Equality,
 * hashing, text output and copying each extend the base behavior: the base part runs first and the
 * tag value is added after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class ValuedStringPair : RecordBase, IEquatable<ValuedStringPair>
{
    private ServiceInfo tagValue;

    public ValuedStringPair(ServiceInfo tagValue)
    {
        this.tagValue = tagValue;
    }

    private ValuedStringPair(ValuedStringPair other)
        : base(other)
    {
        this.tagValue = other.tagValue;
    }

    protected override Type GetEntityType() => typeof(ValuedStringPair);

    public ServiceInfo GetTagValue() => this.tagValue;

    public void SetTagValue(ServiceInfo value) => this.tagValue = value;

    public override string ToString()
    {
        var builder = new StringBuilder(StringTable.Lookup(-274356809));
        builder.Append(StringTable.Lookup(-274346812));
        if (this.AppendDetails(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool AppendDetails(StringBuilder builder)
    {
        // If the base wrote any details, a separator from the table is placed between them and the
        // tag field.
        if (base.AppendDetails(builder))
        {
            builder.Append(StringTable.Lookup(-274365808));
        }

        builder.Append(StringTable.Lookup(-274356797));
        builder.Append(this.GetTagValue());
        return true;
    }

    public static bool operator !=(ValuedStringPair? left, ValuedStringPair? right) => !(left == right);

    public static bool operator ==(ValuedStringPair? left, ValuedStringPair? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    public override int GetHashCode()
    {
        // Multiplies the base hash by a constant before adding the tag hash, so both parts affect
        // the result.
        return (base.GetHashCode() * -1521134295) + EqualityComparer<ServiceInfo>.Default.GetHashCode(this.tagValue);
    }

    public override bool Equals(object? obj) => this.Equals(obj as ValuedStringPair);

    /// <summary>
    /// Sends comparisons typed as RecordBase through the object overload, where an instance that is
    /// not a ValuedStringPair turns into null before the typed comparison.
    /// </summary>
    public sealed override bool Equals(RecordBase? other) => this.Equals((object?)other);

    public bool Equals(ValuedStringPair? other)
    {
        return ReferenceEquals(this, other)
               || (base.Equals((RecordBase?)other)
                   && EqualityComparer<ServiceInfo>.Default.Equals(this.tagValue, other!.tagValue));
    }

    /// <summary>
    /// Copies through the private constructor, which passes the source to the base copy constructor
    /// and then assigns the source's tagValue.
    /// </summary>
    public override ValuedStringPair CreateCopy() => new ValuedStringPair(this);

    public void Deconstruct(out ServiceInfo tagValue)
    {
        tagValue = this.GetTagValue();
    }
}
