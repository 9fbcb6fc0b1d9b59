using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// One condition that caused a block: its source, the details the source gave, when it was
/// observed and the ids of the address lists it refers to. Keys 0 to 3 are the block condition as
/// the console reads it (source, metadata, timestamp, offsets).
/// </summary>
[MessagePackObject]
public sealed class CacheItem
{
    public CacheItem(string key, IReadOnlyDictionary<string, string> metadata, IReadOnlyList<long> value, DateTime created, DateTime? updated, DateTime? expires)
    {
        Key = key;
        Metadata = metadata ?? new Dictionary<string, string>();
        Value = value ?? Array.Empty<long>();
        Created = created;
        Updated = updated;
        Expires = expires;
    }

    [Key(0)]
    public string Key { get; }

    [Key(1)]
    public IReadOnlyDictionary<string, string> Metadata { get; }

    [Key(2)]
    public DateTime Created { get; }

    [Key(3)]
    public IReadOnlyList<long> Value { get; }

    [Key(4)]
    public DateTime? Updated { get; }

    [Key(5)]
    public DateTime? Expires { get; }
}

/// <summary>
/// Block conditions as stored with a block: a MessagePack list of CacheItem.
/// </summary>
internal static class ConditionMapper
{
    public static byte[] ToConditions(CacheItem condition)
    {
        return MessagePackSerializer.Serialize<IReadOnlyList<CacheItem>>(new[] { condition });
    }

    public static IReadOnlyList<CacheItem> FromConditions(byte[] conditions)
    {
        if (conditions == null || conditions.Length == 0)
        {
            return Array.Empty<CacheItem>();
        }
        return MessagePackSerializer.Deserialize<IReadOnlyList<CacheItem>>(conditions);
    }
}
