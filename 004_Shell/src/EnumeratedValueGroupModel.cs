using System.Collections.Generic;

/// <summary>
/// The display names of the values of one enumerated value group, keyed by value.
/// </summary>
public sealed class EnumeratedValueGroupModel
{
    private readonly IReadOnlyDictionary<string, ValueName> overrides;

    public EnumeratedValueGroupModel(string identifier, IReadOnlyDictionary<string, ValueName> overrides)
    {
        Identifier = identifier;
        this.overrides = overrides;
    }

    /// <summary>
    /// The value group's identifier.
    /// </summary>
    public string Identifier { get; }

    public IReadOnlyDictionary<string, ValueName> GetOverrides() => overrides;

    /// <summary>
    /// A value and the name it is shown under.
    /// </summary>
    public sealed record ValueName(string Value, string DisplayName);
}
