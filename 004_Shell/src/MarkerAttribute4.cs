/*
 * Attribute with no data that can be placed on methods, properties, fields, parameters and
 * delegates.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate)]
public sealed class MarkerAttribute4 : Attribute
{
    public MarkerAttribute4()
    {
    }
}
