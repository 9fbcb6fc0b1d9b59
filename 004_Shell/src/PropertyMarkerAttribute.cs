/*
 * Parameterless marker attribute that can be applied only to properties.
 */
using System;

[global::System.AttributeUsage(global::System.AttributeTargets.Property)]
public sealed class PropertyMarkerAttribute : global::System.Attribute
{
    
    public PropertyMarkerAttribute()
    {
    }
}
