/*
 * Attribute carrying one string. It can be repeated on the same target and is allowed on
 * assemblies, properties and fields.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly |  AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class NamedValueAttribute : Attribute
{
    private readonly string value;

    public NamedValueAttribute([NameRule] string value)
    {
        this.value = value;
    }

    [NameRule]
    public string Value
    {
        get
        {
            return this.value;
        }
    }
}
