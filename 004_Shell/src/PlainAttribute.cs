/*
 * Marker attribute with no data, allowed on properties, fields and parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class PlainAttribute : Attribute
{
    public PlainAttribute()
    {
    }
}
