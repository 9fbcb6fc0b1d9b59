/*
 * Marks a method parameter with a TagValue, which is read back through GetTag.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterTagAttribute : Attribute
{
    private readonly TagValue _tag;
    
    public ParameterTagAttribute(TagValue tag)
    {
        _tag = tag;
    }

    public TagValue GetTag()
    {
        return _tag;
    }
}
