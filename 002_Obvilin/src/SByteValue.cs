/*
 * Wraps a single sbyte for WrapperBase, letting callers set it from boxed values, copy it, or take
 * it from another wrapper chosen by that wrapper's type code. Numeric types are narrowed with C#
 * casts, which wrap out-of-range integers, while other values go through Convert.ToSByte, which
 * throws on overflow.
 */
using System;

internal sealed class SByteValue : WrapperBase
{
    #region Constructors

    public SByteValue()
        : base(1)
    {
    }

    #endregion


    #region Fields

    private sbyte value;

    #endregion


    #region Methods

    public sbyte GetSByteValue()
    {
        return this.value;
    }

    public void SetSByteValue(sbyte value)
    {
        this.value = value;
    }

    #endregion


    #region WrapperBase interface

    public override Object GetValue()
    {
        return GetSByteValue();
    }

    public override void SetValue(Object value)
    {
        // Integer casts keep the low 8 bits in the default unchecked context, so Int32 300 becomes
        // 44 and Byte 200 becomes -56; Single and Double truncate toward zero, so 3.9 becomes 3.
        // Anything else, including a boxed sbyte, bool, string or null, falls to Convert.ToSByte,
        // where "200" throws OverflowException and null gives 0.
        if (value is Byte)
            this.value = (sbyte)(Byte)value;

        else if (value is Int16)
            this.value = (sbyte)(Int16)value;

        else if (value is Int32)
            this.value = (sbyte)(Int32)value;

        else if (value is Int64)
            this.value = (sbyte)(Int64)value;

        else if (value is UInt16)
            this.value = (sbyte)(UInt16)value;

        else if (value is UInt32)
            this.value = (sbyte)(UInt32)value;

        else if (value is UInt64)
            this.value = (sbyte)(UInt64)value;

        else if (value is Single)
            this.value = (sbyte)(Single)value;

        else if (value is Double)
            this.value = (sbyte)(Double)value;

        else
            this.value = Convert.ToSByte(value);
    }

    public override WrapperBase CreateCopy()
    {
        var result = new SByteValue();
        result.SetSByteValue(this.value);
        // The value type is copied too, so the copy matches its source in both value and type.
        result.SetValueType(GetValueType());
        return result;
    }

    public override WrapperBase CombineWith(WrapperBase other)
    {
        // The value type is taken from other before the switch, so it has already changed if an
        // unknown code or a mismatched cast then throws.
        SetValueType(other.GetValueType());

        // Each code is paired with one wrapper class and its getter, and if other is not that
        // class the cast throws InvalidCastException. The converted value is stored in this
        // instance, which is also what gets returned.
        switch (other.GetTypeCode())
        {
            case 5:
                // Convert.ToSByte gives 1 for true and 0 for false.
                this.value = Convert.ToSByte(((ByteHolder)other).GetBool());
                break;

            case 1:
                this.value = ((SByteValue)other).GetSByteValue();
                break;

            case 23:
                this.value = Convert.ToSByte((Object)((ObjectCell)other).GetObject());
                break;

            case 10:
                this.value = (sbyte)((Int16Holder)other).GetByte();
                break;

            case 20:
                this.value = (sbyte)((ShortValue)other).GetShortValue();
                break;

            case 21:
                this.value = (sbyte)((LongCell)other).GetInt32();
                break;

            case 0:
                this.value = (sbyte)((UInt16Cell)other).GetUInt16();
                break;

            case 19:
                this.value = (sbyte)((Int32Cell)other).GetUInt32();
                break;

            case 7:
                this.value = (sbyte)((LongValue)other).GetInt64();
                break;

            case 16:
                this.value = (sbyte)((UInt32Cell)other).GetUInt64();
                break;

            // The text is parsed: "-5" gives -5, "abc" throws FormatException and "200" throws
            // OverflowException.
            case 14:
                this.value = Convert.ToSByte(((StringCell)other).GetText());
                break;

            // The IntPtr is narrowed to int first, which throws OverflowException in a 64-bit
            // process for values beyond Int32, and the int is then wrapped to sbyte.
            case 12:
                this.value = (sbyte)(int)((IntPtrCell)other).GetIntPtr();
                break;

            case 26:
                this.value = (sbyte)((SingleCell)other).GetSingle();
                break;

            case 18:
                this.value = (sbyte)((DoubleValue)other).GetDouble();
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    #endregion
}
