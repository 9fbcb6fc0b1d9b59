using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A detector: the source of one kind of observation, with the extra fields its observations
/// carry and the groups of named values those fields can take.
/// </summary>
public sealed class Detector
{
    private readonly NamePair names;
    private readonly IReadOnlyList<ConfigItem> fields;
    private readonly IReadOnlyList<ConfigGroup> groups;

    public Detector(NamePair names, IReadOnlyList<ConfigItem> fields, IReadOnlyList<ConfigGroup> groups)
    {
        this.names = names;
        this.fields = fields;
        this.groups = groups;
    }

    /// <summary>
    /// The detector's name and its display text.
    /// </summary>
    public NamePair GetNames() => names;

    public string GetName() => names.GetFirst();

    public Detector GetDefinition() => this;

    public IReadOnlyList<ConfigItem> GetFields() => fields;

    public IReadOnlyList<ConfigItem> GetItems() => fields;

    public IReadOnlyList<ConfigGroup> GetGroups() => groups;
}

/// <summary>
/// One extra field of a detector's observations: its identifier, the kind of value, whether
/// observations may leave it out, how it is shown, and its description.
/// </summary>
public sealed class ConfigItem
{
    private readonly string identifier;
    private readonly ValueKind valueType;
    private readonly bool optional;
    private readonly GenericKind displayKind;
    private readonly string defaultText;

    public ConfigItem(string identifier, ValueKind valueType, bool optional, GenericKind displayKind, string defaultText, string description)
    {
        this.identifier = identifier;
        this.valueType = valueType;
        this.optional = optional;
        this.displayKind = displayKind;
        this.defaultText = defaultText;
        Description = description;
    }

    public string Description { get; }

    public string GetIdentifier() => identifier;

    public string GetName() => identifier;

    public ValueKind GetValueType() => valueType;

    public bool IsOptional() => optional;

    public GenericKind GetDisplayKind() => displayKind;

    public string GetDefaultText() => defaultText;

    public ConfigItem GetConverter() => this;

    /// <summary>
    /// Reads the field from its stored text; text that does not parse as the field's kind gives
    /// null.
    /// </summary>
    public ExtraField ParseValue(string text)
    {
        switch (valueType)
        {
            case ValueKind.Boolean:
                return bool.TryParse(text, out var flag) ? new BooleanExtraField(this, flag) : null;
            case ValueKind.Long:
                return long.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var number) ? new LongExtraField(this, number) : null;
            case ValueKind.TimestampUTC:
                return DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var time) ? new TimeCursor(this, time) : null;
            default:
                return new StringExtraField(this, text);
        }
    }

    /// <summary>
    /// The field of the given detector, as a field conditions can read.
    /// </summary>
    public IFilterSource ToFilterSource(NamePair detector)
    {
        switch (valueType)
        {
            case ValueKind.Boolean:
                return new BoolPropDefinition(identifier, detector);
            case ValueKind.Long:
                return new LongPropDefinition(identifier, detector);
            case ValueKind.TimestampUTC:
                return new TimestampPropDefinition(identifier, detector);
            default:
                return new StringPropDefinition(identifier, detector, displayKind);
        }
    }
}

/// <summary>
/// A group of named values, one of them the default.
/// </summary>
public sealed class ConfigGroup
{
    private readonly string identifier;
    private readonly string defaultValue;
    private readonly IReadOnlyList<Value> values;

    public ConfigGroup(string identifier, string defaultValue, IReadOnlyList<Value> values)
    {
        this.identifier = identifier;
        this.defaultValue = defaultValue;
        this.values = values;
    }

    public string GetIdentifier() => identifier;

    public string GetDefault() => defaultValue;

    public IReadOnlyList<Value> GetValues() => values;

    public sealed class Value
    {
        private readonly string identifier;
        private readonly string description;

        public Value(string identifier, string description)
        {
            this.identifier = identifier;
            this.description = description;
        }

        public string GetIdentifier() => identifier;

        public string GetDescription() => description;
    }
}
