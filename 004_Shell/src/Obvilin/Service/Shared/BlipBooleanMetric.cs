/*
 * A named boolean metric that serializes its value under MessagePack key 1 and writes itself to a
 * StringBuilder as key=value.
 */
using System.Text;

namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipBooleanMetric : BlipMetric, IDumpableMetric
    {
        public BlipBooleanMetric(string key, bool value) : base(key)
        {
            Value = value;
        }

        [MessagePack.Key(1)]
        public bool Value { get; }

        public void Dump(StringBuilder sb)
        {
            sb.Append(Key);
            sb.Append('=');
            // Append(bool) writes the value's ToString form, so a true metric named up dumps as
            // up=True.
            sb.Append(Value);
        }
    }
}
