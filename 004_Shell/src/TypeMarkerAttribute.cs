/*
 * A marker attribute for classes, structs, enums and interfaces; it carries no data.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
public sealed class TypeMarkerAttribute : Attribute
{
    public TypeMarkerAttribute()
    {
    }
}
