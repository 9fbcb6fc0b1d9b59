/*
 * A MessagePack record holding an account status, an optional user alias, an active flag and a
 * payload. ToTuple flattens it, preferring the alias, and Describe formats that tuple as text.
 */
#nullable enable

using System;
using MessagePack;

/// <summary>
/// Integer keys serialize the record as an array in key order.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed record EndpointInfo2([property: Key(0)] AccountStatusModel Record,
                                   [property: Key(1)] UserInfo? Alias,
                                   [property: Key(2)] bool IsActive,
                                   [property: Key(3)] byte[] Payload)
{
    /// <summary>
    /// Item1 is true only when there is no alias. In that case, items 2 and 3 repeat the record's
    /// name and id.
    /// </summary>
    public (bool, string, Guid, string, Guid, string) ToTuple()
    {
        AccountStatusModel record = Record;
        UserInfo? alias = Alias;
        if (alias is not null)
        {
            return (false, alias.Name, alias.Id, record.Name, record.Id, record.Status);
        }

        return (true, record.Name, record.Id, record.Name, record.Id, record.Status);
    }

    public string Describe()
    {
        (bool, string, Guid, string, Guid, string) tuple = ToTuple();
        if (!tuple.Item1)
        {
            return $"{StringTable.Lookup(-274381535)}{tuple.Item2}{StringTable.Lookup(-274381484)}{tuple.Item4}{StringTable.Lookup(-274344335)}";
        }

        return StringTable.Lookup(-274381493) + tuple.Item2;
    }

    /// <summary>
    /// With no alias, this falls back to the record's id.
    /// </summary>
    public Guid GetPrimaryId() => Alias?.Id ?? Record.Id;
}
