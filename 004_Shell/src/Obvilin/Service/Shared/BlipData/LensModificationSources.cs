/*
 * Supplies new values for lens properties, with one interface per value kind; each matches the
 * parameter of the corresponding lens's SetCurrentValue. Value-type kinds return nullable values,
 * collections are immutable, and the keyed collection source can also list incremental key
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData;

public interface ILensModificationBoolSource
{
    bool? GetValue();
}

public interface ILensModificationBytesSource
{
    byte[] GetValue();
}

public interface ILensModificationDateTimeUTCSource
{
    DateTime? GetValue();
}

public interface ILensModificationGuidSource
{
    Guid? GetValue();
}

public interface ILensModificationLongSource
{
    long? GetValue();
}

public interface ILensModificationStringSource
{
    string GetValue();
}

public interface ILensModificationShapeSource<TShape>
{
    TShape GetValue();
}

public interface ILensModificationShapeCollectionSource<TShape>
{
    ImmutableList<TShape> GetValue();
}

public interface ILensModificationShapeKeyedCollectionSource<TShape, TKey>
{
    ImmutableDictionary<TKey, TShape> GetValue();

    /// <summary>
    /// Pairs with the keyed collection lens's UpdateIncrementallyUpdatableValue, which accepts this
    /// same source type.
    /// </summary>
    IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges();
}
