using System;

/// <summary>
/// A wrapper for a float, identified by type code 26.
/// </summary>
internal sealed class SingleCell : WrapperBase
{
    private float value;

    public SingleCell() : base(26)
    {
    }

    public float GetSingle()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToSingle(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        SingleCell copy = new SingleCell();
        copy.value = value;
        copy.SetValueType(GetValueType());
        return copy;
    }

    /// <summary>
    /// Takes the other wrapper's value type and its value, narrowed or widened by a cast, or by
    /// Convert for bool, enum and object values. An unknown code throws after the value type has
    /// been taken.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 26:
                value = ((SingleCell)other).GetSingle();
                break;
            case 5:
                value = Convert.ToSingle(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (float)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (float)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (float)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (float)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (float)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (float)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (float)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (float)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (float)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (float)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 18:
                value = (float)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToSingle(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToSingle(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
