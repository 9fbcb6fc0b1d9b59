/*
 * A panel descriptor that takes its label, group and description from fixed string table entries.
 * It returns its names, children, totals and named counts from readonly fields. Convert returns
 * null for every request, so this panel supplies no badge.
 */
using System;
using System.Collections.Generic;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

/// <summary>
/// A panel that presents a series of observations
/// </summary>
public sealed class ObservationSeriesView : IPanelDescriptor
{
    private readonly IReadOnlyList<(string, long)>? namedCounts;
    private readonly ICurrentValue<string> names;
    private readonly IReadOnlyList<ServiceConfigurationPhase>? observations;
    private readonly IReadOnlyList<(string, long)>? totals;
    public string Label
    {
        get => StringTable.Lookup(-274368500);
    }
    public ICurrentValue<string> GetNames()
    {
        return this.names;
    }
    public string? Group
    {
        get => StringTable.Lookup(-274368477);
    }
    public string GetDescription()
    {
        return StringTable.Lookup(-274366803);
    }
    public IReadOnlyList<ServiceConfigurationPhase>? Children
    {
        get => this.observations;
    }
    public BadgeElement? Convert(BadgeRequest a)
    {
        return null;
    }
    /// <summary>
    /// Totals and NamedCounts are nullable lists of name and count pairs, so readers must handle
    /// null.
    /// </summary>
    public IReadOnlyList<(string, long)>? Totals
    {
        get => this.totals;
    }
    public IReadOnlyList<(string, long)>? NamedCounts
    {
        get => this.namedCounts;
    }
}
