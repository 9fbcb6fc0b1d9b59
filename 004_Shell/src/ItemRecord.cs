/*
 * Holds one mutable item description: an identifier, a DropPosition kind, two flags, a weight, a
 * rank, a min/max pair and a scale, each with a getter and setter. Equality, hashing, text output
 * and Deconstruct all visit the nine fields in the same declared order. The copy constructor
 * behind Clone also copies each field. A new field must be added to all of them, so that equal
 * records still hash alike.
 */
#nullable enable
using System;
using System.Collections.Generic;

public sealed class ItemRecord : IEquatable<ItemRecord>
{
    private Guid id;
    private DropPosition kind;
    private bool enabled;
    private bool visible;
    private double weight;
    private int rank;
    private double minValue;
    private double maxValue;
    private double scale;

    /// <summary>
    /// Stores each argument as given, and the setters don't check anything either. So minValue may
    /// exceed maxValue, and weight or scale may be negative or NaN.
    /// </summary>
    public ItemRecord(Guid id, DropPosition kind, bool enabled, bool visible, double weight, int rank, double minValue, double maxValue, double scale)
    {
        this.id = id;
        this.kind = kind;
        this.enabled = enabled;
        this.visible = visible;
        this.weight = weight;
        this.rank = rank;
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.scale = scale;
    }

    /// <summary>
    /// Copies each of the nine fields. Guid, bool, int and double are value types, so later setter
    /// calls on a clone leave those fields of the original unchanged.
    /// </summary>
    protected ItemRecord(ItemRecord original)
    {
        id = original.id;
        kind = original.kind;
        enabled = original.enabled;
        visible = original.visible;
        weight = original.weight;
        rank = original.rank;
        minValue = original.minValue;
        maxValue = original.maxValue;
        scale = original.scale;
    }

    protected Type GetEqualityType()
    {
        return typeof(ItemRecord);
    }

    public Guid GetId()
    {
        return id;
    }

    /// <summary>
    /// Every setter changes a field that feeds GetHashCode. A record changed while it is a key in a
    /// Dictionary or HashSet stays under its old hash, and lookups for it miss.
    /// </summary>
    public void SetId(Guid value)
    {
        id = value;
    }

    public DropPosition GetKind()
    {
        return kind;
    }

    public void SetKind(DropPosition value)
    {
        kind = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool GetVisible()
    {
        return visible;
    }

    public void SetVisible(bool value)
    {
        visible = value;
    }

    public double GetWeight()
    {
        return weight;
    }

    public void SetWeight(double value)
    {
        weight = value;
    }

    public int GetRank()
    {
        return rank;
    }

    public void SetRank(int value)
    {
        rank = value;
    }

    public double GetMinValue()
    {
        return minValue;
    }

    public void SetMinValue(double value)
    {
        minValue = value;
    }

    public double GetMaxValue()
    {
        return maxValue;
    }

    public void SetMaxValue(double value)
    {
        maxValue = value;
    }

    public double GetScale()
    {
        return scale;
    }

    public void SetScale(double value)
    {
        scale = value;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(StringTable.Lookup(-274390321));
        builder.Append(StringTable.Lookup(-274346812));
        if (AppendFields(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendFields(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274390298));
        // Guid.ToString() gives the default form of 32 hex digits separated by hyphens.
        builder.Append(GetId().ToString());
        builder.Append(StringTable.Lookup(-274383613));
        builder.Append(GetKind().ToString());
        builder.Append(StringTable.Lookup(-274383561));
        builder.Append(GetEnabled().ToString());
        builder.Append(StringTable.Lookup(-274383574));
        builder.Append(GetVisible().ToString());
        builder.Append(StringTable.Lookup(-274383523));
        // double.ToString() follows the current culture, so the decimal separator can differ
        // between machines, for example 1.5 versus 1,5.
        builder.Append(GetWeight().ToString());
        builder.Append(StringTable.Lookup(-274383501));
        builder.Append(GetRank().ToString());
        builder.Append(StringTable.Lookup(-274383519));
        builder.Append(GetMinValue().ToString());
        builder.Append(StringTable.Lookup(-274383461));
        builder.Append(GetMaxValue().ToString());
        builder.Append(StringTable.Lookup(-274383476));
        builder.Append(GetScale().ToString());
        return true;
    }

    public static bool operator !=(ItemRecord? left, ItemRecord? right)
    {
        return !(left == right);
    }

    public static bool operator ==(ItemRecord? left, ItemRecord? right)
    {
        return (object?)left == (object?)right || ((object?)left != null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Starts from the hash of the fixed equality type. For each field in declared order, it
        // multiplies the running value by the same constant and adds that field's hash. Overflow
        // wraps in the default unchecked context, so the result may be any int, negative included.
        return ((((((((EqualityComparer<Type>.Default.GetHashCode(GetEqualityType()) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(id)) * -1521134295 + EqualityComparer<DropPosition>.Default.GetHashCode(kind)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(enabled)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(visible)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(weight)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(rank)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(minValue)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(maxValue)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(scale);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ItemRecord);
    }

    public bool Equals(ItemRecord? other)
    {
        // Double fields are compared with double.Equals, under which NaN equals NaN. This matches
        // their hash codes, so records holding NaN can still be found in hash-based collections.
        return (object)this == (object?)other || ((object?)other != null && GetEqualityType() == other.GetEqualityType() && EqualityComparer<Guid>.Default.Equals(id, other.id) && EqualityComparer<DropPosition>.Default.Equals(kind, other.kind) && EqualityComparer<bool>.Default.Equals(enabled, other.enabled) && EqualityComparer<bool>.Default.Equals(visible, other.visible) && EqualityComparer<double>.Default.Equals(weight, other.weight) && EqualityComparer<int>.Default.Equals(rank, other.rank) && EqualityComparer<double>.Default.Equals(minValue, other.minValue) && EqualityComparer<double>.Default.Equals(maxValue, other.maxValue) && EqualityComparer<double>.Default.Equals(scale, other.scale));
    }

    public ItemRecord Clone()
    {
        return new ItemRecord(this);
    }

    /// <summary>
    /// Lets callers write var (id, kind, enabled, visible, weight, rank, min, max, scale) = record;
    /// the outputs follow the constructor's parameter order.
    /// </summary>
    public void Deconstruct(out Guid outId, out DropPosition outKind, out bool outEnabled, out bool outVisible, out double outWeight, out int outRank, out double outMinValue, out double outMaxValue, out double outScale)
    {
        outId = GetId();
        outKind = GetKind();
        outEnabled = GetEnabled();
        outVisible = GetVisible();
        outWeight = GetWeight();
        outRank = GetRank();
        outMinValue = GetMinValue();
        outMaxValue = GetMaxValue();
        outScale = GetScale();
    }
}
