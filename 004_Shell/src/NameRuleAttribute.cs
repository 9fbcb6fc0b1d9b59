using System;

/// <summary>
/// Marks a string that names something and follows the naming rule.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class NameRuleAttribute : Attribute
{
}
