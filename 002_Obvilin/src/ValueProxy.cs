/*
 * An abstract base over WrapperBase whose GetValue and SetValue always throw
 * InvalidOperationException unless a subclass overrides them.
 */
using System;

internal abstract class ValueProxy : WrapperBase
{
    public ValueProxy(int id) : base(id)
    {
    }

    public override object GetValue()
    {
        throw new InvalidOperationException();
    }

    public override void SetValue(object value)
    {
        throw new InvalidOperationException();
    }
}
