/*
 * Marker attribute for properties only; it carries no data.
 */
using System;
[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyTargetAttribute : Attribute
{
}
