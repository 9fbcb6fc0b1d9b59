using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common;

/// <summary>
///   An IP entry in a GeoIP override list.
/// </summary>
public class GeoIPOverrideListEntry : IIPListEntry, IEquatable<IIPListEntry>, BlipDataShapeInstance,
    IEquatable<GeoIPOverrideListEntry>, IKeyedShape<GeoIPOverrideListEntry, Guid>, IKeyProvider<Guid>, IShape
{
    public GeoIPOverrideListEntry(Guid iD, Guid? listID, string iP, string? countryCode, string? description)
    {
        ID = iD;
        ListID = listID;
        IP = iP;
        CountryCode = countryCode;
        Description = description;
    }

    #region IIPListEntry

    /// <summary>
    ///   A type of an IP list.
    /// </summary>
    public IPListType Type => IPListType.GeoIPOverrideList;

    /// <returns>
    ///   <c>True</c> if <paramref name="other" /> <see cref="Type" />,
    ///   <see cref="ID" />, <see cref="IP" />, <see cref="Description" /> and
    ///   <see cref="CountryCode" /> properties are equal to those of the current type.
    ///   Returns <c>False</c> otherwise.
    /// </returns>
    public bool Equals(IIPListEntry other) => Type == other.Type && ID == other.ID && IP == other.IP &&
                                              Description == other.Description && CountryCode == other.CountryCode;

    #endregion

    /// <summary>
    /// ListID is left out of Equals(IIPListEntry) but included in Equals(GeoIPOverrideListEntry).
    /// Entries that differ only in their list therefore match as IIPListEntry but not as
    /// GeoIPOverrideListEntry.
    /// </summary>
    public Guid ID { get; }
    public Guid? ListID { get; }
    public string IP { get; }
    public string? CountryCode { get; }
    public string? Description { get; }

    /// <summary>
    /// The key is ID alone. Two entries with the same ID in different lists share a key.
    /// </summary>
    public static Func<GeoIPOverrideListEntry, Guid> ShapeKeySelector { get; } = sh => sh.ID;

    public Guid ShapeKey => ID;

    internal static string ShapeName => "GeoIPOverrideListEntry";

    /// <summary>
    /// Both names come from nameof and change if those types are renamed.
    /// </summary>
    internal static IEnumerable<string> EnumerateSubItems()
    {
        yield return nameof(GeoIPOverrideList);
        yield return nameof(MdfeGlobalPrevalenceMergedEntry);
    }

    /// <returns>
    ///   <c>True</c> if <paramref name="obj" /> is of type <see cref="GeoIPOverrideListEntry" />,
    ///   and all its properties are equal to those of the current type.
    ///   Returns <c>False</c> otherwise.
    /// </returns>
    public override bool Equals(object? obj)
    {
        if (obj is not GeoIPOverrideListEntry shape)
        {
            return false;
        }

        // shape is statically GeoIPOverrideListEntry, so this binds to the five-field overload
        // rather than Equals(IIPListEntry).
        return Equals(shape);
    }

    public static bool operator ==(GeoIPOverrideListEntry? a, GeoIPOverrideListEntry? b)
    {
        if (a is not null && b is not null)
        {
            return a.Equals(b);
        }

        return a is null && b is null;
    }

    public static bool operator !=(GeoIPOverrideListEntry? a, GeoIPOverrideListEntry? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// string == is ordinal and case-sensitive. IP values that differ only in letter case or
    /// formatting are unequal.
    /// </summary>
    public bool Equals(GeoIPOverrideListEntry other)
        => ID == other.ID &&
           ListID == other.ListID &&
           IP == other.IP &&
           CountryCode == other.CountryCode &&
           Description == other.Description;
}
