using System;
using MessagePack;

/// <summary>
/// The licence a node is assigned under.
/// </summary>
[MessagePackObject]
public sealed class LicenseDetails
{
    public LicenseDetails(Guid licenseID, DateTime? expires)
    {
        LicenseID = licenseID;
        Expires = expires;
    }

    [Key(0)]
    public Guid LicenseID { get; }

    [Key(1)]
    public DateTime? Expires { get; }
}
