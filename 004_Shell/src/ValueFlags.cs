using System;

/// <summary>
/// Flags of a criteria value.
/// </summary>
[Flags]
public enum ValueFlags
{
    None = 0,
    Invert = 1,
    TypeSpecific1 = 2,
    TypeSpecific2 = 4,
}
