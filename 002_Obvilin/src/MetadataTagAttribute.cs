/*
 * Attribute carrying one string tag; it is allowed on any target, can be repeated, and is not
 * inherited.
 */
using System;

[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
sealed class MetadataTagAttribute : Attribute
{
    private readonly string tagValue;

    public MetadataTagAttribute(string tagValue)
    {
        this.tagValue = tagValue;
    }

    public string GetTagValue()
    {
        return tagValue;
    }
}
