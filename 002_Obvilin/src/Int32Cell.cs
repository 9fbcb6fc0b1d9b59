using System;

/// <summary>
/// A wrapper for a uint, identified by type code 19.
/// </summary>
internal sealed class Int32Cell : WrapperBase
{
    private uint value;

    public Int32Cell() : base(19)
    {
    }

    public uint GetUInt32()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToUInt32(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        Int32Cell copy = new Int32Cell();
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
            case 19:
                value = ((Int32Cell)other).GetUInt32();
                break;
            case 5:
                value = Convert.ToUInt32(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (uint)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (uint)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (uint)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (uint)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (uint)((LongValue)other).GetInt64();
                break;
            case 0:
                value = (uint)((UInt16Cell)other).GetUInt16();
                break;
            case 16:
                value = (uint)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (uint)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (uint)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (uint)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (uint)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToUInt32(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToUInt32(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
