using System;

/// <summary>
/// A wrapper for a ulong, identified by type code 16.
/// </summary>
internal sealed class UInt32Cell : WrapperBase
{
    private ulong value;

    public UInt32Cell() : base(16)
    {
    }

    public ulong GetUInt64()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToUInt64(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        UInt32Cell copy = new UInt32Cell();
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
            case 16:
                value = ((UInt32Cell)other).GetUInt64();
                break;
            case 5:
                value = Convert.ToUInt64(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (ulong)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (ulong)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (ulong)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (ulong)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (ulong)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (ulong)((UInt16Cell)other).GetUInt16();
                break;
            case 19:
                value = (ulong)((Int32Cell)other).GetUInt32();
                break;
            case 12:
                value = (ulong)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (ulong)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (ulong)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (ulong)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToUInt64(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToUInt64(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
