/*
 * Marker attribute for classes. It can be applied at most once per class and is not inherited by
 * subclasses.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class SingleUseAttribute : Attribute
{
    public SingleUseAttribute()
    {
    }
}
