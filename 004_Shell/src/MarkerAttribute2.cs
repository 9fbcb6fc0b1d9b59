using System;

/// <summary>
/// Applies only to methods and parameters; it carries no data.
/// </summary>
[AttributeUsage( AttributeTargets.Method | AttributeTargets.Parameter )]
public sealed class MarkerAttribute2 : Attribute
{
    public MarkerAttribute2()
    {
    }
}
