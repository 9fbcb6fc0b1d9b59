using System;

/// <summary>
/// A wrapper for a long, identified by type code 7.
/// </summary>
internal sealed class LongValue : WrapperBase
{
    private long value;

    public LongValue() : base(7)
    {
    }

    public long GetInt64()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToInt64(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        LongValue copy = new LongValue();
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
            case 7:
                value = ((LongValue)other).GetInt64();
                break;
            case 5:
                value = Convert.ToInt64(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (long)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (long)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (long)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (long)((LongCell)other).GetInt32();
                break;
            case 0:
                value = (long)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (long)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (long)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (long)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (long)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (long)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (long)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToInt64(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToInt64(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
