/*
 * Represents one translated text entry, identified by a numeric KeyID and described by language,
 * domain, purpose, item, key and text strings. It has the same value equality as the other shapes
 * here. It also exposes KeyID through a static selector delegate and a ShapeKey property, so
 * collections keyed by long can index it. Equality still compares all seven fields, so two entries
 * with the same KeyID but different Text share a key yet are not equal.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;

    public class TranslationString : ShapeBase, IEquatable<TranslationString>, IShape<TranslationString, long>, IKeyed<long>, INamedShape
    {	
        /// <summary>
        /// Created once for the type, so every read of ShapeKeySelector returns the same delegate
        /// instance rather than building a new lambda.
        /// </summary>
        private static readonly Func<TranslationString, long> shapeKeySelector = sh => sh.KeyID;

        public TranslationString(
            long keyID,
            string language,
            string domain,
            string purpose,
            string item,
            string key,
            string text)
        {	
            KeyID = keyID;
            Language = language;
            Domain = domain;
            Purpose = purpose;
            Item = item;
            Key = key;
            Text = text;
        }

        public static Func<TranslationString, long> ShapeKeySelector => shapeKeySelector;

        /// <summary>
        /// Gives the same value the selector produces, for callers that hold an instance rather
        /// than working from the type.
        /// </summary>
        public long ShapeKey => KeyID;

        // Create some methods that allow comparisons as well as some factory methods.
        internal static string ShapeName => "TranslationString";

        /// <summary>
        /// Yields all seven property names in declaration order, with KeyID first.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "KeyID";
            yield return "Language";
            yield return "Domain";
            yield return "Purpose";
            yield return "Item";
            yield return "Key";
            yield return "Text";
        }

        public long KeyID { get; }

        public string Language { get; }

        public string Domain { get; }

        public string Purpose { get; }

        public string Item { get; }

        public string Key { get; }

        public string Text { get; }

        public override bool Equals(object obj)
        {
            var asCorrectType = obj as TranslationString;

            if (asCorrectType is null)
            {
                return false;
            }

            return this.Equals(asCorrectType);
        }

        public static bool operator ==(
            TranslationString a,
            TranslationString b)
        {
            if (a is TranslationString aCorrectType &&
                b is TranslationString bCorrectType)
            {
                return aCorrectType.Equals(bCorrectType);
            }

            return (a is null) && (b is null);
        }

        public static bool operator !=(
            TranslationString a,
            TranslationString b)
        {
            return !(a == b);
        }

        public bool Equals(TranslationString other)
        {
            // KeyID, a plain long, is checked first, and the && chain stops at the first mismatch,
            // so the string fields are compared only while the earlier fields match.
            return 
                this.KeyID == other.KeyID &&
                this.Language == other.Language &&
                this.Domain == other.Domain &&
                this.Purpose == other.Purpose &&
                this.Item == other.Item &&
                this.Key == other.Key &&
                this.Text == other.Text;
        }
    }
}
