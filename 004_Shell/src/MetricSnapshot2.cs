using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared;

/// <summary>
/// Holds setting values split by type, plus a count used only to presize the built list.
/// </summary>
public sealed class MetricSnapshot2 {
    private readonly int count;

    private readonly IReadOnlyDictionary<IMetricKey, EnumMetricValue> enumMetrics;

    private readonly IReadOnlyDictionary<IMetricKey, long> longMetrics;

    private readonly IReadOnlyDictionary<IMetricKey, string> textMetrics;

    private readonly IReadOnlyDictionary<IMetricKey, bool> booleanMetrics;

    public int GetCount()
    {
        return count;
    }

    public IReadOnlyDictionary<IMetricKey, EnumMetricValue> GetEnumMetrics()
    {
        return enumMetrics;
    }

    public IReadOnlyDictionary<IMetricKey, long> GetLongMetrics()
    {
        return longMetrics;
    }

    public IReadOnlyDictionary<IMetricKey, string> GetTextMetrics()
    {
        return textMetrics;
    }

    public IReadOnlyDictionary<IMetricKey, bool> GetBooleanMetrics()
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
        foreach (KeyValuePair<IMetricKey, EnumMetricValue> enumEntry in snapshot.GetEnumMetrics()) {
            // Exclusion matches the owner's name exactly as a set member. For example, excluding
            // "A" drops every entry named "A" from all four groups.
            if (!excluded.Contains(enumEntry.Key.MetricName)) {
                metrics.Add(new BlipEnumMetric(enumEntry.Key.MetricName,
                    enumEntry.Value.IntValue, enumEntry.Value.Text));
            }
        }
        foreach (KeyValuePair<IMetricKey, bool> booleanEntry in snapshot.GetBooleanMetrics()) {
            if (!excluded.Contains(booleanEntry.Key.MetricName)) {
                metrics.Add(new BlipBooleanMetric(booleanEntry.Key.MetricName,
                    booleanEntry.Value));
            }
        }
        foreach (KeyValuePair<IMetricKey, long> longEntry in snapshot.GetLongMetrics()) {
            if (!excluded.Contains(longEntry.Key.MetricName)) {
                metrics.Add(new BlipLongMetric(longEntry.Key.MetricName,
                    longEntry.Value));
            }
        }
        foreach (KeyValuePair<IMetricKey, string> textEntry in snapshot.GetTextMetrics()) {
            if (!excluded.Contains(textEntry.Key.MetricName)) {
                metrics.Add(new BlipTextMetric(textEntry.Key.MetricName,
                    textEntry.Value));
            }
        }
        return metrics;
    }
}
