/*
 * Defines the MessagePack union of typed property values: nullable scalars, byte arrays, and
 * nested shapes, shape lists and keyed shape collections, and how each renders into a debug dump.
 * Bool and UTC date values implement IDumpableMetric and write straight into the StringBuilder.
 * The others go through DumpContext, passing along the "propkey" that BlipDataPropModel.Dump
 * stored. Byte arrays can be rendered by interpreters registered per property key in one static
 * table. Shape types recurse by handing their property lists back to the context with no key.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;

  /// <summary>
  /// Union tags are written on the wire, so each number must keep mapping to the same class; a new
  /// kind takes a new number, as long does with 8.
  /// </summary>
  [MessagePackObject]
  [Union(0, typeof(BlipDataPropValueBoolModel))]
  [Union(1, typeof(BlipDataPropValueStringModel))]
  [Union(2, typeof(BlipDataPropValueDateTimeUTCModel))]
  [Union(3, typeof(BlipDataPropValueBytesModel))]
  [Union(4, typeof(BlipDataPropValueGuidModel))]
  [Union(5, typeof(BlipDataPropValueShapeModel))]
  [Union(6, typeof(BlipDataPropValueShapeCollectionModel))]
  [Union(7, typeof(BlipDataPropValueShapeKeyedCollectionModel))]
  [Union(8, typeof(BlipDataPropValueLongModel))]
  public abstract class BlipDataPropValueModel
  {
  }

  [MessagePackObject]
  public class BlipDataPropValueBoolModel : BlipDataPropValueModel, IDumpableMetric
  {
    public BlipDataPropValueBoolModel(bool? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public bool? Value { get; }

    /// <summary>
    /// Writes a single character: true becomes 'Y', false becomes 'N', and null becomes '-'.
    /// </summary>
    public void Dump(StringBuilder sb)
    {
      if (this.Value is bool value)
      {
        sb.Append(value ? 'Y' : 'N');
      }
      else
      {
        sb.Append('-');
      }
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueLongModel : BlipDataPropValueModel, IDumpable
  {
    public BlipDataPropValueLongModel(long? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public long? Value { get; }

    /// <summary>
    /// Passes the nullable long as it is, together with the current property key, so the context
    /// decides how to format it, including null.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context) => context.DumpValue(this.Value, context.Get("propkey"));
  }

  [MessagePackObject]
  public class BlipDataPropValueStringModel : BlipDataPropValueModel, IDumpable
  {
    public BlipDataPropValueStringModel(string? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public string? Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
      context.DumpValue(this.Value, context.Get("propkey"));
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueDateTimeUTCModel : BlipDataPropValueModel, IDumpableMetric
  {
    public BlipDataPropValueDateTimeUTCModel(DateTime? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public DateTime? Value { get; }

    /// <summary>
    /// The quoted literals fix the separators, giving year-month-day hour:minute:second with no
    /// fractional seconds or zone marker. Null writes '-'.
    /// </summary>
    public void Dump(StringBuilder sb)
    {
      if (this.Value is DateTime value)
      {
        sb.AppendFormat(CultureInfo.InvariantCulture, value.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss"));
      }
      else
      {
        sb.Append('-');
      }
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueBytesModel : BlipDataPropValueModel, IDumpable
  {
    /// <summary>
    /// This static table is shared by every instance and keyed by property name rather than by
    /// value, so a registration affects every later dump of that property.
    /// </summary>
    private static Dictionary<string, Action<(byte[] bytes, StringBuilder sb, DumpContext context)>> _bytesInterpreters = new();

    public BlipDataPropValueBytesModel(byte[]? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public byte[]? Value { get; }

    public static void AddInterpreter(string key, Action<(byte[] bytes, StringBuilder sb, DumpContext context)> act)
    {
      // The indexer assignment replaces any interpreter already registered for the same key
      // instead of throwing.
      _bytesInterpreters[key] = act;
    }

    public void Dump(StringBuilder sb, DumpContext context)
    {
      // An interpreter runs only when "propkey" is a string, the bytes are not null, and the key
      // is registered. A null array therefore never reaches an interpreter.
      if ((context.Get("propkey") is string key) && (this.Value is byte[] bytes) && _bytesInterpreters.TryGetValue(key, out var value))
      {
        value((bytes, sb, context));
      }
      else
      {
        // The fallback passes whatever "propkey" holds, including null, on to the context's
        // generic formatting.
        context.DumpValue(this.Value, context.Get("propkey"));
      }
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueGuidModel : BlipDataPropValueModel, IDumpable
  {
    public BlipDataPropValueGuidModel(Guid? value)
    {
      this.Value = value;
    }

    [Key(0)]
    public Guid? Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
      context.DumpValue(this.Value, context.Get("propkey"));
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueShapeModel : BlipDataPropValueModel, IDumpable
  {
    public BlipDataPropValueShapeModel(string shapeType, IReadOnlyList<BlipDataPropModel> properties)
    {
      this.ShapeType = shapeType;
      this.Properties = properties;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public IReadOnlyList<BlipDataPropModel> Properties { get; }

    /// <summary>
    /// Produces "s(Type:" followed by the context's dump of the properties and then ")". The
    /// properties are passed with a null key.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
      sb.Append("s(");
      sb.Append(this.ShapeType);
      sb.Append(':');
      context.DumpValue(this.Properties, null);
      sb.Append(')');
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueShapeCollectionModel : BlipDataPropValueModel, IDumpable
  {
    public BlipDataPropValueShapeCollectionModel(string shapeType, IReadOnlyList<IReadOnlyList<BlipDataPropModel>> objects)
    {
      this.ShapeType = shapeType;
      this.Objects = objects;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public IReadOnlyList<IReadOnlyList<BlipDataPropModel>> Objects { get; }

    /// <summary>
    /// Output takes the form "sc:Type:", then each object's property list as dumped by the context,
    /// then a closing '&gt;'.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
      sb.Append("sc:");
      sb.Append(this.ShapeType);
      sb.Append(':');
      context.DumpValue(this.Objects, null);
      sb.Append('>');
    }
  }

  [MessagePackObject]
  public class BlipDataPropValueShapeKeyedCollectionModel : BlipDataPropValueModel, IDumpable
  {
    /// <summary>
    /// KeyType travels as key 1, between the shape type and the dictionary.
    /// </summary>
    public BlipDataPropValueShapeKeyedCollectionModel(string shapeType, BlipDataPropKeyedCollectionKeyType keyType, IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects)
    {
      this.ShapeType = shapeType;
      this.KeyType = keyType;
      this.Objects = objects;
    }

    [Key(0)]
    public string ShapeType { get; }

    [Key(1)]
    public BlipDataPropKeyedCollectionKeyType KeyType { get; }

    [Key(2)]
    public IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> Objects { get; }

    /// <summary>
    /// Only the dictionary's values are dumped, so the keys do not appear in the output. The
    /// objects appear in the order the dictionary enumerates them.
    /// </summary>
    public void Dump(StringBuilder sb, DumpContext context)
    {
      sb.Append("sk:");
      sb.Append(this.ShapeType);
      sb.Append(':');
      context.DumpValue(this.Objects.Values, null);
      sb.Append('>');
    }
  }
}
