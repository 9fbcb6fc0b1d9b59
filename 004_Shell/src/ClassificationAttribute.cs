/*
 * Attribute that records a classification level and a mode on classes, parameters and generic
 * parameters.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter | AttributeTargets.GenericParameter)]
public sealed class ClassificationAttribute : Attribute
{
    /// <summary>
    /// An omitted argument defaults to ClassificationLevel.All or ClassificationMode.Default. Every
    /// shorter constructor chains into the two-argument one, which alone assigns both properties.
    /// </summary>
    public ClassificationAttribute()
        : this(ClassificationLevel.All, ClassificationMode.Default)
    {
    }

    public ClassificationAttribute(ClassificationLevel level)
        : this(level, ClassificationMode.Default)
    {
    }

    public ClassificationAttribute(ClassificationMode mode)
        : this(ClassificationLevel.All, mode)
    {
    }

    public ClassificationAttribute(ClassificationLevel level, ClassificationMode mode)
    {
        this.Level = level;
        this.Mode = mode;
    }

    [Exposed]
    public ClassificationLevel Level { get; }

    [Exposed]
    public ClassificationMode Mode { get; }
}
