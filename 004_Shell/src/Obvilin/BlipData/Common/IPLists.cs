/*
 * Describes IP lists and their entries. Each carries a Guid ID and an IPListType marking it as a
 * safelist, blocklist or geo-IP override list, and lists add optional management details.
 */
using System;

namespace Obvilin.BlipData.Common;

public interface IIPList : IEquatable<IIPList>
{
    Guid ID { get; }

    string Name { get; }

    IPListType Type { get; }

    bool? Managed { get; }

    string ManagedHandler { get; }

    Guid? ManagedListID { get; }
}

public interface IIPListEntry : IEquatable<IIPListEntry>
{
    Guid ID { get; }

    string IP { get; }

    string Description { get; }

    string CountryCode { get; }

    IPListType Type { get; }
}

public enum IPListType
{
    Safelist = 0,
    Blocklist = 1,
    GeoIPOverrideList = 2,
}
