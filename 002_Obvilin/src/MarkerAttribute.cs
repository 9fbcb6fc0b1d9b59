/*
 * Declares an empty attribute, applicable once to any target, carrying no data.
 */
using System;

[AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
internal sealed class MarkerAttribute : Attribute
{
    public MarkerAttribute()
    {
    }
}
