/*
 * A repeatable assembly-level attribute holding one key and value pair of strings, set once in the
 * constructor and read through Key and Value.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblyMetadataAttribute : Attribute
{
    private readonly string key;
    private readonly string value;

    public AssemblyMetadataAttribute([NameRule] string key, [NameRule] string value)
    {
        this.key = key;
        this.value = value;
    }

    [NameRule]
    public string Key => key;

    [NameRule]
    public string Value => value;
}
