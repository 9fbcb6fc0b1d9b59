using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// A block's conditions as the service stores them with it: a MessagePack list of SourceInfo.
/// </summary>
internal static class ConditionFactory
{
    public static IReadOnlyList<SourceInfo> CreateConditions(byte[] data)
    {
        if (data.Length == 0)
        {
            return Array.Empty<SourceInfo>();
        }
        return MessagePackSerializer.Deserialize<IReadOnlyList<SourceInfo>>(data);
    }
}
