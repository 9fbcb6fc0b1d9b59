/*
 * Parameterless marker attribute for methods, properties, fields and parameters; AllowMultiple
 * keeps its default of false, so it cannot be repeated on one target.
 */
using System;

[global::System.AttributeUsage(global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter)]
public sealed class TargetMarkerAttribute : global::System.Attribute
{
    
    public TargetMarkerAttribute()
    {
    }
}
