/*
 * An attribute for properties, fields and parameters with an optional name; the parameterless
 * constructor leaves Name null.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NameHintAttribute : Attribute
{
    private readonly string name;

    public NameHintAttribute()
    {
    }

    public NameHintAttribute([NameRule] string name)
    {
        this.name = name;
    }

    [Targetable]
    public string Name => name;
}
