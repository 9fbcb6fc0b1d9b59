/*
 * Immutable record for an IP range entry, with a parent id, optional text fields, an enabled flag
 * and two timestamps. MessagePack writes it as a nine-element array in Key order. Keys 0 through 8
 * set each value's position, so they must stay stable for any data already stored or sent. The
 * nullable string properties may be null.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class GeoRange
{
    public GeoRange(Guid id, Guid parentId, String ipRange, String? description, String? countryCode, Boolean isEnabled, String? locale, DateTime createdAt, DateTime updatedAt)
    {
        Id = id;
        ParentId = parentId;
        IPRange = ipRange;
        Description = description;
        CountryCode = countryCode;
        IsEnabled = isEnabled;
        Locale = locale;
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
    }

    [Key(0)]
    public Guid Id
    {
        get;
    }

    [Key(1)]
    public Guid ParentId
    {
        get;
    }

    [Key(2)]
    public String IPRange
    {
        get;
    }

    [Key(3)]
    public String? Description
    {
        get;
    }

    [Key(4)]
    public String? CountryCode
    {
        get;
    }

    [Key(5)]
    public Boolean IsEnabled
    {
        get;
    }

    [Key(6)]
    public String? Locale
    {
        get;
    }

    [Key(7)]
    public DateTime CreatedAt
    {
        get;
    }

    [Key(8)]
    public DateTime UpdatedAt
    {
        get;
    }
}
