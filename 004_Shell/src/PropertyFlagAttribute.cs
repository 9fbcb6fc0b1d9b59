/*
 * Property attribute that stores one boolean, which is read back through GetFlag.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyFlagAttribute : Attribute
{
    private readonly bool flag;

    public PropertyFlagAttribute(bool flag)
    {
        this.flag = flag;
    }

    public bool GetFlag()
    {
        return this.flag;
    }
}
