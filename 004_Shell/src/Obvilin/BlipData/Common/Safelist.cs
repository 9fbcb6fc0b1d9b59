/*
 * Holds one safelist record keyed by ID, with a name and optional managed-list details fixed at
 * construction. Name and ManagedHandler read from private readonly fields, while the other values
 * are get-only auto-properties. Two equality overloads exist: the IIPList one compares only list
 * type, name and ID, while the Safelist one compares every stored value. The object overload, ==
 * and != go through the Safelist overload.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class Safelist : BlipDataShapeInstance, IIPList, IEquatable<IIPList>, IEquatable<Safelist>, IKeyedShape<Safelist, Guid>, IKeyProvider<Guid>, IShape
    {
        private readonly string name;
        private readonly string managedHandler;

        public Safelist(Guid iD, string name, bool? managed, string managedHandler, Guid? managedListID)
        {
            ID = iD;
            this.name = name;
            Managed = managed;
            this.managedHandler = managedHandler;
            ManagedListID = managedListID;
        }

        public static Func<Safelist, Guid> ShapeKeySelector { get; }
            = sh => sh.ID;

        /// <summary>
        /// Constant for every instance, so the IIPList comparison only matches other lists that
        /// also report Safelist.
        /// </summary>
        public IPListType Type => IPListType.Safelist;

        /// <summary>
        /// Ignores Managed, ManagedHandler and ManagedListID, so two safelists differing only in
        /// managed details are equal through this overload.
        /// </summary>
        public bool Equals(IIPList other)
        { 
            if (Type != other.Type) return false;
            if (Name != other.Name) return false;
            if (ID != other.ID) return false;
            return true;
        }

        /// <summary>
        /// Compares every stored value but not Type, which is the same constant for every Safelist.
        /// </summary>
        public bool Equals(Safelist other)
        {
            if (ID != other.ID) return false;
            if (Name != other.Name) return false;
            if (Managed != other.Managed) return false;
            if (ManagedHandler != other.ManagedHandler) return false;
            if (ManagedListID != other.ManagedListID) return false;
            return true;
        }

        public Guid ID { get; }
        public string Name => name;
        public bool? Managed { get; }
        public string ManagedHandler => managedHandler;
        public Guid? ManagedListID { get; }

        public Guid ShapeKey => ID;

        internal static string ShapeName => "223E1B94-E3BA-4328-B12C-BDE620A70598";

        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "9B05084E-19C7-4A85-9515-8F09CADFD606";
            yield return "62B8DD8A-ED64-4BC2-ADD7-F43F5FD88635";
            yield return "2BB4AAA1-FC68-4E5D-BC51-D050FD17D294";
            yield return "9B05084E-19C7-4A85-9515-8F09CADFD606";
            yield return "ED8DB0E8-38DB-47F5-BCB6-04E770E6F7EB";
        }

        /// <summary>
        /// Only a Safelist passes this check, so another IIPList object is unequal here even if the
        /// IIPList overload would match it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Safelist _obj))
                return false;

            return Equals(_obj);
        }

        public static bool operator ==(Safelist a, Safelist b)
        {
            if ((a is object) && (b is object))
                return a.Equals(b);
            else if ((a is null) && (b is null))
                return true;
            else
                return false;
        }

        public static bool operator !=(Safelist a, Safelist b)
            => !(a == b);
    }
}
