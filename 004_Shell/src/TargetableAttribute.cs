/*
 * Data-free attribute that can be placed on almost any code element, including interfaces,
 * delegates and generic parameters. NameAttribute's Name property carries it.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
    | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate
    | AttributeTargets.GenericParameter)]
public sealed class TargetableAttribute : Attribute
{
    public TargetableAttribute()
    {
    }
}
