using System;

/// <summary>
/// Options of a rule condition.
/// </summary>
[Flags]
public enum FilterFlags
{
    None = 0,
    Invert = 1,
    TypeSpecific1 = 2,
    TypeSpecific2 = 4
}
