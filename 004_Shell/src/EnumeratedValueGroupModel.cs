using System.Collections.Generic;

/// <summary>
/// The display names of the values of one enumerated value group, keyed by value.
/// </summary>
public sealed class EnumeratedValueGroupModel
{
    private readonly IReadOnlyDictionary<string, ValueName> overrides;

    public EnumeratedValueGroupModel(IReadOnlyDictionary<string, ValueName> overrides)
    {
        this.overrides = overrides;
    }

    public IReadOnlyDictionary<string, ValueName> GetOverrides() => overrides;

    /// <summary>
    /// A value and the name it is shown under.
    /// </summary>
    public sealed record ValueName(string Value, string DisplayName);
}
