using System;
using MessagePack;

/// <summary>
/// Key indices are the serialized layout; changing or reusing one breaks data written with the old
/// layout.
/// </summary>
[MessagePackObject]
public sealed class LicenseGroup2
{
    [Key(0)]
    public Guid LicenseGroupID { get; }

    [Key(1)]
    public string Name { get; }

    [Key(2)]
    public LicenseScope LicenseType { get; }

    [Key(3)]
    public bool IsActive { get; }

    [Key(4)]
    public Guid? ParentGroupId { get; }

    public LicenseGroup2(Guid licenseGroupID, string name, LicenseScope licenseType, bool isActive, Guid? parentGroupId)
    {
        this.LicenseGroupID = licenseGroupID;
        this.Name = name;
        this.LicenseType = licenseType;
        this.IsActive = isActive;
        this.ParentGroupId = parentGroupId;
    }
}
