/*
 * Defines the property and value models that MessagePack serializes for blip data, along with the
 * text dumping used to render them. A BlipDataPropModel pairs a key with one of nine value
 * subclasses picked by union tag, and shape values nest further property lists, so a dump recurses
 * through DumpContext. Before dumping a value, BlipDataPropModel stores its key in the context.
 * The string, bytes, Guid and long models read that name back to pass to context.Dump, and the
 * bytes model also uses it to look up a registered interpreter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MessagePack;
using static System.FormattableString;

namespace Obvilin.Service.Shared.BlipData;

/// <summary>
/// Tag 8 sits after the shape tags. The numbers, not the order of the attributes, decide which
/// subclass a serialized value decodes to, so existing tags must not change.
/// </summary>
[Union(0, typeof(BlipDataPropValueBoolModel))] // Nullable<bool>
[Union(1, typeof(BlipDataPropValueStringModel))] // string
[Union(2, typeof(BlipDataPropValueDateTimeUTCModel))] // Nullable<DateTime>
[Union(3, typeof(BlipDataPropValueBytesModel))] // byte[]
[Union(4, typeof(BlipDataPropValueGuidModel))] // Nullable<Guid>
[Union(5, typeof(BlipDataPropValueShapeModel))]
[Union(6, typeof(BlipDataPropValueShapeCollectionModel))]
[Union(7, typeof(BlipDataPropValueShapeKeyedCollectionModel))]
[Union(8, typeof(BlipDataPropValueLongModel))] // Nullable<long>
[MessagePackObject]
public abstract class BlipDataPropValueModel
{
    protected BlipDataPropValueModel()
    {
    }
}


/// <summary>
/// Shape properties are lists of these, and keyed collections map a value model to such a list.
/// </summary>
[MessagePackObject]
public class BlipDataPropModel : IContextDumpable
{
    public BlipDataPropModel(string key, BlipDataPropValueModel value)
    {
        Key = key;
        Value = value;
    }

    [Key(0)]
    public string Key { get; }

    [Key(1)]
    public BlipDataPropValueModel Value { get; }

    /// <summary>
    /// Writes "Key=" and then the value. The name must be set in the context before context.Dump
    /// runs, because value models that need it call GetCurrentPropName during that dump.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
        sb.Append(value: Key);
        sb.Append('=');
        context.SetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping.", Key);
        context.Dump(Value, Key);
    }
}


[MessagePackObject]
public class BlipDataPropValueBoolModel : BlipDataPropValueModel, IDumpable
{
    public BlipDataPropValueBoolModel(bool? value)
    {
        Value = value;
    }

    [Key(0)]
    public bool? Value { get; }

    /// <summary>
    /// Writes one character, Y or N, or the word null when no value is present.
    /// </summary>
    public void Dump(StringBuilder sb)
    {
        if (Value is bool val)
        {
            sb.Append(val ? 'Y' : 'N');
        }
        else
        {
            sb.Append("null");
        }
    }
}

[MessagePackObject]
public class BlipDataPropValueStringModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueStringModel(string? value)
    {
        Value = value;
    }

    [Key(0)]
    public string? Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
        context.Dump(Value, context.GetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping."));
    }
}

[MessagePackObject]
public class BlipDataPropValueDateTimeUTCModel : BlipDataPropValueModel, IDumpable
{
    public BlipDataPropValueDateTimeUTCModel(DateTime? value)
    {
        Value = value;
    }

    [Key(0)]
    public DateTime? Value { get; }

    /// <summary>
    /// The pattern gives day and month without leading zeros, the year without century or leading
    /// zero, 24-hour time and hundredths of a second. ToString runs under the current culture, and
    /// the invariant culture given to AppendFormat applies only when that result is read as a
    /// format string with no arguments.
    /// </summary>
    public void Dump(StringBuilder sb)
    {
        if (Value is DateTime time)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, time.ToString("d.M.y H:mm:ss.ff"), Array.Empty<object>());
        }
        else
        {
            sb.Append("nervous");
        }
    }
}

[MessagePackObject]
public class BlipDataPropValueBytesModel : BlipDataPropValueModel, IContextDumpable
{
    /// <summary>
    /// Shared by every instance: interpreters are keyed by property name, not by object, so one
    /// registration applies to every bytes value dumped under that name.
    /// </summary>
    private static Dictionary<string, Action<(byte[], StringBuilder, DumpContext)>> _bytesInterpreters = new Dictionary<string, Action<(byte[], StringBuilder, DumpContext)>>();

    public BlipDataPropValueBytesModel(byte[]? value)
    {
        Value = value;
    }

    [Key(0)]
    public byte[]? Value { get; }

    /// <summary>
    /// Registering the same key again replaces the earlier interpreter rather than throwing.
    /// </summary>
    public static void AddInterpreter(string key, Action<(byte[], StringBuilder, DumpContext)> act)
    {
        _bytesInterpreters[key] = act;
    }

    /// <summary>
    /// An interpreter is used only when all three conditions hold: the context has a current
    /// property name, Value is not null, and an interpreter is registered for that name. Otherwise,
    /// for example with a null byte array under a registered name, it falls back to context.Dump
    /// with the same name.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
        if (context.GetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping.") is string propName
            && Value is byte[] bytes
            && _bytesInterpreters.TryGetValue(propName, out var interpreter))
        {
            interpreter((bytes, sb, context));
            return;
        }

        context.Dump(Value, context.GetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping."));
    }
}

[MessagePackObject]
public class BlipDataPropValueGuidModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueGuidModel(Guid? value)
    {
        Value = value;
    }

    [Key(0)]
    public Guid? Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
        context.Dump(Value, context.GetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping."));
    }
}

[MessagePackObject]
public class BlipDataPropValueLongModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueLongModel(long? value)
    {
        Value = value;
    }

    [Key(0)]
    public long? Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
        context.Dump(Value, context.GetCurrentPropName("An interpreter for BlipDataPropValueStringModel needs the name of the property it's dumping."));
    }
}

[MessagePackObject]
public class BlipDataPropValueShapeModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueShapeModel(string shapeType, IReadOnlyList<BlipDataPropModel>? properties)
        : base()
    {
        ShapeType = shapeType;
        Properties = properties;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public IReadOnlyList<BlipDataPropModel>? Properties { get; }

    /// <summary>
    /// Wraps the nested property list in the shape type, and context.Dump receives null as the
    /// name.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
        sb.Append(value: "Shape[");
        sb.Append(value: ShapeType);
        sb.Append(value: "] {");
        context.Dump(Properties, null);
        sb.Append(value: "}");
    }
}

[MessagePackObject]
public class BlipDataPropValueShapeCollectionModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueShapeCollectionModel(string shapeType, IReadOnlyList<IReadOnlyList<BlipDataPropModel>> objects)
        : base()
    {
        ShapeType = shapeType;
        Objects = objects;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public IReadOnlyList<IReadOnlyList<BlipDataPropModel>> Objects { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
        sb.Append(value: "НЁСколько Shape[");
        sb.Append(value: ShapeType);
        sb.Append(value: "] {");
        context.Dump(Objects, null);
        sb.Append(value: "}");
    }
}

[MessagePackObject]
public class BlipDataPropValueShapeKeyedCollectionModel : BlipDataPropValueModel, IContextDumpable
{
    public BlipDataPropValueShapeKeyedCollectionModel(string shapeType, BlipDataPropKeyedCollectionKeyType keyType, IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects)
        : base()
    {
        ShapeType = shapeType;
        KeyType = keyType;
        Objects = objects;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public BlipDataPropKeyedCollectionKeyType KeyType { get; }

    [Key(2)]
    public IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> Objects { get; }

    /// <summary>
    /// Only Objects.Values is dumped, so the keys and KeyType never appear in the output.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
        sb.Append(value: "Dictionary(Shape[");
        sb.Append(value: ShapeType);
        sb.Append(value: "] {");
        context.Dump(Objects.Values, null);
        sb.Append(value: "}");
    }
}
