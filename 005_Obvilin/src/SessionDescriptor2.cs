/*
 * Read-only description of a session: name, title, host, region, a list of stamped names, three
 * optional metrics payloads and a string property map. The constructor derives two values once
 * from the properties, a creation time and a kind, each with a fallback when its property is
 * missing. The list and dictionary are kept and returned by reference, so changes made through
 * them by callers show up here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

#nullable enable

public sealed class SessionDescriptor2
{
    private readonly string name;

    private readonly string title;

    private readonly List<StampedName> entries;

    private readonly string host;

    private readonly string region;

    private readonly BlipMetricsPayload? primaryNode;

    private readonly BlipMetricsPayload? secondaryNode;

    private readonly BlipMetricsPayload? tertiaryNode;

    private readonly Dictionary<string, string> properties;

    private readonly DateTime createdAt;

    private readonly string kind;

    public SessionDescriptor2(string name, string title, List<StampedName> entries, string host, string region, BlipMetricsPayload? primaryNode, BlipMetricsPayload? secondaryNode, BlipMetricsPayload? tertiaryNode, Dictionary<string, string> properties)
    {
        this.name = name;
        this.title = title;
        this.entries = entries;
        this.host = host;
        this.region = region;
        this.primaryNode = primaryNode;
        this.secondaryNode = secondaryNode;
        this.tertiaryNode = tertiaryNode;
        this.properties = properties;
        // If the creation-time property is missing, the default is the current UTC time formatted
        // with a string-table pattern and then parsed back. If parsing fails, UtcNow is used
        // instead. RoundtripKind keeps the kind encoded in the text, so a trailing Z yields a Utc
        // value.
        if (DateTime.TryParse(GetProperties().GetValueOrDefault(StringTable.GetPropertyName(-1584431430), DateTime.UtcNow.ToString(StringTable.GetPropertyName(-1584431478))), null, DateTimeStyles.RoundtripKind, out var result))
        {
            createdAt = result;
        }
        else
        {
            createdAt = DateTime.UtcNow;
        }
        // A missing kind property falls back to a fixed string-table value, fixed at construction.
        kind = GetProperties().GetValueOrDefault(StringTable.GetPropertyName(-1584431486), StringTable.GetPropertyName(-1584575730));
    }

    public string GetName()
    {
        return name;
    }

    public string GetTitle()
    {
        return title;
    }

    public List<StampedName> GetEntries()
    {
        return entries;
    }

    public string GetHost()
    {
        return host;
    }

    public string GetRegion()
    {
        return region;
    }

    public BlipMetricsPayload? PrimaryNode => primaryNode;

    public BlipMetricsPayload? SecondaryNode => secondaryNode;

    public BlipMetricsPayload? TertiaryNode => tertiaryNode;

    public Dictionary<string, string> GetProperties()
    {
        return properties;
    }

    public DateTime GetCreatedAt()
    {
        return createdAt;
    }

    public string GetKind()
    {
        return kind;
    }
}
