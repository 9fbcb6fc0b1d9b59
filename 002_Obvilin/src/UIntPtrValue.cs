using System;

/// <summary>
/// A wrapper for a UIntPtr, identified by type code 11.
/// </summary>
internal sealed class UIntPtrValue : WrapperBase
{
    private UIntPtr value;

    public UIntPtrValue() : base(11)
    {
    }

    public UIntPtr GetUIntPtr()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue is UIntPtr ? (UIntPtr)newValue : new UIntPtr(Convert.ToUInt64(newValue));
    }

    public override WrapperBase CreateCopy()
    {
        UIntPtrValue copy = new UIntPtrValue();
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
            case 11:
                value = ((UIntPtrValue)other).GetUIntPtr();
                break;
            case 5:
                value = new UIntPtr(Convert.ToUInt64(((ByteHolder)other).GetBool()));
                break;
            case 10:
                value = new UIntPtr((ulong)((Int16Holder)other).GetByte());
                break;
            case 1:
                value = new UIntPtr((ulong)((SByteValue)other).GetSByteValue());
                break;
            case 20:
                value = new UIntPtr((ulong)((ShortValue)other).GetShortValue());
                break;
            case 21:
                value = new UIntPtr((ulong)((LongCell)other).GetInt32());
                break;
            case 7:
                value = new UIntPtr((ulong)((LongValue)other).GetInt64());
                break;
            case 0:
                value = new UIntPtr((ulong)((UInt16Cell)other).GetUInt16());
                break;
            case 19:
                value = new UIntPtr((ulong)((Int32Cell)other).GetUInt32());
                break;
            case 16:
                value = new UIntPtr((ulong)((UInt32Cell)other).GetUInt64());
                break;
            case 12:
                value = new UIntPtr((ulong)(long)((IntPtrCell)other).GetIntPtr());
                break;
            case 26:
                value = new UIntPtr((ulong)((SingleCell)other).GetSingle());
                break;
            case 18:
                value = new UIntPtr((ulong)((DoubleValue)other).GetDouble());
                break;
            case 23:
                value = new UIntPtr(Convert.ToUInt64(((ObjectCell)other).GetObject()));
                break;
            case 14:
                value = new UIntPtr(Convert.ToUInt64(((StringCell)other).GetText()));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
