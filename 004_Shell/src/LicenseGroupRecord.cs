/*
 * Immutable MessagePack record for a license group: its id, name, scope, active flag and a tenant
 * id. Each value is set once in the constructor and exposed through a read-only property. The Key
 * attributes fix these at positions 0 to 4, so renumbering them changes the wire layout.
 */
using System;

#nullable enable
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class LicenseGroupRecord
{
    // Fields
    private readonly Guid m_licenseGroupId;

    private readonly string m_name;

    private readonly LicenseScope m_licenseType;

    private readonly bool m_isActive;

    private readonly Guid m_tenantId;

    // Constructors
    public LicenseGroupRecord(Guid licenseGroupId, string name, LicenseScope licenseType, bool isActive, Guid tenantId)
    {
        m_licenseGroupId = licenseGroupId;
        m_name = name;
        m_licenseType = licenseType;
        m_isActive = isActive;
        m_tenantId = tenantId;
    }

    [MessagePack.KeyAttribute(0)]
    public Guid LicenseGroupID => m_licenseGroupId;

    [MessagePack.KeyAttribute(1)]
    public string Name => m_name;

    [MessagePack.KeyAttribute(2)]
    public LicenseScope LicenseType => m_licenseType;

    [MessagePack.KeyAttribute(3)]
    public bool IsActive => m_isActive;

    [MessagePack.KeyAttribute(4)]
    public Guid TenantId => m_tenantId;
}
