using System;

/// <summary>
/// Methods only; Tag is null when the parameterless constructor is used.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodTagAttribute2 : System.Attribute
{
    private readonly string? tag;

    public MethodTagAttribute2() { }
    public MethodTagAttribute2([NameRule] string? tag) => this.tag = tag;

    [Targetable]
    public string? Tag => this.tag;
}
