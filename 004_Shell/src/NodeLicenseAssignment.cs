/*
 * Immutable MessagePack record that ties a node's ID and display name to a license group, a host
 * kind, license details and an optional label pair. The integer keys 0 to 5 fix where each field
 * sits in the serialized form.
 */
using MessagePack;

[MessagePackObject]
public sealed class NodeLicenseAssignment
{
    public NodeLicenseAssignment(System.Guid nodeID, string displayName, System.Guid licenseGroupID, HostKind nodeInfo, LicenseDetails licenseInfo, LabelPair? metadata)
    {
        NodeID = nodeID;
        DisplayName = displayName;
        LicenseGroupID = licenseGroupID;
        NodeInfo = nodeInfo;
        LicenseInfo = licenseInfo;
        Metadata = metadata;
    } // .ctor

    [Key(0)]
    public System.Guid NodeID { get; }

    [Key(1)]
    public string DisplayName { get; }

    [Key(2)]
    public System.Guid LicenseGroupID { get; }

    [Key(3)]
    public HostKind NodeInfo { get; }

    [Key(4)]
    public LicenseDetails LicenseInfo { get; }

    /// <summary>
    /// Nullable and the only optional field; when absent it is written under key 5 as nil.
    /// </summary>
    [Key(5)]
    public LabelPair? Metadata { get; }
} // class NodeLicenseAssignment
