/*
 * Holds an immutable record keyed by Identifier that carries two string-keyed dictionaries, one of
 * extra field records and one of enumerated value groups. ShapeKeySelector and ShapeKey return
 * Identifier, ShapeName supplies "detector_info", and EnumerateSubItems names the three properties
 * in constructor order. Equality and the == and != operators follow the same pattern as the other
 * records here.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    
    public class DetectorInfo : ShapeBase, IEquatable<DetectorInfo>, IShape<DetectorInfo, string>, IKeyed<string>, INamedShape
    {
        /// <summary>
        /// Both dictionaries are stored as given; being immutable, their entries cannot change
        /// through these references after construction.
        /// </summary>
        public DetectorInfo(string identifier, ImmutableDictionary<string, DetectorExtraFieldInfo> extraFields, ImmutableDictionary<string, EnumeratedValueGroup> enumeratedValueGroups)
        {
            Identifier = identifier;
            ExtraFields = extraFields;
            EnumeratedValueGroups = enumeratedValueGroups;
        }
        
        public static Func<DetectorInfo, string> ShapeKeySelector { get; } = (DetectorInfo sh) => sh.Identifier;
        public string Identifier { get; }
        public ImmutableDictionary<string, DetectorExtraFieldInfo> ExtraFields { get; }
        public ImmutableDictionary<string, EnumeratedValueGroup> EnumeratedValueGroups { get; }
        public string ShapeKey => Identifier;
        internal static string ShapeName { get; } = "detector_info";
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "Identifier";
            yield return "ExtraFields";
            yield return "EnumeratedValueGroups";
        }
        
        public override bool Equals(object obj)
        {
            var otherShape = obj as DetectorInfo;
            
            if (otherShape is null)
                return false;
            
            return Equals(otherShape);
        }
        
        /// <summary>
        /// Two nulls are equal, one null is unequal, and two instances defer to Equals.
        /// </summary>
        public static bool operator ==(DetectorInfo a, DetectorInfo b)
        {
            if (!(a is null) && !(b is null))
                return a.Equals(b);
            
            if (a is null)
                return b is null;
            
            return false;
        }
        
        public static bool operator !=(DetectorInfo a, DetectorInfo b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// ImmutableDictionary does not overload !=, so both dictionary checks compare references.
        /// Two instances whose separate dictionaries hold identical entries are unequal. Instances
        /// that share the same dictionary objects and have a matching Identifier are equal.
        /// </summary>
        public bool Equals(DetectorInfo other)
        {
            if (Identifier != other.Identifier)
                return false;
            if (ExtraFields != other.ExtraFields)
                return false;
            if (EnumeratedValueGroups != other.EnumeratedValueGroups)
                return false;
            
            
            return true;
        }
        
    }
}
