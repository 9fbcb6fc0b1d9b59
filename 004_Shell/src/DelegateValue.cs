/*
 * Exposes a value computed on demand: each GetValue call runs the supplied getter afresh with no
 * caching, and Owner reports the given owner.
 */
using System;

public sealed class DelegateValue<T> : CommandHostBase, IBindable, IHolder<T>
{
    private readonly Func<T> getter;
    private readonly ISettingOwner owner;

    public DelegateValue(ISettingOwner owner, Func<T> getter)
    {
        this.getter = getter;
        this.owner = owner;
    }

    public T GetValue()
    {
        return getter();
    }

    public override ISettingOwner Owner => owner;
}
