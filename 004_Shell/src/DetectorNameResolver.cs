using System.Collections.Generic;
using System.Linq;
using Obvilin.BlipData.Common;

/// <summary>
/// The names the service gives detectors, their fields, value groups and other items, in one
/// language, read from its translation strings (purposes Detector, Field, Group, GroupValue,
/// Setting). A name it does not hold is null, and callers show the identifier instead.
/// </summary>
public sealed class DetectorNameResolver
{
    private readonly IReadOnlyList<TranslationString> strings;

    public DetectorNameResolver(IEnumerable<TranslationString>? strings = null)
    {
        this.strings = strings?.ToList() ?? new List<TranslationString>();
    }

    private IEnumerable<TranslationString> Find(string language, string purpose, string domain, string item)
        => strings.Where(s => s.Language == language && s.Purpose == purpose && s.Domain == domain && s.Item == item);

    private string? FindText(string language, string purpose, string domain, string item, string key)
        => Find(language, purpose, domain, item).FirstOrDefault(s => s.Key == key)?.Text;

    public string? ResolveDetectorName(string language, string detector) => FindText(language, "Detector", detector, string.Empty, detector);

    public string? ResolveExtraFieldName(string language, string detector, string field) => FindText(language, "Field", detector, string.Empty, field);

    /// <summary>
    /// The value names of a detector's enumerated value group; null when the group has none.
    /// </summary>
    public EnumeratedValueGroupModel? ResolveEnumeratedValueGroup(string language, string detector, string group)
    {
        var values = Find(language, "GroupValue", detector, group)
            .GroupBy(s => s.Key)
            .ToDictionary(g => g.Key, g => new EnumeratedValueGroupModel.ValueName(g.Key, g.First().Text));
        return values.Count == 0 ? null : new EnumeratedValueGroupModel(group, values);
    }

    /// <summary>
    /// A name kept among the settings' texts (IP lists, blocking providers).
    /// </summary>
    public string? GetValue(string language, string key) => FindText(language, "Setting", string.Empty, string.Empty, key);

    public string? ContainsBlockingProviderName(string language, string provider) => GetValue(language, provider);

    public string? ContainsBlockingProviderDescription(string language, string provider) => FindText(language, "Setting", string.Empty, provider, provider);
}

/// <summary>
/// A detector as the console shows it: its name, identifier and extra fields.
/// </summary>
public sealed class DetectorTypeModel
{
    private readonly string displayName;
    private readonly IReadOnlyList<ExtraFieldModel> fields;

    public DetectorTypeModel(string displayName, string identifier, IReadOnlyList<ExtraFieldModel> fields)
    {
        this.displayName = displayName;
        Identifier = identifier;
        this.fields = fields;
    }

    public string Identifier { get; }

    public string GetDisplayName() => displayName;

    public IReadOnlyList<ExtraFieldModel> GetFields() => fields;
}
