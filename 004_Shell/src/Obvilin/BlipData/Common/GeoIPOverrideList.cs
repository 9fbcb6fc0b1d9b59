using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common;

/// <summary>
///   Represents the properties of a GeoIP override list.
/// </summary>
public class GeoIPOverrideList : IIPList, IEquatable<IIPList>, BlipDataShapeInstance, IEquatable<GeoIPOverrideList>,
    IKeyedShape<GeoIPOverrideList, Guid>, IKeyProvider<Guid>, IShape
{
    public GeoIPOverrideList(Guid iD, string? name, bool? managed, string? managedHandler, Guid? managedListID)
    {
        ID = iD;
        Name = name;
        Managed = managed;
        ManagedHandler = managedHandler;
        ManagedListID = managedListID;
    }

    /// <summary>
    /// Lists are keyed by ID alone, matching ShapeKey.
    /// </summary>
    public static Func<GeoIPOverrideList, Guid> ShapeKeySelector { get; } = sh => sh.ID;

    /// <summary>
    ///   A type of an IP list.
    /// </summary>
    public IPListType Type => IPListType.GeoIPOverrideList;

    /// <summary>
    /// Interface equality checks only Type, Name and ID. Two lists that differ only in Managed,
    /// ManagedHandler or ManagedListID are equal as IIPList but unequal through
    /// Equals(GeoIPOverrideList).
    /// </summary>
    public bool Equals(IIPList other) => Type == other.Type && Name == other.Name && ID == other.ID;

    /// <summary>
    ///   The ID of the GeoIP override list.
    /// </summary>
    public Guid ID { get; }

    /// <summary>
    ///   The identifier use to label the GeoIP override list.
    /// </summary>
    public string? Name { get; }

    /// <summary>
    ///   A boolean value indicating whether the GeoIP override list is managed.
    /// </summary>
    public bool? Managed { get; }

    /// <summary>
    ///   The handler that manages the GeoIP override list.
    /// </summary>
    public string? ManagedHandler { get; }

    /// <summary>
    ///   The ID of the managed GeoIP override list.
    /// </summary>
    public Guid? ManagedListID { get; }

    public Guid ShapeKey => ID;

    internal static string ShapeName => "GeoIPOverrideList";
    /// <summary>
    /// Every name but the literal "Entries" comes from nameof, so those follow type renames.
    /// </summary>
    internal static IEnumerable<string> EnumerateSubItems()
    {
        yield return "Entries";
        yield return nameof(Geo);
        yield return nameof(MdfeGlobalPrevalenceListEntry);
        yield return nameof(MdfeGlobalPrevalenceMergedEntry);
        yield return nameof(GeoIPOverrideListEntry);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not GeoIPOverrideList shape)
        {
            return false;
        }

        // shape is statically GeoIPOverrideList, so this call binds to the all-field overload
        // rather than Equals(IIPList).
        return Equals(shape);
    }

    public static bool operator ==(GeoIPOverrideList? a, GeoIPOverrideList? b)
    {
        if (a is not null && b is not null)
        {
            return a.Equals(b);
        }

        return a is null && b is null;
    }

    public static bool operator !=(GeoIPOverrideList? a, GeoIPOverrideList? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Nullable fields use lifted ==. Two nulls are equal, and a null never equals a value.
    /// </summary>
    public bool Equals(GeoIPOverrideList other)
        => ID == other.ID &&
           Name == other.Name &&
           Managed == other.Managed &&
           ManagedHandler == other.ManagedHandler &&
           ManagedListID == other.ManagedListID;
}
