/*
 * Describes one initialization error as an immutable value keyed by ErrorInstanceID, with value
 * equality over its ID, code and readable description.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common {
	public class InitializationError : IBlipDataShape, IEquatable<InitializationError>, IBlipDataKeyShape<InitializationError, string> {

       internal static string ShapeName => "InitializationError";
        internal static IEnumerable<string> EnumerateSubItems() {
			yield return nameof(ErrorInstanceID);
			yield return nameof(ErrorCode);
			yield return nameof(ReadableDescription);
		}

        /// <summary>
        /// The key is ErrorInstanceID alone, so errors with the same code but different instance
        /// IDs get separate keys, while equal IDs collide whatever their code or text.
        /// </summary>
        public static Func<InitializationError, string> ShapeKeySelector { get; } = sh => sh.ErrorInstanceID;
        public string ShapeKey => ErrorInstanceID;


        public override bool Equals(object obj) {
            if (obj is InitializationError other) {
                return Equals(other);
            } else {
                return false;
            }
        }

        /// <summary>
        /// Nulls are handled before delegating, so comparing against null never calls Equals.
        /// </summary>
        public static bool operator ==(InitializationError a, InitializationError b) {
            if (a is InitializationError aInst && b is InitializationError bInst) {
                return aInst.Equals(bInst);
            } else {
                return a is null && b is null;
            }
        }

        public static bool operator !=(InitializationError a, InitializationError b) => !(a == b);

        public bool Equals(InitializationError other) {
            // Strings compare by content with ordinal ==, so a difference in case or whitespace
            // makes two errors unequal.
            return ErrorInstanceID == other.ErrorInstanceID
                && ErrorCode == other.ErrorCode
                && ReadableDescription == other.ReadableDescription;
        }

        // The class
        // ---------
        
        public InitializationError(string errorInstanceID, string errorCode, string readableDescription) {
            ErrorInstanceID = errorInstanceID;
            ErrorCode = errorCode;
            ReadableDescription = readableDescription;
        }

        public string ErrorInstanceID { get; }
        public string ErrorCode { get; }
        public string ReadableDescription { get; }

    }

}
