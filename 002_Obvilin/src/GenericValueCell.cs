using System;

/// <summary>
/// A wrapper for a boxed struct value, identified by type code 6.
/// </summary>
internal sealed class GenericValueCell : WrapperBase
{
    private object value;

    public GenericValueCell(object value) : base(6)
    {
        this.value = value;
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue;
    }

    public override WrapperBase CreateCopy()
    {
        GenericValueCell copy = new GenericValueCell(value);
        copy.SetValueType(GetValueType());
        return copy;
    }

    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 6:
                value = other.GetValue();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
