using System;

/// <summary>
/// Represents an element in an array.
/// </summary>
sealed class LongArrayElement : TypedValueBase
{
    private System.Array array;
    private long index;

    /// <summary>
    /// Creates an instance of the LongArrayElement class.
    /// </summary>
    public LongArrayElement()
      : base(15)
    {
    }

    public Array GetArray()
    {
        return array;
    }

    public void SetArray(Array a)
    {
        array = a;
    }

    public long GetIndex()
    {
        return index;
    }

    public void SetIndex(long a)
    {
        index = a;
    }

    public override object GetElementValue() 
    {
        // Array.GetValue(long) works only on one-dimensional arrays and throws ArgumentException
        // for others. An index out of bounds throws IndexOutOfRangeException.
        return GetArray().GetValue(GetIndex()); 
    }

    public override void SetElementValue(object a) 
    {
        GetArray().SetValue(a, GetIndex());
    }

    public override WrapperBase CombineWith(WrapperBase other)
    {
        // The value type is set before the type code is checked, so it is already changed when an
        // unknown code throws.
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 15:
            {
                LongArrayElement source = (LongArrayElement)other;

                SetArray(source.GetArray());
                SetIndex(source.GetIndex());
                SetValueType2(source.GetValueType2());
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
        LongArrayElement copy = new LongArrayElement();
        // The copy shares the same array instance, so writes through either object reach the same
        // element.
        copy.SetArray(GetArray());
        copy.SetIndex(GetIndex());
        copy.SetValueType2(GetValueType2());
        copy.SetValueType(GetValueType());
        return copy;
    }

    public override bool IsSameAs(TypedValueBase value)
    {
        // Throws InvalidCastException when value is not a LongArrayElement.
        LongArrayElement other = (LongArrayElement)value;

        return (GetIndex() == other.GetIndex() &&
                  Object.ReferenceEquals(GetArray(), other.GetArray()));
    }
}
