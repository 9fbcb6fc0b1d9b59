using System;

/// <summary>
/// A wrapper for an IntPtr, identified by type code 12.
/// </summary>
internal sealed class IntPtrCell : WrapperBase
{
    private IntPtr value;

    public IntPtrCell() : base(12)
    {
    }

    public IntPtr GetIntPtr()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue is IntPtr ? (IntPtr)newValue : new IntPtr(Convert.ToInt64(newValue));
    }

    public override WrapperBase CreateCopy()
    {
        IntPtrCell copy = new IntPtrCell();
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
            case 12:
                value = ((IntPtrCell)other).GetIntPtr();
                break;
            case 5:
                value = new IntPtr(Convert.ToInt64(((ByteHolder)other).GetBool()));
                break;
            case 10:
                value = new IntPtr((long)((Int16Holder)other).GetByte());
                break;
            case 1:
                value = new IntPtr((long)((SByteValue)other).GetSByteValue());
                break;
            case 20:
                value = new IntPtr((long)((ShortValue)other).GetShortValue());
                break;
            case 21:
                value = new IntPtr((long)((LongCell)other).GetInt32());
                break;
            case 7:
                value = new IntPtr((long)((LongValue)other).GetInt64());
                break;
            case 0:
                value = new IntPtr((long)((UInt16Cell)other).GetUInt16());
                break;
            case 19:
                value = new IntPtr((long)((Int32Cell)other).GetUInt32());
                break;
            case 16:
                value = new IntPtr((long)((UInt32Cell)other).GetUInt64());
                break;
            case 11:
                value = new IntPtr((long)(ulong)((UIntPtrValue)other).GetUIntPtr());
                break;
            case 26:
                value = new IntPtr((long)((SingleCell)other).GetSingle());
                break;
            case 18:
                value = new IntPtr((long)((DoubleValue)other).GetDouble());
                break;
            case 23:
                value = new IntPtr(Convert.ToInt64(((ObjectCell)other).GetObject()));
                break;
            case 14:
                value = new IntPtr(Convert.ToInt64(((StringCell)other).GetText()));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
