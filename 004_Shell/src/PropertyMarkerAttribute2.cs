/*
 * A marker attribute for properties only; it carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyMarkerAttribute2 : Attribute
{
    public PropertyMarkerAttribute2()
    {
    }
}
