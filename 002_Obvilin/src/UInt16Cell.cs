using System;

/// <summary>
/// A wrapper for a ushort, identified by type code 0.
/// </summary>
internal sealed class UInt16Cell : WrapperBase
{
    private ushort value;

    public UInt16Cell() : base(0)
    {
    }

    public ushort GetUInt16()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToUInt16(newValue);
    }

    public override WrapperBase CreateCopy()
    {
        UInt16Cell copy = new UInt16Cell();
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
            case 0:
                value = ((UInt16Cell)other).GetUInt16();
                break;
            case 5:
                value = Convert.ToUInt16(((ByteHolder)other).GetBool());
                break;
            case 10:
                value = (ushort)((Int16Holder)other).GetByte();
                break;
            case 1:
                value = (ushort)((SByteValue)other).GetSByteValue();
                break;
            case 20:
                value = (ushort)((ShortValue)other).GetShortValue();
                break;
            case 21:
                value = (ushort)((LongCell)other).GetInt32();
                break;
            case 7:
                value = (ushort)((LongValue)other).GetInt64();
                break;
            case 19:
                value = (ushort)((Int32Cell)other).GetUInt32();
                break;
            case 16:
                value = (ushort)((UInt32Cell)other).GetUInt64();
                break;
            case 12:
                value = (ushort)(long)((IntPtrCell)other).GetIntPtr();
                break;
            case 11:
                value = (ushort)(ulong)((UIntPtrValue)other).GetUIntPtr();
                break;
            case 26:
                value = (ushort)((SingleCell)other).GetSingle();
                break;
            case 18:
                value = (ushort)((DoubleValue)other).GetDouble();
                break;
            case 23:
                value = Convert.ToUInt16(((ObjectCell)other).GetObject());
                break;
            case 14:
                value = Convert.ToUInt16(((StringCell)other).GetText());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
