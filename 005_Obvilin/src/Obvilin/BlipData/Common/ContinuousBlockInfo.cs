/*
 * Holds an immutable record keyed by its Range string, with a nullable ID and end time, a debug
 * string and two byte arrays. ShapeKeySelector and ShapeKey both return Range, ShapeName supplies
 * "continuous_block_info", and EnumerateSubItems lists the six property names in constructor
 * order. Equality checks the scalar properties with the built-in operators and the two arrays with
 * the private BytesEqual helper. The == and != operators reuse that check once null operands are
 * handled.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    
    public class ContinuousBlockInfo : ShapeBase, IEquatable<ContinuousBlockInfo>, IShape<ContinuousBlockInfo, string>, IKeyed<string>, INamedShape
    {
        /// <summary>
        /// The byte arrays are stored as the references passed in, so later changes the caller
        /// makes to those arrays show through the properties and change equality results.
        /// </summary>
        public ContinuousBlockInfo(string range, long? continuousID, DateTime? endTimestamp, string debug, byte[] blockConditions, byte[] blockConditionExtraInfos)
        {
            Range = range;
            ContinuousID = continuousID;
            EndTimestamp = endTimestamp;
            Debug = debug;
            BlockConditions = blockConditions;
            BlockConditionExtraInfos = blockConditionExtraInfos;
        }
        
        public static Func<ContinuousBlockInfo, string> ShapeKeySelector { get; } = (ContinuousBlockInfo sh) => sh.Range;
        public string Range { get; }
        public long? ContinuousID { get; }
        public DateTime? EndTimestamp { get; }
        public string Debug { get; }
        public byte[] BlockConditions { get; }
        public byte[] BlockConditionExtraInfos { get; }
        public string ShapeKey => Range;
        internal static string ShapeName { get; } = "continuous_block_info";
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "Range";
            yield return "ContinuousID";
            yield return "EndTimestamp";
            yield return "Debug";
            yield return "BlockConditions";
            yield return "BlockConditionExtraInfos";
        }
        
        public override bool Equals(object obj)
        {
            var otherShape = obj as ContinuousBlockInfo;
            
            if (otherShape is null)
                return false;
            
            return Equals(otherShape);
        }
        
        /// <summary>
        /// Two nulls are equal, one null is unequal, and two instances defer to Equals, so array
        /// contents decide the result there too.
        /// </summary>
        public static bool operator ==(ContinuousBlockInfo a, ContinuousBlockInfo b)
        {
            if (!(a is null) && !(b is null))
                return a.Equals(b);
            
            if (a is null)
                return b is null;
            
            return false;
        }
        
        public static bool operator !=(ContinuousBlockInfo a, ContinuousBlockInfo b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// The arrays are compared by content, not by reference, so two instances built from
        /// separate arrays holding the same bytes are equal.
        /// </summary>
        public bool Equals(ContinuousBlockInfo other)
        {
            if (Range != other.Range)
                return false;
            if (ContinuousID != other.ContinuousID)
                return false;
            if (EndTimestamp != other.EndTimestamp)
                return false;
            if (Debug != other.Debug)
                return false;
            if (!BytesEqual(BlockConditions, other.BlockConditions))
                return false;
            if (!BytesEqual(BlockConditionExtraInfos, other.BlockConditionExtraInfos))
                return false;
            
            
            return true;
        }
        
        /// <summary>
        /// The same reference, including both null, returns true; exactly one null or a length
        /// mismatch returns false; otherwise bytes are compared in order and the first difference
        /// ends the loop, so {1,2} against {1,3} fails at index 1.
        /// </summary>
        private static bool BytesEqual(byte[] a, byte[] b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
        
    }
}
