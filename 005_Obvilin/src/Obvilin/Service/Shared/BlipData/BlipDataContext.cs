/*
 * Holds shared state for blip data: a cache of shape type descriptors, reachable both by CLR type
 * and by shape name, and an optional vocabulary of strings with lookups in both directions.
 * Descriptors are created lazily on the first lookup by type, so a lookup by name only finds
 * shapes whose type has already been looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
#nullable enable

    public class BlipDataContext
    {
        /// <summary>
        /// Both dictionaries come from the same list, so an index maps back to the string at that
        /// position, and the string-to-index map matches names ignoring case.
        /// </summary>
        private record VocabularyLookup(IReadOnlyList<string> Vocabulary, Dictionary<int, string> FromIndexToString, Dictionary<string, int> FromStringToIndex);

        private Dictionary<Type, BlipDataShapeType> _shapeTypes = new Dictionary<Type, BlipDataShapeType>();
        private Dictionary<string, BlipDataShapeType> _shapeTypesByName = new Dictionary<string, BlipDataShapeType>();
        private VocabularyLookup? _vocabulary;

        public BlipDataContext(IReadOnlyList<string>? vocabulary)
        {
            ResetVocabulary(vocabulary);
        }

        public IReadOnlyList<string>? Vocabulary => _vocabulary?.Vocabulary;
        /// <summary>
        /// Builds a descriptor on the first request for a type, passing this context to it, then
        /// registers it by type and by its ShapeName. A later type with the same ShapeName replaces
        /// the earlier entry in the name map.
        /// </summary>
        public BlipDataShapeType Lookup(Type type)
        {
            if (_shapeTypes.TryGetValue(type, out var result)) return result;

            result = new BlipDataShapeType(type, this);

            _shapeTypes[type] = result;
            _shapeTypesByName[result.ShapeName] = result;

            return result;
        }
        /// <summary>
        /// Returns null for any name that no lookup by type has registered yet.
        /// </summary>
        public BlipDataShapeType? Lookup(string shapeType)
        {
            if (_shapeTypesByName.TryGetValue(shapeType, out var result))
                return result;

            return null;
        }

        public int? GetVocabularyIndex(string fullName)
        {
            if (_vocabulary is not null && _vocabulary.FromStringToIndex.TryGetValue(fullName, out var index))
                return index;

            return null;
        }

        public string? GetNameFromVocabularyIndex(int idx)
        {
            if (_vocabulary is not null && _vocabulary.FromIndexToString.TryGetValue(idx, out var result))
                return result;

            return null;
        }

        /// <summary>
        /// ToDictionary throws ArgumentException if the list holds strings that are equal ignoring
        /// case, such as "a" and "A". Passing null clears the vocabulary, so both index lookups
        /// then return null.
        /// </summary>
        public void ResetVocabulary(IReadOnlyList<string>? vocabulary)
        {
            if (vocabulary is not null)
            {
                _vocabulary = new VocabularyLookup(
                    vocabulary,
                    vocabulary.Select((str, idx) => (str, idx)).ToDictionary(t => t.idx, t => t.str),
                    vocabulary.Select((str, idx)=>(str, idx)).ToDictionary(t => t.str, t => t.idx, StringComparer.OrdinalIgnoreCase)
                );
            }
            else
            {
                _vocabulary = null;
            }
        }
    }
}
