/*
 * Parameterless marker attribute that can be applied only to methods.
 */
using System;

[global::System.AttributeUsage(global::System.AttributeTargets.Method)]
public sealed class MethodMarkerAttribute : global::System.Attribute
{
    
    public MethodMarkerAttribute()
    {
    }
}
