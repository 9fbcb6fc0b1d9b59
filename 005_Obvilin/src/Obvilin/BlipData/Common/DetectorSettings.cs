/*
 * Holds two optional settings values, an enabled flag and a port number, in an immutable record
 * with no key. ShapeName supplies "service_settings" and EnumerateSubItems names both properties.
 * Equality compares both values, the == and != operators reuse it, and CreateBlankSlate builds the
 * all-null instance.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    
    public class DetectorSettings : ShapeBase, IEquatable<DetectorSettings>
    {
        /// <summary>
        /// Either argument may be null, and the port is stored with no range check, so negative or
        /// very large values are accepted.
        /// </summary>
        public DetectorSettings(bool? rDPSpecialDetectorEnabled, long? rDPSpecialDetectorRDPPort)
        {
            RDPSpecialDetectorEnabled = rDPSpecialDetectorEnabled;
            RDPSpecialDetectorRDPPort = rDPSpecialDetectorRDPPort;
        }
        
        public bool? RDPSpecialDetectorEnabled { get; }
        public long? RDPSpecialDetectorRDPPort { get; }
        internal static string ShapeName { get; } = "service_settings";
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "RDPSpecialDetectorEnabled";
            yield return "RDPSpecialDetectorRDPPort";
        }
        
        public override bool Equals(object obj)
        {
            var otherShape = obj as DetectorSettings;
            
            if (otherShape is null)
                return false;
            
            return Equals(otherShape);
        }
        
        /// <summary>
        /// Two nulls are equal, one null is unequal, and two instances defer to Equals.
        /// </summary>
        public static bool operator ==(DetectorSettings a, DetectorSettings b)
        {
            if (!(a is null) && !(b is null))
                return a.Equals(b);
            
            if (a is null)
                return b is null;
            
            return false;
        }
        
        public static bool operator !=(DetectorSettings a, DetectorSettings b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// For each value null equals only null, so a blank slate equals another blank slate but
        /// not an instance whose RDPSpecialDetectorEnabled is false.
        /// </summary>
        public bool Equals(DetectorSettings other)
        {
            if (RDPSpecialDetectorEnabled != other.RDPSpecialDetectorEnabled)
                return false;
            if (RDPSpecialDetectorRDPPort != other.RDPSpecialDetectorRDPPort)
                return false;
            
            
            return true;
        }
        
        /// <summary>
        /// Builds an instance with both values null, the same as calling the constructor with two
        /// nulls.
        /// </summary>
        public static DetectorSettings CreateBlankSlate()
        {
            return new DetectorSettings(
                default(bool?),
                default(long?)
            );
        }
    }
}
