/*
 * Abstract base for keyed metrics that MessagePack serializes as a union, where integer tags
 * select the concrete subclass.
 */
using MessagePack;

namespace Obvilin.Service.Shared;

/// <summary>
/// Tags, not declaration order, identify subtypes in serialized data, so changing a tag breaks
/// reading existing data.
/// </summary>
[Union(0, typeof(BlipBooleanMetric))]
[Union(3, typeof(BlipEnumMetric))]
[Union(1, typeof(BlipLongMetric))]
[Union(2, typeof(BlipTextMetric))]
[MessagePackObject]
[ByteData(0)]
[Kind(1)]
public abstract class BlipMetric
{
    protected BlipMetric(string key)
    {
        Key = key;
    }

    [Key(0)]
    public string Key { get; }
}
