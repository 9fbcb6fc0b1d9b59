/*
 * An attribute with no data, allowed once on any target.
 */
using System;

[AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
internal sealed class MarkerAttribute2 : Attribute
{
    public MarkerAttribute2()
    {
    }
}
