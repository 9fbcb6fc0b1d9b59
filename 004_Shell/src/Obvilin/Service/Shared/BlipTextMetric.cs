/*
 * Holds a keyed text value as a MessagePack-serializable metric and writes it as key=value text.
 */
using MessagePack;
using System.Text;

namespace Obvilin.Service.Shared
{
  [ByteData(0)]
  [MessagePackObject]
  [Kind(1)]
  public class BlipTextMetric : BlipMetric, IDumpableMetric
  {
    public BlipTextMetric(string key, string value) : base(key)
    {
      Value = value;
    }

    [Key(1)]
    public string Value { get; }

    /// <summary>
    /// Appends to the caller's builder without clearing it; a null Value leaves nothing after '='.
    /// </summary>
    public void Dump(StringBuilder sb)
    {
      sb.Append(Key);
      sb.Append('=');
      sb.Append(Value);
    }
  }
}
