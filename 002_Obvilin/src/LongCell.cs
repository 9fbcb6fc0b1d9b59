using System;

/// <summary>
/// A wrapper for an int, identified by type code 21.
/// </summary>
internal sealed class LongCell : WrapperBase
{
    private int value;

    public LongCell() : base(21)
    {
    }

    public int GetInt32()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToInt32(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        LongCell copy = new LongCell();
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
            case 21:
                value = ((LongCell)other).GetInt32();
                break;
            case 5:
                value = Convert.ToInt32(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (int)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (int)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (int)((ShortValue)other).GetShortValue();
                break;
            case 7:
                value = (int)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (int)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (int)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (int)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (int)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (int)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (int)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (int)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToInt32(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToInt32(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
