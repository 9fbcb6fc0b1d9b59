/*
 * Marker attribute with no members, allowed on classes, structs, methods, properties, fields,
 * interfaces, parameters and generic parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.GenericParameter)]
public sealed class UsageMarkerAttribute : Attribute
{
}
