/*
 * Immutable MessagePack record that ties a node and its name to a license group, together with a
 * host-kind policy, a quota and a list of session entries.
 */
using System;
using System.Collections.Generic;
using MessagePack;

[MessagePackObject]
public sealed class LicenseRecord
{
    [Key(0)]
    public Guid NodeID { get; }

    [Key(1)]
    public string Name { get; }

    [Key(2)]
    public Guid LicenseGroupID { get; }

    [Key(3)]
    public HostKind Policy { get; }

    [Key(4)]
    public QuotaInfo Quota { get; }

    [Key(5)]
    public IReadOnlyList<SessionRecord2> Entries { get; }

    // Constructors
    public LicenseRecord(
        Guid nodeID,
        string name,
        Guid licenseGroupID,
        HostKind policy,
        QuotaInfo quota,
        IReadOnlyList<SessionRecord2> entries)
    {
        // Arguments are stored as given with no checks, and keys 0 to 5 fix the serialized field
        // order.
        this.NodeID = nodeID;
        this.Name = name;
        this.LicenseGroupID = licenseGroupID;
        this.Policy = policy;
        this.Quota = quota;
        this.Entries = entries;
    }
}
