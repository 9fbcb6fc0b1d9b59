using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

/// <summary>
/// The value of one extra field in an observation.
/// </summary>
public abstract class ExtraField
{
    private readonly ConfigItem key;

    protected ExtraField(ConfigItem key)
    {
        this.key = key;
    }

    public ConfigItem GetKey() => key;

    public abstract string ToDumpString();
}

public sealed class BooleanExtraField : ExtraField
{
    private readonly bool value;

    public BooleanExtraField(ConfigItem key, bool value) : base(key)
    {
        this.value = value;
    }

    public bool GetValue() => value;

    public override string ToDumpString() => GetKey().GetName() + "=" + value;
}

public sealed class LongExtraField : ExtraField
{
    private readonly long value;

    public LongExtraField(ConfigItem key, long value) : base(key)
    {
        this.value = value;
    }

    public long GetValue() => value;

    public override string ToDumpString() => GetKey().GetName() + "=" + value;
}

public sealed class StringExtraField : ExtraField
{
    private readonly string value;

    public StringExtraField(ConfigItem key, string value) : base(key)
    {
        this.value = value;
    }

    public string GetValue() => value;

    public override string ToDumpString() => GetKey().GetName() + "=" + value;
}

public sealed class TimeCursor : ExtraField
{
    private readonly DateTime value;

    public TimeCursor(ConfigItem key, DateTime value) : base(key)
    {
        this.value = value;
    }

    public DateTime GetValue() => value;

    public override string ToDumpString() => GetKey().GetName() + "=" + value.ToString("O");
}

/// <summary>
/// The extra fields of one observation.
/// </summary>
public abstract class ExtraFieldCollection
{
    public abstract IEnumerable<ExtraField> GetFields();

    public ExtraField Find(string name) => GetFields().FirstOrDefault(field => field.GetKey().GetName() == name);
}

/// <summary>
/// The extra fields read for one observation, out of the fields its detector defines.
/// </summary>
public sealed class ObservationSet : ExtraFieldCollection
{
    private readonly ImmutableHashSet<ConfigItem> entries;
    private readonly List<ExtraField> fields = new List<ExtraField>();

    public ObservationSet(ImmutableHashSet<ConfigItem> entries)
    {
        this.entries = entries;
    }

    public void Add(ExtraField field) => fields.Add(field);

    public override IEnumerable<ExtraField> GetFields() => fields;
}

/// <summary>
/// A filter an observation adds on its extra fields.
/// </summary>
public sealed class ExtraFilter
{
}
