/*
 * Defines immutable data shapes that are built once through their constructors and then only read.
 * Each class reports its ShapeName and lists its property names through EnumerateSubItems, in the
 * order the properties are declared. Each class gets value equality through Equals and the == and
 * != operators. The keyed shapes also return one property as ShapeKey and expose the same property
 * through the static ShapeKeySelector delegate. DetectorInfo holds dictionaries of
 * DetectorExtraFieldInfo and EnumeratedValueGroup, and each EnumeratedValueGroup holds a
 * dictionary of EnumeratedValue. The two settings classes have no key, and CreateBlankSlate builds
 * them with every property null.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.Common
{
	/// <summary>
	/// Keyed by the Guid ID. ListID is nullable, so an entry with no list and an entry tied to a
	/// list compare unequal, while two entries with null ListID compare equal on that property.
	/// </summary>
	public class GeoIPOverrideListEntry: IBlipDataShape, IEquatable<GeoIPOverrideListEntry>, IBlipDataKeyShape<GeoIPOverrideListEntry, Guid>
	{
		/// <summary>
		/// ID
		/// </summary>
		public Guid ID { get; }

		/// <summary>
		/// ListID
		/// </summary>
		public Guid? ListID { get; }

		/// <summary>
		/// IP
		/// </summary>
		public string IP { get; }

		/// <summary>
		/// CountryCode
		/// </summary>
		public string CountryCode { get; }

		/// <summary>
		/// Description
		/// </summary>
		public string Description { get; }


		/// <summary>
		/// A fixed literal that matches the class name. Renaming the class does not change it.
		/// </summary>
		internal static string ShapeName => "GeoIPOverrideListEntry";
		/// <summary>
		/// The names come from nameof, so renaming a property changes what this yields. The
		/// iterator runs lazily, each time the result is enumerated.
		/// </summary>
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(ID);
			yield return nameof(ListID);
			yield return nameof(IP);
			yield return nameof(CountryCode);
			yield return nameof(Description);
		}

		/// <summary>
		/// Returns the same value as ShapeKeySelector, as an instance property rather than a
		/// delegate.
		/// </summary>
		public Guid ShapeKey => ID;


		/// <summary>
		/// The as-cast gives null for a null argument or for an object of another type. The pattern
		/// test then fails and the method returns false without reaching the typed Equals.
		/// </summary>
		public override bool Equals(object obj) => (obj as GeoIPOverrideListEntry) is GeoIPOverrideListEntry a && Equals(a);

	    /// <summary>
	    /// Checks for null before calling Equals: two nulls are equal, exactly one null is unequal,
	    /// and otherwise the comparison goes to the typed Equals.
	    /// </summary>
	    public static bool operator ==(GeoIPOverrideListEntry a, GeoIPOverrideListEntry b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(GeoIPOverrideListEntry a, GeoIPOverrideListEntry b) => !(a == b);

		/// <summary>
		/// Strings are compared with ==, which is ordinal and case-sensitive, so "us" and "US" as
		/// CountryCode make two entries unequal.
		/// </summary>
		public bool Equals(GeoIPOverrideListEntry other) =>
			this.ID == other.ID &&
			this.ListID == other.ListID &&
			this.IP == other.IP &&
			this.CountryCode == other.CountryCode &&
			this.Description == other.Description;

		public GeoIPOverrideListEntry(Guid iD, Guid? listID, string iP, string countryCode, string description)
		{
			// Stores the arguments exactly as given, with no checks for format or null.
			ID = iD;
			ListID = listID;
			IP = iP;
			CountryCode = countryCode;
			Description = description;
		}

		// The line below allows us to host the references to this module in the core, by passing the getter as
		// a delegate/functor.
		public static Func<GeoIPOverrideListEntry, Guid> ShapeKeySelector { get; } = (sh) => sh.ID;

	}

	/// <summary>
	/// Keyed by the string Identifier. The two dictionaries are stored by reference exactly as they
	/// are passed to the constructor.
	/// </summary>
	public class DetectorInfo: IBlipDataShape, IEquatable<DetectorInfo>, IBlipDataKeyShape<DetectorInfo, string>
	{
		/// <summary>
		/// Identifier
		/// </summary>
		public string Identifier { get; }

		/// <summary>
		/// ExtraFields
		/// </summary>
		public ImmutableDictionary<string, DetectorExtraFieldInfo> ExtraFields { get; }

		/// <summary>
		/// EnumeratedValueGroups
		/// </summary>
		public ImmutableDictionary<string, EnumeratedValueGroup> EnumeratedValueGroups { get; }


		internal static string ShapeName => "DetectorInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Identifier);
			yield return nameof(ExtraFields);
			yield return nameof(EnumeratedValueGroups);
		}

		public string ShapeKey => Identifier;


		public override bool Equals(object obj) => (obj as DetectorInfo) is DetectorInfo a && Equals(a);

	    public static bool operator ==(DetectorInfo a, DetectorInfo b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(DetectorInfo a, DetectorInfo b) => !(a == b);

		/// <summary>
		/// The dictionaries are compared by reference, not by content. Two DetectorInfo objects
		/// built with separate dictionaries that hold equal entries are unequal, unless they share
		/// the same instances. If both dictionaries are null, they compare equal.
		/// </summary>
		public bool Equals(DetectorInfo other) =>
			this.Identifier == other.Identifier &&
			object.ReferenceEquals(this.ExtraFields, other.ExtraFields) &&
			object.ReferenceEquals(this.EnumeratedValueGroups, other.EnumeratedValueGroups);

		public DetectorInfo(string identifier, ImmutableDictionary<string, DetectorExtraFieldInfo> extraFields, ImmutableDictionary<string, EnumeratedValueGroup> enumeratedValueGroups)
		{
			Identifier = identifier;
			ExtraFields = extraFields;
			EnumeratedValueGroups = enumeratedValueGroups;
		}

		// The line below allows us to host the references to this module in the core, by passing the getter as
		// a delegate/functor.
		public static Func<DetectorInfo, string> ShapeKeySelector { get; } = (sh) => sh.Identifier;

	}

	/// <summary>
	/// Keyed by Identifier. EnumeratedValueGroupIdentifier is a plain string, and nothing here
	/// resolves it to an EnumeratedValueGroup.
	/// </summary>
	public class DetectorExtraFieldInfo: IBlipDataShape, IEquatable<DetectorExtraFieldInfo>, IBlipDataKeyShape<DetectorExtraFieldInfo, string>
	{
		/// <summary>
		/// Identifier
		/// </summary>
		public string Identifier { get; }

		/// <summary>
		/// ExtraFieldType
		/// </summary>
		public string ExtraFieldType { get; }

		/// <summary>
		/// SuitableForObservationList
		/// </summary>
		public bool? SuitableForObservationList { get; }

		/// <summary>
		/// FieldCharacteristic
		/// </summary>
		public string FieldCharacteristic { get; }

		/// <summary>
		/// EnumeratedValueGroupIdentifier
		/// </summary>
		public string EnumeratedValueGroupIdentifier { get; }


		internal static string ShapeName => "DetectorExtraFieldInfo";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Identifier);
			yield return nameof(ExtraFieldType);
			yield return nameof(SuitableForObservationList);
			yield return nameof(FieldCharacteristic);
			yield return nameof(EnumeratedValueGroupIdentifier);
		}

		public string ShapeKey => Identifier;


		public override bool Equals(object obj) => (obj as DetectorExtraFieldInfo) is DetectorExtraFieldInfo a && Equals(a);

	    public static bool operator ==(DetectorExtraFieldInfo a, DetectorExtraFieldInfo b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(DetectorExtraFieldInfo a, DetectorExtraFieldInfo b) => !(a == b);

		/// <summary>
		/// SuitableForObservationList is a nullable bool, so the lifted == treats null, true and
		/// false as three distinct values. For example, null against false gives unequal.
		/// </summary>
		public bool Equals(DetectorExtraFieldInfo other) =>
			this.Identifier == other.Identifier &&
			this.ExtraFieldType == other.ExtraFieldType &&
			this.SuitableForObservationList == other.SuitableForObservationList &&
			this.FieldCharacteristic == other.FieldCharacteristic &&
			this.EnumeratedValueGroupIdentifier == other.EnumeratedValueGroupIdentifier;

		public DetectorExtraFieldInfo(string identifier, string extraFieldType, bool? suitableForObservationList, string fieldCharacteristic, string enumeratedValueGroupIdentifier)
		{
			Identifier = identifier;
			ExtraFieldType = extraFieldType;
			SuitableForObservationList = suitableForObservationList;
			FieldCharacteristic = fieldCharacteristic;
			EnumeratedValueGroupIdentifier = enumeratedValueGroupIdentifier;
		}

		// The line below allows us to host the references to this module in the core, by passing the getter as
		// a delegate/functor.
		public static Func<DetectorExtraFieldInfo, string> ShapeKeySelector { get; } = (sh) => sh.Identifier;

	}

	/// <summary>
	/// Keyed by Identifier. In Equals, the ReferenceEquals test covers the shared-instance case and
	/// the case where both Values are null. If only one side is null, the comparison is false. Once
	/// the counts match, every key on this side must be found in the other dictionary with an equal
	/// value, so the two key sets are the same. For example, {"a": ("x","1")} and a separate {"a":
	/// ("x","1")} give equal groups. Key lookup uses the other dictionary's key comparer.
	/// </summary>
	public class EnumeratedValueGroup: IBlipDataShape, IEquatable<EnumeratedValueGroup>, IBlipDataKeyShape<EnumeratedValueGroup, string>
	{
		/// <summary>
		/// Identifier
		/// </summary>
		public string Identifier { get; }

		/// <summary>
		/// Values
		/// </summary>
		public ImmutableDictionary<string, EnumeratedValue> Values { get; }


		internal static string ShapeName => "EnumeratedValueGroup";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Identifier);
			yield return nameof(Values);
		}

		public string ShapeKey => Identifier;


		public override bool Equals(object obj) => (obj as EnumeratedValueGroup) is EnumeratedValueGroup a && Equals(a);

	    public static bool operator ==(EnumeratedValueGroup a, EnumeratedValueGroup b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(EnumeratedValueGroup a, EnumeratedValueGroup b) => !(a == b);

		/// <summary>
		/// Values is compared by content, so equal contents in distinct ImmutableDictionary
		/// instances make the groups equal.
		/// </summary>
		public bool Equals(EnumeratedValueGroup other) =>
			this.Identifier == other.Identifier &&
			(object.ReferenceEquals(this.Values, other.Values) || (this.Values != null && other.Values != null && this.Values.Count == other.Values.Count &&
				this.Values.All(kv => other.Values.TryGetValue(kv.Key, out var v) && EqualityComparer<EnumeratedValue>.Default.Equals(kv.Value, v))));

		public EnumeratedValueGroup(string identifier, ImmutableDictionary<string, EnumeratedValue> values)
		{
			Identifier = identifier;
			Values = values;
		}

		// The line below allows us to host the references to this module in the core, by passing the getter as
		// a delegate/functor.
		public static Func<EnumeratedValueGroup, string> ShapeKeySelector { get; } = (sh) => sh.Identifier;

	}

	/// <summary>
	/// Keyed by Value. Order is held as a string, so it is compared as text and not as a number.
	/// For example, "10" and "010" are different orders.
	/// </summary>
	public class EnumeratedValue: IBlipDataShape, IEquatable<EnumeratedValue>, IBlipDataKeyShape<EnumeratedValue, string>
	{
		/// <summary>
		/// Value
		/// </summary>
		public string Value { get; }

		/// <summary>
		/// Order
		/// </summary>
		public string Order { get; }


		internal static string ShapeName => "EnumeratedValue";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Value);
			yield return nameof(Order);
		}

		/// <summary>
		/// The key is Value itself, so Values that differ only in Order share a key.
		/// </summary>
		public string ShapeKey => Value;


		public override bool Equals(object obj) => (obj as EnumeratedValue) is EnumeratedValue a && Equals(a);

	    public static bool operator ==(EnumeratedValue a, EnumeratedValue b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(EnumeratedValue a, EnumeratedValue b) => !(a == b);

		public bool Equals(EnumeratedValue other) =>
			this.Value == other.Value &&
			this.Order == other.Order;

		/// <summary>
		/// Both strings are stored unchecked, and either one can be null.
		/// </summary>
		public EnumeratedValue(string value, string order)
		{
			Value = value;
			Order = order;
		}

		// The line below allows us to host the references to this module in the core, by passing the getter as
		// a delegate/functor.
		public static Func<EnumeratedValue, string> ShapeKeySelector { get; } = (sh) => sh.Value;

	}

	/// <summary>
	/// This shape has no key and does not implement the keyed-shape interface, so it has no
	/// ShapeKey or ShapeKeySelector.
	/// </summary>
	public class MaxMindSettings: IBlipDataShape, IEquatable<MaxMindSettings>
	{
		/// <summary>
		/// AccountID
		/// </summary>
		public string AccountID { get; }


		internal static string ShapeName => "MaxMindSettings";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(AccountID);
		}


		public override bool Equals(object obj) => (obj as MaxMindSettings) is MaxMindSettings a && Equals(a);

	    public static bool operator ==(MaxMindSettings a, MaxMindSettings b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(MaxMindSettings a, MaxMindSettings b) => !(a == b);

		/// <summary>
		/// The only property, AccountID, decides equality, and its strings are compared ordinally.
		/// </summary>
		public bool Equals(MaxMindSettings other) =>
			this.AccountID == other.AccountID;

		/// <summary>
		/// Returns an instance whose AccountID is null. Two blank slates compare equal with ==,
		/// even though they are separate objects.
		/// </summary>
		public static MaxMindSettings CreateBlankSlate()
		{
			return new MaxMindSettings(null);
		}

		public MaxMindSettings(string accountID)
		{
			AccountID = accountID;
		}

	}

	/// <summary>
	/// An unkeyed shape with two nullable settings. A null value stays distinct from false or 0 in
	/// every comparison.
	/// </summary>
	public class DetectorSettings: IBlipDataShape, IEquatable<DetectorSettings>
	{
		/// <summary>
		/// RDPSpecialDetectorEnabled
		/// </summary>
		public bool? RDPSpecialDetectorEnabled { get; }

		/// <summary>
		/// RDPSpecialDetectorRDPPort
		/// </summary>
		public long? RDPSpecialDetectorRDPPort { get; }


		internal static string ShapeName => "DetectorSettings";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(RDPSpecialDetectorEnabled);
			yield return nameof(RDPSpecialDetectorRDPPort);
		}


		public override bool Equals(object obj) => (obj as DetectorSettings) is DetectorSettings a && Equals(a);

	    public static bool operator ==(DetectorSettings a, DetectorSettings b) => (!(a is null) ? (!(b is null) ? a.Equals(b) : false) : (b is null));
		public static bool operator !=(DetectorSettings a, DetectorSettings b) => !(a == b);

		/// <summary>
		/// Both properties are compared with lifted ==. A null flag differs from false, and a null
		/// port differs from any number.
		/// </summary>
		public bool Equals(DetectorSettings other) =>
			this.RDPSpecialDetectorEnabled == other.RDPSpecialDetectorEnabled &&
			this.RDPSpecialDetectorRDPPort == other.RDPSpecialDetectorRDPPort;

		/// <summary>
		/// Both properties are null, so the result equals any other DetectorSettings whose two
		/// properties are both unset.
		/// </summary>
		public static DetectorSettings CreateBlankSlate()
		{
			return new DetectorSettings(null, null);
		}

		/// <summary>
		/// Stores the values as given. The port is not range-checked, so any long value, including
		/// a negative one, is kept.
		/// </summary>
		public DetectorSettings(bool? rDPSpecialDetectorEnabled, long? rDPSpecialDetectorRDPPort)
		{
			RDPSpecialDetectorEnabled = rDPSpecialDetectorEnabled;
			RDPSpecialDetectorRDPPort = rDPSpecialDetectorRDPPort;
		}

	}
}
