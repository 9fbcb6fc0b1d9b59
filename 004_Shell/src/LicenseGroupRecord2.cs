/*
 * Immutable MessagePack record tying a license group ID to a user permission. It serializes as an
 * array with the ID under key 0 and the permission under key 1, and both are fixed by the
 * constructor.
 */
using System;
using System.Collections.Concurrent;
using MessagePack;

[MessagePackObject(false)]
public sealed class LicenseGroupRecord2
{
    private readonly Guid licenseGroupId;
    private readonly Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission license;

    public LicenseGroupRecord2(Guid licenseGroupId, Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission license)
    {
        this.licenseGroupId = licenseGroupId;
        this.license = license;
    }

    [MessagePack.Key((byte)0)]
    public Guid LicenseGroupID
    {
        get
        {
            return this.licenseGroupId;
        }
    }

    [MessagePack.Key((byte)1)]
    public Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission License
    {
        get
        {
            return this.license;
        }
    }
}
