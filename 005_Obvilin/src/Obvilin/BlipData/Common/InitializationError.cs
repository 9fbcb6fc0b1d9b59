/*
 * Immutable record of one initialization failure, holding an instance ID, an error code and
 * readable text, all as strings. The instance ID is the key, so two errors with the same code stay
 * distinct when their instance IDs differ. Equality compares all three strings ordinally.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class InitializationError : ShapeBase, IEquatable<InitializationError>, IShape<InitializationError, string>, IKeyed<string>, INamedShape
    {
        public InitializationError(string errorInstanceID, string errorCode, string readableDescription)
        {
            ErrorInstanceID = errorInstanceID;
            ErrorCode = errorCode;
            ReadableDescription = readableDescription;
        }

        /// <summary>
        /// The selector and ShapeKey both read ErrorInstanceID and must stay in step.
        /// </summary>
        public static Func<InitializationError, string> ShapeKeySelector { get; } = (sh) => sh.ErrorInstanceID;
        public string ErrorInstanceID { get; }
        public string ErrorCode { get; }
        public string ReadableDescription { get; }
        public string ShapeKey => ErrorInstanceID;
        internal static string ShapeName => "InitializationError";

        /// <summary>
        /// Names are yielded in constructor order, key first.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "ErrorInstanceID";
            yield return "ErrorCode";
            yield return "ReadableDescription";
        }

        public override bool Equals(object obj)
        {
            if (obj is InitializationError other)
                return this.Equals(other);
            return false;
        }

        public static bool operator ==(InitializationError a, InitializationError b)
        {
            // null == null is true, null against an instance is false, and only two non-null
            // operands reach Equals.
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            if ((object)a == null)
                return (object)b == null;
            return false;
        }

        public static bool operator !=(InitializationError a, InitializationError b)
        {
            return !(a == b);
        }

        public bool Equals(InitializationError other)
        {
            // Two errors that differ only in ReadableDescription, such as different wording for
            // the same code and ID, are still unequal.
            return ErrorInstanceID == other.ErrorInstanceID && ErrorCode == other.ErrorCode && ReadableDescription == other.ReadableDescription;
        }
    }
}
