using System;

/// <summary>
/// Marker attribute with no members, applicable only to properties and parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class ExposedAttribute : Attribute {
}
