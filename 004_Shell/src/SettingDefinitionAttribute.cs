using System;

/// <summary>
/// Gives the stored type and default of a simple setting key.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SettingDefinitionAttribute : Attribute
{
    public SettingDefinitionAttribute(SettingKind kind, object defaultValue)
    {
        Kind = kind;
        DefaultValue = defaultValue;
    }

    public SettingKind Kind { get; }

    public object DefaultValue { get; }
}
