/*
 * Marker attribute with no members, usable only on methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute : Attribute { }
