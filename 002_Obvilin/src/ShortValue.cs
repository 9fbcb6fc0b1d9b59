using System;

/// <summary>
/// A wrapper for a short, identified by type code 20.
/// </summary>
internal sealed class ShortValue : WrapperBase
{
    private short value;

    public ShortValue() : base(20)
    {
    }

    public short GetShortValue()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToInt16(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        ShortValue copy = new ShortValue();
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
            case 20:
                value = ((ShortValue)other).GetShortValue();
                break;
            case 5:
                value = Convert.ToInt16(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (short)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (short)((SByteValue)other).GetSByteValue();
                break;
            case 21:
                value = (short)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (short)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (short)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (short)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (short)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (short)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (short)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (short)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (short)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToInt16(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToInt16(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
