#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;

public sealed class ConnectionConfig {
    private readonly string name;
    private readonly string description;
    private readonly List<PerCommandUpdateStep> items;
    private readonly string endpoint;
    private readonly string region;
    private readonly BlipMetricBatch? primaryKey;
    private readonly BlipMetricBatch? secondaryKey;
    private readonly BlipMetricBatch? tertiaryKey;
    private readonly Dictionary<string, string> settings;
    private readonly DateTime timestamp;
    private readonly string version;

    public ConnectionConfig(string name, string description, List<PerCommandUpdateStep> items, string endpoint, string region, BlipMetricBatch? primaryKey, BlipMetricBatch? secondaryKey, BlipMetricBatch? tertiaryKey, Dictionary<string, string> settings) {
        this.name = name;
        this.description = description;
        this.items = items;
        this.endpoint = endpoint;
        this.region = region;
        this.primaryKey = primaryKey;
        this.secondaryKey = secondaryKey;
        this.tertiaryKey = tertiaryKey;
        this.settings = settings;
        // The timestamp comes from settings, parsed round-trip. When the setting is absent, the
        // current UTC time is formatted and parsed again. When the text does not parse, the
        // current UTC time is used.
        if (DateTime.TryParse(GetSettings().GetValueOrDefault(StringTable.Lookup(-274451445), DateTime.UtcNow.ToString(StringTable.Lookup(-274451397))), null, DateTimeStyles.RoundtripKind, out var parsed)) {
            timestamp = parsed;
        } else {
            timestamp = DateTime.UtcNow;
        }
        // When the version setting is absent, a fixed default string is used.
        version = GetSettings().GetValueOrDefault(StringTable.Lookup(-274451421), StringTable.Lookup(-274358661));
    }

    public string GetName() {
        return name;
    }

    public string GetDescription() {
        return description;
    }

    public List<PerCommandUpdateStep> GetItems() {
        return items;
    }

    public string GetEndpoint() {
        return endpoint;
    }

    public string GetRegion() {
        return region;
    }

    public BlipMetricBatch? PrimaryKey {
        get {
            return primaryKey;
        }
    }

    public BlipMetricBatch? SecondaryKey {
        get {
            return secondaryKey;
        }
    }

    public BlipMetricBatch? TertiaryKey {
        get {
            return tertiaryKey;
        }
    }

    /// <summary>
    /// Returns the live dictionary. Changing it afterwards does not update the timestamp or version
    /// computed in the constructor.
    /// </summary>
    public Dictionary<string, string> GetSettings() {
        return settings;
    }

    public DateTime GetTimestamp() {
        return timestamp;
    }

    public string GetVersion() {
        return version;
    }
}
