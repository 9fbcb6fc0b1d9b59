using System;

/// <summary>
/// a boolean value.
/// </summary>
sealed class ByteHolder : WrapperBase
{
    private bool value;

    /// <summary>
    /// Creates an instance of the ByteHolder class.
    /// </summary>
    public ByteHolder()
      : base(5)
    {
    }

    public bool GetBool()
    {
        return value;
    }

    public void SetBool(bool a)
    {
        value = a;
    }

    public override global::System.Object GetValue()
    {
        return GetBool();
    }

    /// <summary>
    /// Convert.ToBoolean returns false for null.
    /// </summary>
    public override void SetValue(global::System.Object a)
    {
        SetBool(Convert.ToBoolean(a));
    }

    /// <summary>
    /// Any non-zero number converts to true. A string must read "True" or "False" (case ignored),
    /// or Convert.ToBoolean throws FormatException; a null string gives false. Codes not listed,
    /// such as 18 and 26, throw ArgumentOutOfRangeException.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        // The value type is set before the switch, so it is already updated when an unlisted type
        // code throws.
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 5:
            {
                SetBool(((ByteHolder)other).GetBool());
                break;
            }
            case 21:
            {
                SetBool(Convert.ToBoolean(((LongCell)other).GetInt32()));
                break;
            }
            case 7:
            {
                SetBool(Convert.ToBoolean(((LongValue)other).GetInt64()));
                break;
            }
            case 20:
            {
                SetBool(Convert.ToBoolean(((ShortValue)other).GetShortValue()));
                break;
            }
            case 19:
            {
                SetBool(Convert.ToBoolean(((Int32Cell)other).GetUInt32()));
                break;
            }
            case 16:
            {
                SetBool(Convert.ToBoolean(((UInt32Cell)other).GetUInt64()));
                break;
            }
            case 0:
            {
                SetBool(Convert.ToBoolean(((UInt16Cell)other).GetUInt16()));
                break;
            }
            case 12:
            {
                SetBool(Convert.ToBoolean(((IntPtrCell)other).GetIntPtr()));
                break;
            }
            case 11:
            {
                SetBool(Convert.ToBoolean(((UIntPtrValue)other).GetUIntPtr()));
                break;
            }
            case 14:
            {
                SetBool(Convert.ToBoolean(((StringCell)other).GetText()));
                break;
            }
            case 1:
            {
                SetBool(Convert.ToBoolean(((SByteValue)other).GetSByteValue()));
                break;
            }
            case 10:
            {
                SetBool(Convert.ToBoolean(((Int16Holder)other).GetByte()));
                break;
            }
            case 23:
            {
                SetBool(Convert.ToBoolean(((ObjectCell)other).GetObject()));
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        return this;
    }

    public override WrapperBase CreateCopy()
    {
        ByteHolder copy = new ByteHolder();
        copy.SetBool(value);
        copy.SetValueType(GetValueType());
        return copy;
    }
}
