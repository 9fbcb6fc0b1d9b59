/*
 * A method attribute with an optional tag; the parameterless constructor leaves Tag null.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class RaisesChangeAttribute : Attribute
{
    private readonly string tag;

    public RaisesChangeAttribute()
    {
    }

    public RaisesChangeAttribute([NameRule] string tag)
    {
        this.tag = tag;
    }

    [Targetable]
    public string Tag => tag;
}
