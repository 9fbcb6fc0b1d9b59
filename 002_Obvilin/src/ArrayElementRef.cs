using System;

/// <summary>
/// Refers to one element of an array by a full index vector, so multi-dimensional arrays are
/// supported. Type code 17 is the one CombineWith accepts.
/// </summary>
sealed class ArrayElementRef : TypedValueBase
{
    private System.Array array;
    private int[] indices;

    /// <summary>
    /// Creates an instance of the ArrayElementRef class.
    /// </summary>
    public ArrayElementRef()
      : base(17)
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

    public int[] GetIndices()
    {
        return indices;
    }

    public void SetIndices(int[] a)
    {
        indices = a;
    }

    public override global::System.Object GetElementValue()
    {
        return GetArray().GetValue(GetIndices());
    }

    public override void SetElementValue(global::System.Object a)
    {
        GetArray().SetValue(a, GetIndices());
    }

    public override WrapperBase CreateCopy()
    {
        // The copy shares the same array and the same indices array instance. Writes through
        // either object reach the same element.
        ArrayElementRef copy = new ArrayElementRef();
        copy.SetArray(GetArray());
        copy.SetIndices(GetIndices());
        copy.SetValueType2(GetValueType2());
        copy.SetValueType(GetValueType());
        return copy;
    }

    public override WrapperBase CombineWith(WrapperBase other)
    {
        // The value type is taken before the type code is checked, so it is already changed when
        // an unknown code throws.
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 17:
            {
                ArrayElementRef source = (ArrayElementRef)other;

                SetArray(source.GetArray());
                SetIndices(source.GetIndices());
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

    public override bool IsSameAs(TypedValueBase value)
    {
        // Throws InvalidCastException when value is not an ArrayElementRef.
        ArrayElementRef other = (ArrayElementRef)value;

        return Object.ReferenceEquals(GetArray(), other.GetArray()) &&
                 ArrayComparer.AreEqual(GetIndices(), other.GetIndices());
    }
}
