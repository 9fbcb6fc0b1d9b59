/*
 * Lens interfaces for composite properties: a single shape, an immutable list of shapes, and an
 * immutable dictionary of shapes by key. They mirror the scalar lenses. The keyed collection lens
 * adds a SupportIncrementalUpdates flag and an incremental update path.
 */
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData;

public interface ILensPropShapeCollection<TContainingGroup, TShape>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    ImmutableList<TShape> GetCurrentValue();

    void SetCurrentValue(ILensModificationShapeCollectionSource<TShape> source);

    void ResetValue();
}

public interface ILensPropShapeKeyedCollection<TContainingGroup, TShape, TKey>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    ImmutableDictionary<TKey, TShape> GetCurrentValue();

    void SetCurrentValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source);

    bool SupportIncrementalUpdates { get; }

    /// <summary>
    /// Takes the same source type as SetCurrentValue; that source offers GetIncrementalChanges as
    /// well as the full dictionary.
    /// </summary>
    void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source);

    void ResetValue();
}

public interface ILensPropShape<TContainingGroup, TShape>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    TShape GetCurrentValue();

    void SetCurrentValue(ILensModificationShapeSource<TShape> source);

    void ResetValue();
}
