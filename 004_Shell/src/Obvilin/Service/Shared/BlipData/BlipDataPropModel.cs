/*
 * Represents one named property holding a typed value. Dump writes "key=" and records the key in
 * the context as "propkey" before the value dumps itself, so value types can look up which
 * property they belong to.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System.Text;

  [MessagePackObject]
  public class BlipDataPropModel : IDumpable
  {
    public BlipDataPropModel(string key, BlipDataPropValueModel value)
    {
      this.Key = key;
      this.Value = value;
    }

    [Key(0)]
    public string Key { get; }

    [Key(1)]
    public BlipDataPropValueModel Value { get; }

    public void Dump(StringBuilder sb, DumpContext context)
    {
      sb.Append(this.Key);
      sb.Append('=');
      // This must run before DumpValue, because value Dump methods read "propkey" back from the
      // context.
      context.Set("propkey", this.Key);
      context.DumpValue(this.Value, this.Key);
    }
  }
}
