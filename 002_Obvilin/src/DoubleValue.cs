/*
 * Wraps a single double behind the WrapperBase interface and passes 18 to the base constructor as
 * its type code. Values can come in as raw doubles, as boxed objects, or from another wrapper,
 * which CombineWith reads by its type code.
 */
using System;

internal sealed class DoubleValue : WrapperBase
{
    private double value;

    public DoubleValue() : base(18)
    {
    }

    public double GetDouble()
    {
        return value;
    }

    public void SetValue(double newValue)
    {
        value = newValue;
    }

    public override object GetValue()
    {
        return GetDouble();
    }

    public override void SetValue(object newValue)
    {
        SetValue(Convert.ToDouble(newValue));
    }

    /// <summary>
    /// The copy takes both the double and the value type from this instance.
    /// </summary>
    public override WrapperBase CreateCopy()
    {
        DoubleValue copy = new DoubleValue();
        copy.SetValue(value);
        copy.SetValueType(GetValueType());
        return copy;
    }

    /// <summary>
    /// Changes this instance in place, taking the other wrapper's value type and its value as a
    /// double, and returns this rather than a new object.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 18:
                SetValue(((DoubleValue)other).GetDouble());
                break;
            case 26:
                SetValue(((SingleCell)other).GetSingle());
                break;
            case 10:
                SetValue(((Int16Holder)other).GetByte());
                break;
            case 20:
                SetValue(((ShortValue)other).GetShortValue());
                break;
            case 21:
                SetValue(((LongCell)other).GetInt32());
                break;
            case 7:
                SetValue(((LongValue)other).GetInt64());
                break;
            case 1:
                SetValue(((SByteValue)other).GetSByteValue());
                break;
            case 0:
                SetValue(((UInt16Cell)other).GetUInt16());
                break;
            case 19:
                SetValue(((Int32Cell)other).GetUInt32());
                break;
            case 16:
                SetValue(((UInt32Cell)other).GetUInt64());
                break;
            case 14:
                SetValue((double)((StringCell)other).GetText());
                break;
            // An unlisted type code throws here, after the value type has already been
            // overwritten.
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
