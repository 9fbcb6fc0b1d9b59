using System;

/// <summary>
/// A wrapper for an array, identified by type code 25 (TypeHelper's code for array types).
/// </summary>
internal sealed class DateTimeCell : WrapperBase
{
    private Array value;

    public DateTimeCell() : base(25)
    {
    }

    public override object GetValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = (Array)newValue;
    }

    /// <summary>
    /// The copy refers to the same array.
    /// </summary>
    public override WrapperBase CreateCopy()
    {
        DateTimeCell copy = new DateTimeCell();
        copy.value = value;
        copy.SetValueType(GetValueType());
        return copy;
    }

    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 25:
                value = ((DateTimeCell)other).value;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
