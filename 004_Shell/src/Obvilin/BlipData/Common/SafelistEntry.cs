/*
 * Holds one safelist entry keyed by ID, with the list it belongs to, an IP string and a
 * description fixed at construction. Two equality overloads differ: the IIPListEntry one compares
 * type, ID, IP and description but not ListID, while the SafelistEntry one compares ListID but not
 * type. The object overload, == and != go through the SafelistEntry overload.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class SafelistEntry : BlipDataShapeInstance, IIPListEntry, IEquatable<IIPListEntry>, IEquatable<SafelistEntry>, IKeyedShape<SafelistEntry, Guid>, IKeyProvider<Guid>, IShape
    {
        public SafelistEntry(Guid iD, Guid? listID, string iP, string description)
        {
            ID = iD;
            ListID = listID;
            IP = iP;
            Description = description;
        }

        /// <summary>
        /// Constant for every entry, so the IIPListEntry comparison never matches an entry
        /// reporting another list type.
        /// </summary>
        public IPListType Type => IPListType.Safelist;

        /// <summary>
        /// ListID is not compared here, so the same entry under two different lists is equal
        /// through this overload.
        /// </summary>
        public bool Equals(IIPListEntry other)
        { 
            if (Type != other.Type) return false;
            if (ID != other.ID) return false;
            if (IP != other.IP) return false;
            if (Description != other.Description) return false;
            return true;
        }

        /// <summary>
        /// Always null for safelist entries.
        /// </summary>
        public string CountryCode => null;

        public Guid ID { get; }
        public Guid? ListID { get; }
        public string IP { get; }
        public string Description { get; }

        public static Func<SafelistEntry, Guid> ShapeKeySelector { get; }
            = sh => sh.ID;

        public Guid ShapeKey => ID;

        internal static string ShapeName => "E4E8E974-A7DD-432A-A0D7-56C1E3C14BA4";

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "9B05084E-19C7-4A85-9515-8F09CADFD606";
            yield return "20A1F329-F421-49EB-A236-AE0BA1F1B6BD";
            yield return "79BB4120-932A-443C-BF87-73C73564DA1C";
            yield return "B3E412CB-8F02-4B5B-9B76-A7811AFD8A25";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SafelistEntry _obj))
                return false;

            return Equals(_obj);
        }

        /// <summary>
        /// Two nulls are equal, one null is unequal, and only two non-null entries reach Equals.
        /// </summary>
        public static bool operator ==(SafelistEntry a, SafelistEntry b)
        {
            if ((a is object) && (b is object))
                return a.Equals(b);
            else if ((a is null) && (b is null))
                return true;
            else
                return false;
        }

        public static bool operator !=(SafelistEntry a, SafelistEntry b)
            => !(a == b);

        /// <summary>
        /// Compares every stored value; Type is skipped because it is the same constant for every
        /// SafelistEntry.
        /// </summary>
        public bool Equals(SafelistEntry other)
        {
            if (ID != other.ID) return false;
            if (ListID != other.ListID) return false;
            if (IP != other.IP) return false;
            if (Description != other.Description) return false;
            return true;
        }
    }
}
