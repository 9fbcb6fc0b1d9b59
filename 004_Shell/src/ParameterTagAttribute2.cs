/*
 * Marker attribute with no members, usable only on parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterTagAttribute2 : Attribute { }
