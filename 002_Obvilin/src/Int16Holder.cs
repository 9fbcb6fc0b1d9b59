using System;

/// <summary>
/// A byte value.
/// </summary>
sealed class Int16Holder : WrapperBase
{
    private byte value;

    /// <summary>
    /// Creates an instance of the Int16Holder class.
    /// </summary>
    public Int16Holder()
      : base(10)
    {
    }

    public override WrapperBase CreateCopy()
    {
        Int16Holder copy = new Int16Holder();
        copy.SetByte(value);
        copy.SetValueType(GetValueType());
        return copy;
    }

    public byte GetByte()
    {
        return value;
    }

    public void SetByte(byte a)
    {
        value = a;
    }

    public override global::System.Object GetValue()
    {
        return GetByte();
    }

    /// <summary>
    /// Numeric types use an explicit cast, which in an unchecked context keeps only the low 8 bits:
    /// 300 becomes 44 and -1 becomes 255. Floating values lose their fraction, so 3.9 becomes 3.
    /// Other values go through Convert.ToByte, which throws OverflowException outside 0 to 255
    /// instead of wrapping.
    /// </summary>
    public override void SetValue(global::System.Object a)
    {
        if (a is global::System.Int16)
        {
            SetByte((byte)(global::System.Int16)a);
            return ;
        }
        if (a is global::System.Int32)
        {
            SetByte((byte)(global::System.Int32)a);
            return ;
        }
        if (a is global::System.Int64)
        {
            SetByte((byte)(global::System.Int64)a);
            return ;
        }
        if (a is global::System.UInt16)
        {
            SetByte((byte)(global::System.UInt16)a);
            return ;
        }
        if (a is global::System.UInt32)
        {
            SetByte((byte)(global::System.UInt32)a);
            return ;
        }
        if (a is global::System.UInt64)
        {
            SetByte((byte)(global::System.UInt64)a);
            return ;
        }
        if (a is global::System.Single)
        {
            SetByte((byte)(global::System.Single)a);
            return ;
        }
        if (a is global::System.Double)
        {
            SetByte((byte)(global::System.Double)a);
            return ;
        }
        SetByte((global::System.Convert.ToByte(a)));
    }

    /// <summary>
    /// Narrows the same way as SetValue. Numeric casts wrap, while bool, object and string go
    /// through Convert.ToByte, so true gives 1 and "300" throws.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        // The value type is set before the switch, so it is already changed when an unlisted type
        // code throws.
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 5:
            {
                SetByte(Convert.ToByte(((ByteHolder)other).GetBool()));
                break;
            }
            case 10:
            {
                SetByte(((Int16Holder)other).GetByte());
                break;
            }
            case 20:
            {
                SetByte((byte)((ShortValue)other).GetShortValue());
                break;
            }
            case 21:
            {
                SetByte((byte)((LongCell)other).GetInt32());
                break;
            }
            case 7:
            {
                SetByte((byte)((LongValue)other).GetInt64());
                break;
            }
            case 1:
            {
                SetByte((byte)((SByteValue)other).GetSByteValue());
                break;
            }
            case 23:
            {
                SetByte(Convert.ToByte(((ObjectCell)other).GetObject()));
                break;
            }
            case 18:
            {
                SetByte((byte)((DoubleValue)other).GetDouble());
                break;
            }
            case 26:
            {
                SetByte((byte)((SingleCell)other).GetSingle());
                break;
            }
            case 12:
            {
                // IntPtr has no direct conversion to byte, so it is narrowed to int first; UIntPtr
                // likewise goes through uint.
                SetByte((byte)(int)((IntPtrCell)other).GetIntPtr());
                break;
            }
            case 11:
            {
                SetByte((byte)(uint)((UIntPtrValue)other).GetUIntPtr());
                break;
            }
            case 0:
            {
                SetByte((byte)((UInt16Cell)other).GetUInt16());
                break;
            }
            case 19:
            {
                SetByte((byte)((Int32Cell)other).GetUInt32());
                break;
            }
            case 16:
            {
                SetByte((byte)((UInt32Cell)other).GetUInt64());
                break;
            }
            case 14:
            {
                SetByte(Convert.ToByte(((StringCell)other).GetText()));
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        return this;
    }
}
