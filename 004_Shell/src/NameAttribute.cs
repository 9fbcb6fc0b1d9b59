/*
 * Attribute for properties, fields and parameters that holds an optional name. The parameterless
 * constructor leaves Name null.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NameAttribute : Attribute
{
    public NameAttribute()
    {
    }

    public NameAttribute([NameRule] String name)
    {
        Name = name;
    }

    [Targetable]
    public String Name
    {
        get;
    }
}
