using MessagePack;
using System;
using System.Runtime.CompilerServices;

/// <remarks>
/// This is only a DTO and does not implement any means of authentication.
/// </remarks>
[MessagePackObject(keyAsPropertyName: false)]
public sealed class LicenseRecord2
{
    private readonly string _licenseCode;
    private readonly long _expiryTicks;
    private readonly Guid _productId;
    private readonly Guid? _licenseGroupID;

    /// <summary>
    /// Properties have no setters, so MessagePack deserializes through this constructor; keep
    /// parameters in key order.
    /// </summary>
    public LicenseRecord2(string licenseCode, long expiryTicks, Guid productId, Guid? licenseGroupID)
    {
        _licenseCode = licenseCode;
        _expiryTicks = expiryTicks;
        _productId = productId;
        _licenseGroupID = licenseGroupID;
    }

    /// <summary>
    /// Key indices fix the layout shared by client and service. Renumbering or reusing one breaks
    /// messages from the other side.
    /// </summary>
    [Key(0)]
    public string LicenseCode
    {
        get { return _licenseCode; }
    }

    [Key(1)]
    public long ExpiryTicks
    {
        get { return _expiryTicks; }
    }

    [Key(2)]
    public Guid ProductId
    {
        get { return _productId; }
    }

    /// <summary>
    /// Gets an optional group identifier.
    /// </summary>
    [Key(3)]
    public Guid? LicenseGroupID
    {
        get { return _licenseGroupID; }
    }
}
