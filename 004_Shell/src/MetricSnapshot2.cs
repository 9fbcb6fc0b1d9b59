using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared;

/// <summary>
/// Holds setting values split by type, plus a count used only to presize the built list.
/// </summary>
public sealed class MetricSnapshot2 {
    private readonly int count;

    private readonly IReadOnlyDictionary<ISettingOwner, ComboItem> enumMetrics;

    private readonly IReadOnlyDictionary<ISettingOwner, long> longMetrics;

    private readonly IReadOnlyDictionary<ISettingOwner, string> textMetrics;

    private readonly IReadOnlyDictionary<ISettingOwner, bool> booleanMetrics;

    public int GetCount()
    {
        return count;
    }

    public IReadOnlyDictionary<ISettingOwner, ComboItem> GetEnumMetrics()
    {
        return enumMetrics;
    }

    public IReadOnlyDictionary<ISettingOwner, long> GetLongMetrics()
    {
        return longMetrics;
    }

    public IReadOnlyDictionary<ISettingOwner, string> GetTextMetrics()
    {
        return textMetrics;
    }

    public IReadOnlyDictionary<ISettingOwner, bool> GetBooleanMetrics()
    {
        return booleanMetrics;
    }

    /// <summary>
    /// A null exclusion set excludes nothing. Output order is always enum, boolean, long, then text
    /// entries, each group in its dictionary's enumeration order.
    /// </summary>
    public IReadOnlyList<BlipMetric> BuildMetrics(ImmutableHashSet<string>? excludedNames)
    {
        MetricSnapshot2 snapshot = this;
        ImmutableHashSet<string> excluded = excludedNames ?? ImmutableHashSet<string>.Empty;
        // Count is only the starting capacity. The list still grows if the dictionaries hold more
        // entries than that.
        List<BlipMetric> metrics = new List<BlipMetric>(snapshot.GetCount());
        foreach (KeyValuePair<ISettingOwner, ComboItem> enumEntry in snapshot.GetEnumMetrics()) {
            // Exclusion matches the owner's name exactly as a set member. For example, excluding
            // "A" drops every entry named "A" from all four groups.
            if (!excluded.Contains(enumEntry.Key.GetName())) {
                metrics.Add(new BlipEnumMetric(enumEntry.Key.GetName(),
                    enumEntry.Value.GetValue(), enumEntry.Value.Text));
            }
        }
        foreach (KeyValuePair<ISettingOwner, bool> booleanEntry in snapshot.GetBooleanMetrics()) {
            if (!excluded.Contains(booleanEntry.Key.GetName())) {
                metrics.Add(new BlipBooleanMetric(booleanEntry.Key.GetName(),
                    booleanEntry.Value));
            }
        }
        foreach (KeyValuePair<ISettingOwner, long> longEntry in snapshot.GetLongMetrics()) {
            if (!excluded.Contains(longEntry.Key.GetName())) {
                metrics.Add(new BlipLongMetric(longEntry.Key.GetName(),
                    longEntry.Value));
            }
        }
        foreach (KeyValuePair<ISettingOwner, string> textEntry in snapshot.GetTextMetrics()) {
            if (!excluded.Contains(textEntry.Key.GetName())) {
                metrics.Add(new BlipTextMetric(textEntry.Key.GetName(),
                    textEntry.Value));
            }
        }
        return metrics;
    }
}
