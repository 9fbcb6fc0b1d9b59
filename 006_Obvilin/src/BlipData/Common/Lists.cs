/*
 * Immutable data shapes for safelists, blocklists, GeoIP override lists and the IP entries of
 * safelists and blocklists, each keyed by its Guid ID. Every class follows one pattern: get-only
 * properties set once by the constructor, a ShapeKey and a matching static ShapeKeySelector that
 * both return ID, an EnumerateSubItems sequence naming the accepted fields, and value equality
 * over every property. Entries point to their parent list only through the nullable ListID Guid.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
    // These operate in unison. You will mostly use SafelistEntry and BlocklistEntry to transfer data, 
    // but you need Safelist/Blocklist to manage the attachment (and general existence) of entire lists, 
    // and doing so by name is more efficient than streaming through 2000 lists to black/whitelist names 
    // to begin with

    public class Safelist : IBlipDataShape, IEquatable<Safelist>, IBlipDataKeyShape<Safelist, Guid>
    {
        public Guid ID { get; }
        public string Name { get; }
        /// <summary>
        /// Nullable, so a shape built without the flag carries null, and Equals treats null as
        /// different from both true and false.
        /// </summary>
        public bool? Managed { get; }

        public string ManagedHandler { get; }
        public Guid? ManagedListID { get; }
        /// <summary>
        /// The key is ID alone, so two Safelists with the same ID but different names share a key
        /// while still being unequal under Equals.
        /// </summary>
        public Guid ShapeKey => ID;

        internal static string ShapeName => nameof(Safelist);

        /// <summary>
        /// Yields the five property names in constructor parameter order; nameof ties each name to
        /// its property identifier, so renaming a property changes the field name this sequence
        /// accepts.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(ID);
            yield return nameof(Name);
            yield return nameof(Managed);
            yield return nameof(ManagedHandler);
            yield return nameof(ManagedListID);
        }

        /// <summary>
        /// Stores every argument as given with no validation; a null name or handler is kept and
        /// later compared as null.
        /// </summary>
        public Safelist(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
        {
            ID = iD;
            Name = name;
            Managed = managed;
            ManagedHandler = managedHandler;
            ManagedListID = managedListID;
        }

        /// <summary>
        /// Static delegate form of ShapeKey for callers that need a key projection as a Func rather
        /// than a property.
        /// </summary>
        public static Func<Safelist, Guid> ShapeKeySelector { get; } = sh => sh.ID;

        public override bool Equals(object obj)
        {
            var other = obj as Safelist;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(Safelist other)
        {
            // Nullable members use lifted ==, so Managed null against null is equal but null
            // against false is not; Name and ManagedHandler use ordinal string ==, so "Main" and
            // "main" differ.
            return ID == other.ID && Name == other.Name && Managed == other.Managed && ManagedHandler == other.ManagedHandler && ManagedListID == other.ManagedListID;
        }

        /// <summary>
        /// Casts to object so the null checks compare references instead of recursing into this
        /// operator; two nulls are equal, exactly one null is unequal, otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Safelist a, Safelist b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(Safelist a, Safelist b) => !(a == b);
    }

    public class SafelistEntry : IBlipDataShape, IEquatable<SafelistEntry>, IBlipDataKeyShape<SafelistEntry, Guid>
    {
        public Guid ID { get; }
        /// <summary>
        /// Guid of the list this entry belongs to; equality matches two nulls on this field but
        /// never null against a Guid.
        /// </summary>
        public Guid? ListID { get; }
        public string IP { get; }      // IPNetwork
        public string Description { get; }

        // For source objects this is always equal to ID
        public Guid ShapeKey => ID;

        internal static string ShapeName => nameof(SafelistEntry);

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(ID);
            yield return nameof(ListID);
            yield return nameof(IP);
            yield return nameof(Description);
        }

        public SafelistEntry(Guid iD, Guid? listID, string iP, string description)
        {
            ID = iD;
            ListID = listID;
            IP = iP;
            Description = description;
        }

        public static Func<SafelistEntry, Guid> ShapeKeySelector { get; } = sh => sh.ID;

        public override bool Equals(object obj)
        {
            var other = obj as SafelistEntry;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(SafelistEntry other)
        {
            // IP is compared as text with ordinal ==, so two strings that differ in any character,
            // even if they describe the same network, make the entries unequal.
            return ID == other.ID && ListID == other.ListID && IP == other.IP && Description == other.Description;
        }

        public static bool operator ==(SafelistEntry a, SafelistEntry b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(SafelistEntry a, SafelistEntry b) => !(a == b);
    }

    // Explicit naming for ShapeName and subitems, because we must make sure we abide by these names 
    // on all versions of the client.

    public class Blocklist : IBlipDataShape, IEquatable<Blocklist>, IBlipDataKeyShape<Blocklist, Guid>
    {
        public Guid ID { get; }
        public string Name { get; }
        public bool? Managed { get; }    // we make this nullable even for blocklist because it's not returned by all 
                                                    // database methods, and we don't care about the difference for these particular classes
        public string ManagedHandler { get; }
        public Guid? ManagedListID { get; }
        /// <summary>
        /// Equals(object) returns false for an object of another type, so a Blocklist and a
        /// Safelist with the same ID are never equal to each other.
        /// </summary>
        public Guid ShapeKey => ID;

        internal static string ShapeName => nameof(Blocklist);

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(ID);
            yield return nameof(Name);
            yield return nameof(Managed);
            yield return nameof(ManagedHandler);
            yield return nameof(ManagedListID);
        }

        /// <summary>
        /// Parameter order matches the Safelist constructor and EnumerateSubItems, so both list
        /// types are built from the same five values in the same order.
        /// </summary>
        public Blocklist(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
        {
            ID = iD;
            Name = name;
            Managed = managed;
            ManagedHandler = managedHandler;
            ManagedListID = managedListID;
        }

        public static Func<Blocklist, Guid> ShapeKeySelector { get; } = sh => sh.ID;

        public override bool Equals(object obj)
        {
            var other = obj as Blocklist;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(Blocklist other)
        {
            // Compares all five fields, so a change to any one, such as ManagedListID going from
            // null to a Guid, makes two Blocklists with the same ID unequal.
            return ID == other.ID && Name == other.Name && Managed == other.Managed && ManagedHandler == other.ManagedHandler && ManagedListID == other.ManagedListID;
        }

        public static bool operator ==(Blocklist a, Blocklist b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(Blocklist a, Blocklist b) => !(a == b);
    }

    /// <summary>
    /// Blocklist counterpart of SafelistEntry with identical fields, key and equality rules; as a
    /// separate type, it never equals a SafelistEntry.
    /// </summary>
    public class BlocklistEntry : IBlipDataShape, IEquatable<BlocklistEntry>, IBlipDataKeyShape<BlocklistEntry, Guid>
    {
        public Guid ID { get; }
        /// <summary>
        /// Holds a Blocklist's ID; nothing here checks that the Guid names an existing list.
        /// </summary>
        public Guid? ListID { get; }
        public string IP { get; }      // IPNetwork
        public string Description { get; }

        public Guid ShapeKey => ID;

        internal static string ShapeName => nameof(BlocklistEntry);

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(ID);
            yield return nameof(ListID);
            yield return nameof(IP);
            yield return nameof(Description);
        }

        public BlocklistEntry(Guid iD, Guid? listID, string iP, string description)
        {
            ID = iD;
            ListID = listID;
            IP = iP;
            Description = description;
        }

        public static Func<BlocklistEntry, Guid> ShapeKeySelector { get; } = sh => sh.ID;

        public override bool Equals(object obj)
        {
            var other = obj as BlocklistEntry;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(BlocklistEntry other)
        {
            // Equality includes Description, so editing only an entry's description makes the old
            // and new shapes unequal while ShapeKey stays the same.
            return ID == other.ID && ListID == other.ListID && IP == other.IP && Description == other.Description;
        }

        public static bool operator ==(BlocklistEntry a, BlocklistEntry b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(BlocklistEntry a, BlocklistEntry b) => !(a == b);
    }

    /// <summary>
    /// Third list type, with the same five fields, key and equality rules as Safelist and
    /// Blocklist.
    /// </summary>
    public class GeoIPOverrideList : IBlipDataShape, IEquatable<GeoIPOverrideList>, IBlipDataKeyShape<GeoIPOverrideList, Guid>
    {
        public Guid ID { get; }
        public string Name { get; }
        public bool? Managed { get; }
        public string ManagedHandler { get; }
        public Guid? ManagedListID { get; }
        public Guid ShapeKey => ID;

        internal static string ShapeName => nameof(GeoIPOverrideList);

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return nameof(ID);
            yield return nameof(Name);
            yield return nameof(Managed);
            yield return nameof(ManagedHandler);
            yield return nameof(ManagedListID);
        }

        /// <summary>
        /// Stores the five values unchecked, in the same order in which EnumerateSubItems yields
        /// their names.
        /// </summary>
        public GeoIPOverrideList(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
        {
            ID = iD;
            Name = name;
            Managed = managed;
            ManagedHandler = managedHandler;
            ManagedListID = managedListID;
        }

        /// <summary>
        /// Returns ID just as ShapeKey does, so the delegate and the property always give the same
        /// key.
        /// </summary>
        public static Func<GeoIPOverrideList, Guid> ShapeKeySelector { get; } = sh => sh.ID;

        public override bool Equals(object obj)
        {
            var other = obj as GeoIPOverrideList;
            if ((object)other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(GeoIPOverrideList other)
        {
            return ID == other.ID && Name == other.Name && Managed == other.Managed && ManagedHandler == other.ManagedHandler && ManagedListID == other.ManagedListID;
        }

        /// <summary>
        /// Both null gives true, exactly one null gives false, otherwise the field-by-field Equals
        /// decides.
        /// </summary>
        public static bool operator ==(GeoIPOverrideList a, GeoIPOverrideList b)
        {
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(GeoIPOverrideList a, GeoIPOverrideList b) => !(a == b);
    }
}
