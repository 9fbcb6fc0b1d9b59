using System;

/// <summary>
/// A wrapper for any object (type code 14); WrapperBase.CreateWrapper also uses it for nullable
/// and reference types, with the value type set.
/// </summary>
internal sealed class StringCell : WrapperBase
{
    private object value;

    public StringCell() : base(14)
    {
    }

    public object GetText()
    {
        return value;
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
        StringCell copy = new StringCell();
        copy.value = value;
        copy.SetValueType(GetValueType());
        return copy;
    }

    /// <summary>
    /// Any wrapper's value fits an object, so every code is taken; the wrappers that cannot be
    /// read (ValueProxy) throw from GetValue.
    /// </summary>
    public override WrapperBase CombineWith(WrapperBase other)
    {
        SetValueType(other.GetValueType());
        value = other.GetValue();
        return this;
    }
}
