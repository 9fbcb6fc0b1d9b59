using System;

/// <summary>
/// Attribute carrying a name.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class LabelAttribute : Attribute
{
    public LabelAttribute([NameRule] string name)
    {
        Name = name;
    }

    [NameRule]
    public string Name { get; }
}
