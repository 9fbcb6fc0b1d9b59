using System;

/// <summary>
/// A wrapper for an enum value, identified by type code 23; the enum type is the one of the value
/// it is created with.
/// </summary>
internal sealed class ObjectCell : WrapperBase
{
    private Enum value;

    public ObjectCell(Enum value) : base(23)
    {
        this.value = value;
    }

    public Enum GetObject()
    {
        return value;
    }

    public override object GetValue()
    {
        return value;
    }

    /// <summary>
    /// Enum.ToObject takes any integral value, so values outside the enum's names are kept.
    /// </summary>
    public override void SetValue(object newValue)
    {
        value = (Enum)Enum.ToObject(value.GetType(), newValue);
    }

    public override WrapperBase CreateCopy()
    {
        ObjectCell copy = new ObjectCell(value);
        copy.SetValueType(GetValueType());
        return copy;
    }

    /// <summary>
    /// Takes another enum or an integral value as this enum type; other codes throw after the
    /// value type has been taken.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());

        switch (other.GetTypeCode())
        {
            case 23:
            case 10:
            case 1:
            case 20:
            case 21:
            case 7:
            case 0:
            case 19:
            case 16:
                SetValue(other.GetValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
