/*
 * Attribute with no members, allowed only on properties, fields and parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class MarkerAttribute3 : Attribute {}
