/*
 * Caches one BlipDataShapeType per CLR type, indexed both by type and by shape name, and holds an
 * optional vocabulary mapping names to list positions and back. Shape types are created and
 * registered only by Lookup(Type), so Lookup(string) finds a name only after its type has been
 * looked up. Name conversion is handed to VocabularyConversion together with this context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData;

public class BlipDataContext
{
    /// <summary>
    /// Keeps the list and both direction maps together so ResetVocabulary swaps them at once; when
    /// built there, both maps are non-null, which the null-forgiving operators below rely on.
    /// </summary>
    private record VocabularyLookup(
        IReadOnlyList<string>? Vocabulary,
        Dictionary<int, string>? FromIndexToString,
        Dictionary<string, int>? FromStringToIndex);
    private VocabularyLookup? _vocabulary = null;

    public IReadOnlyList<string>? Vocabulary => _vocabulary?.Vocabulary;

    private Dictionary<Type, BlipDataShapeType> _shapeTypes = new Dictionary<Type, BlipDataShapeType>();
    private Dictionary<String, BlipDataShapeType> _shapeTypesByName = new Dictionary<string, BlipDataShapeType>();

    public BlipDataContext(IReadOnlyList<string>? vocabulary)
    {
        ResetVocabulary(vocabulary);
    }

    public BlipDataShapeType Lookup(Type type)
    {
        if (_shapeTypes.TryGetValue(type, out var dataType))
        {
            return dataType;
        }

        // Building the shape type reflects over the type once, then it is cached; a later type
        // with the same ShapeName replaces the earlier entry in the name map.
        dataType = new BlipDataShapeType(type, this);
        _shapeTypes[type] = dataType;
        _shapeTypesByName[dataType.ShapeName] = dataType;
        return dataType;
    }

    public BlipDataShapeType? Lookup(String shapeType)
    {
        if (_shapeTypesByName.TryGetValue(shapeType, out var dataType))
        {
            return dataType;
        }

        return null;
    }

    public int? GetVocabularyIndex(string fullName)
    {
        // Null means either no vocabulary is set or the name is absent; matching ignores case.
        if (_vocabulary?.FromStringToIndex!.TryGetValue(fullName, out var idx) ?? false)
        {
            return idx;
        }
        return null;
    }

    public string? GetNameFromVocabularyIndex(int idx)
    {
        if (_vocabulary?.FromIndexToString!.TryGetValue(idx, out var name) ?? false)
        {
            return name;
        }
        return null;
    }

    public string ToVocabularyName(string fullName) => VocabularyConversion.ToVocabularyName(this, fullName);

    public string FromVocabularyName(string name) => VocabularyConversion.FromVocabularyName(this, name);

    public void ResetVocabulary(IReadOnlyList<string>? vocabulary)
    {
        if (vocabulary != null)
        {
            // Positions become indexes, so ["Id","Name"] gives Id→0 and Name→1; two entries equal
            // ignoring case make ToDictionary throw before _vocabulary changes.
            var map = vocabulary
                .Select((str, idx) => (str, idx))
                .ToDictionary(t => t.str, t => t.idx, StringComparer.OrdinalIgnoreCase);

            var mapIdxToString = vocabulary
                .Select((str, idx) => (str, idx))
                .ToDictionary(t => t.idx, t => t.str);

            _vocabulary = new VocabularyLookup(vocabulary, mapIdxToString, map);
        }
        else
        {
            _vocabulary = null;
        }
    }
}
