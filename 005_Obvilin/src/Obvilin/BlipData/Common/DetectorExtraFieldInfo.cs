/*
 * Holds an immutable description of one extra field, keyed by its Identifier string. Alongside the
 * key it keeps a type string, a nullable flag, a characteristic string and the identifier of an
 * enumerated value group. ShapeKeySelector and ShapeKey both return Identifier, ShapeName supplies
 * "detector_extra_field_info", and EnumerateSubItems names the five properties in constructor
 * order. Equals compares all five by value, and the == and != operators reuse it.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    
    public class DetectorExtraFieldInfo : ShapeBase, IEquatable<DetectorExtraFieldInfo>, IShape<DetectorExtraFieldInfo, string>, IKeyed<string>, INamedShape
    {
        /// <summary>
        /// No argument is validated, so a null identifier is stored and becomes a null ShapeKey.
        /// </summary>
        public DetectorExtraFieldInfo(string identifier, string extraFieldType, bool? suitableForObservationList, string fieldCharacteristic, string enumeratedValueGroupIdentifier)
        {
            Identifier = identifier;
            ExtraFieldType = extraFieldType;
            SuitableForObservationList = suitableForObservationList;
            FieldCharacteristic = fieldCharacteristic;
            EnumeratedValueGroupIdentifier = enumeratedValueGroupIdentifier;
        }
        
        /// <summary>
        /// Gives the same key as ShapeKey without needing an instance.
        /// </summary>
        public static Func<DetectorExtraFieldInfo, string> ShapeKeySelector { get; } = (DetectorExtraFieldInfo sh) => sh.Identifier;
        public string Identifier { get; }
        public string ExtraFieldType { get; }
        public bool? SuitableForObservationList { get; }
        public string FieldCharacteristic { get; }
        public string EnumeratedValueGroupIdentifier { get; }
        public string ShapeKey => Identifier;
        internal static string ShapeName { get; } = "detector_extra_field_info";
        /// <summary>
        /// Yields the five property names lazily, in the same order as the constructor parameters.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "Identifier";
            yield return "ExtraFieldType";
            yield return "SuitableForObservationList";
            yield return "FieldCharacteristic";
            yield return "EnumeratedValueGroupIdentifier";
        }
        
        public override bool Equals(object obj)
        {
            var otherShape = obj as DetectorExtraFieldInfo;
            
            if (otherShape is null)
                return false;
            
            return Equals(otherShape);
        }
        
        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise the result comes from
        /// Equals.
        /// </summary>
        public static bool operator ==(DetectorExtraFieldInfo a, DetectorExtraFieldInfo b)
        {
            if (!(a is null) && !(b is null))
                return a.Equals(b);
            
            if (a is null)
                return b is null;
            
            return false;
        }
        
        public static bool operator !=(DetectorExtraFieldInfo a, DetectorExtraFieldInfo b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// SuitableForObservationList has three states, so null differs from both true and false;
        /// strings compare by ordinal content.
        /// </summary>
        public bool Equals(DetectorExtraFieldInfo other)
        {
            if (Identifier != other.Identifier)
                return false;
            if (ExtraFieldType != other.ExtraFieldType)
                return false;
            if (SuitableForObservationList != other.SuitableForObservationList)
                return false;
            if (FieldCharacteristic != other.FieldCharacteristic)
                return false;
            if (EnumeratedValueGroupIdentifier != other.EnumeratedValueGroupIdentifier)
                return false;
            
            
            return true;
        }
        
    }
}
