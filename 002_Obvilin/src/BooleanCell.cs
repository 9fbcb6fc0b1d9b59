using System;

/// <summary>
/// A wrapper for a char, identified by type code 9.
/// </summary>
internal sealed class BooleanCell : WrapperBase
{
    private char value;

    public BooleanCell() : base(9)
    {
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToChar(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        BooleanCell copy = new BooleanCell();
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
            case 9:
                value = ((BooleanCell)other).value;
                break;
            case 5:
                value = Convert.ToChar(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (char)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (char)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (char)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (char)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (char)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (char)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (char)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (char)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (char)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (char)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (char)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (char)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToChar(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToChar(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
