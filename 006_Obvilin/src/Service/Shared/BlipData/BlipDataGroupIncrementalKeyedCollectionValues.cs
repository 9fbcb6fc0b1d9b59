/*
 * Turns recorded keyed-collection changes, which either remove keys or set objects with an
 * optional remove-all-others flag, into either a rebuilt dictionary or a list of BlipKeyChange
 * entries. The values object answers only the two keyed-collection methods, and each hands back a
 * source that implements just one half of the source interface.
 * ShapeKeyedCollectionSourceReplacement implements GetValue and replays the changes over a given
 * base dictionary. ShapeKeyedCollectionSourceIncremental implements GetIncrementalChanges and only
 * translates the changes. Both materialize keys through BlipDataValueMaterializer, form shapes
 * through the type returned by BlipDataContext.Lookup, and return null when that lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Implements IBlipDataGroupPropertyVisitorDispatcherModelValues that applies IncrementalChangeKeyedCollectionChangesItem.
    /// </summary>
    internal class BlipDataGroupIncrementalKeyedCollectionValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
    {
        /// <summary>
        /// The one change set shared by every source this object creates.
        /// </summary>
        private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
        private readonly Type _shapeType;
        private readonly BlipDataContext _context;

        public BlipDataGroupIncrementalKeyedCollectionValues(BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp, Type shapeType, BlipDataContext context)
        {
            _changeProp = changeProp;
            _shapeType = shapeType;
            _context = context;
        }

        public ILensModificationBoolSource GetBoolSource(string name)
        {
            // Only keyed-collection changes are carried, so every other getter, including the
            // plain keyed one, throws NotSupportedException.
            throw new NotSupportedException();
        }

        public ILensModificationBytesSource GetBytesSource(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationGuidSource GetGuidSource(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationStringSource GetStringSource(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationLongSource GetLongSource(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name)
        {
            throw new NotSupportedException();
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> ApplyIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>(ImmutableDictionary<TKey, TShape> baseValue, string name)
        {
            // Used when the lens cannot take incremental updates: the changes are replayed over
            // baseValue, and the name argument is not read.
            return new ShapeKeyedCollectionSourceReplacement<TShape, TKey>(baseValue, this._shapeType, this._changeProp, this._context);
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>()
        {
            // No base value is needed here, because this source only translates the changes and
            // leaves applying them to the lens.
            return new ShapeKeyedCollectionSourceIncremental<TShape, TKey>(this._shapeType, this._changeProp, this._context);
        }

        /// <summary>
        /// Produces the full resulting dictionary; GetIncrementalChanges is not available on this
        /// source.
        /// </summary>
        private class ShapeKeyedCollectionSourceReplacement<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
        {
            private readonly ImmutableDictionary<TKey, TShape> _baseValue;
            private readonly Type _shapeType;
            private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
            private readonly BlipDataContext _context;

            public ShapeKeyedCollectionSourceReplacement(ImmutableDictionary<TKey, TShape> baseValue, Type shapeType, BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp, BlipDataContext context)
            {
                this._baseValue = baseValue;
                this._shapeType = shapeType;
                this._changeProp = changeProp;
                this._context = context;
            }

            public ImmutableDictionary<TKey, TShape>? GetValue()
            {
                // A null base is treated as an empty dictionary.
                var value = this._baseValue ?? ImmutableDictionary<TKey, TShape>.Empty;

                // If the context has no entry for the shape type, the result is null and no change
                // is applied.
                var shapeType = this._context.Lookup(this._shapeType);
                if (shapeType == null)
                    return null;

                ImmutableDictionary<TKey, TShape>.Builder valueBuilder;

                // When the only change is a set with no objects, no builder is made: with
                // RemoveAllOthers the result is the base cleared, otherwise the base is returned
                // unchanged.
                if (this._changeProp.Changes.Count == 1 && this._changeProp.Changes[0] is BlipDataIncrementalKeyedCollectionChangeSet onechangeset && onechangeset.Objects.Count == 0)
                {
                    // Set empty collection, or remove all
                    if (onechangeset.RemoveAllOthers)
                        return value.Clear();
                    else
                        return value;
                }
                else
                {
                    valueBuilder = value.ToBuilder();
                }

                foreach (var change in this._changeProp.Changes)
                {
                    switch (change)
                    {
                        case BlipDataIncrementalKeyedCollectionChangeRemove changeRemove:
                            if (changeRemove.Keys.Count > 0) {
                                // Each wire key is materialized through the context and cast to
                                // TKey, and the cast throws InvalidCastException if the value is
                                // of another type; keys that are not present are skipped by
                                // RemoveRange.
                                valueBuilder.RemoveRange(changeRemove.Keys.Select(m => (TKey)BlipDataValueMaterializer.GetValue(m, this._context)!));
                            }
                            break;
                        case BlipDataIncrementalKeyedCollectionChangeSet changeSet:
                            // RemoveAllOthers empties the builder before the objects are written,
                            // so the set's objects become the whole content: base {1:a, 2:b} with
                            // set {2:c} gives {2:c}, while without the flag it gives {1:a, 2:c}.
                            if (changeSet.RemoveAllOthers)
                            {
                                valueBuilder.Clear();
                            }

                            if (changeSet.Objects.Count > 0)
                            {
                                // Indexer assignment overwrites a key that is already present,
                                // so a set here adds new keys and replaces existing ones.
                                foreach (var kvp in changeSet.Objects)
                                {
                                    var key = (TKey)BlipDataValueMaterializer.GetValue(kvp.Key, this._context)!;
                                    var shape = shapeType.FormType<TShape>(kvp.Value);
                                    valueBuilder[key] = shape;
                                }
                            }
                            break;
                        default:
                            // An unknown change kind aborts the replay, so no partial dictionary
                            // is returned.
                            throw new ArgumentOutOfRangeException(nameof(change));
                    }
                }

                return valueBuilder.ToImmutable();
            }

            public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
            {
                // This source only produces full values; incremental consumers get
                // ShapeKeyedCollectionSourceIncremental instead.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Translates the wire changes into BlipKeyChange entries that a lens supporting
        /// incremental updates applies to its own state.
        /// </summary>
        private class ShapeKeyedCollectionSourceIncremental<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
        {
            private readonly Type _shapeType;
            private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
            private readonly BlipDataContext _context;

            public ShapeKeyedCollectionSourceIncremental(Type shapeType, BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp, BlipDataContext context)
            {
                this._shapeType = shapeType;
                this._changeProp = changeProp;
                this._context = context;
            }

            public ImmutableDictionary<TKey, TShape>? GetValue()
            {
                // No base dictionary is held, so a full value cannot be produced here.
                throw new NotSupportedException();
            }

            public IReadOnlyList<BlipKeyChange<TKey, TShape>>? GetIncrementalChanges()
            {
                // The capacity is the number of wire changes, which is an upper bound because
                // empty removes and non-clearing empty sets add no entry.
                var changes = new List<BlipKeyChange<TKey, TShape>>(this._changeProp.Changes.Count);

                var shapeType = this._context.Lookup(this._shapeType);
                if (shapeType == null)
                    return null;

                foreach (var change in this._changeProp.Changes)
                {
                    switch (change)
                    {
                        case BlipDataIncrementalKeyedCollectionChangeRemove changeRemove:
                            if (changeRemove.Keys.Count > 0)
                            {
                                // Keys go into a hash set, so duplicate wire keys collapse into
                                // one.
                                changes.Add(new BlipKeyChangeRemove<TKey, TShape>(ImmutableHashSet.CreateRange(changeRemove.Keys.Select(m => (TKey)BlipDataValueMaterializer.GetValue(m, this._context)!))));
                            }
                            break;
                        case BlipDataIncrementalKeyedCollectionChangeSet changeSet:
                            // A clearing set becomes a replace entry when it has objects, or the
                            // remove-all entry when it has none.
                            if (changeSet.RemoveAllOthers)
                            {
                                if (changeSet.Objects.Count > 0)
                                {
                                    // ToDictionary throws ArgumentException if two wire keys
                                    // materialize to the same TKey.
                                    changes.Add(new BlipKeyChangeReplace<TKey, TShape>(changeSet.Objects.Select(kvp =>
                                    {
                                        var key = (TKey)BlipDataValueMaterializer.GetValue(kvp.Key, this._context)!;
                                        var shape = shapeType.FormType<TShape>(kvp.Value);
                                        return new KeyValuePair<TKey, TShape>(key, shape);
                                    }).ToDictionary(k => k.Key, k => k.Value)));
                                }
                                else
                                {
                                    // The shared remove-all instance is used rather than a new
                                    // object for each change.
                                    changes.Add(BlipKeyChangeRemoveAll<TKey, TShape>.Instance);
                                }
                            }
                            else
                            {
                                // A non-clearing set with no objects changes nothing and yields no
                                // entry.
                                if (changeSet.Objects.Count > 0)
                                {
                                    changes.Add(new BlipKeyChangeSet<TKey, TShape>(changeSet.Objects.Select(kvp =>
                                    {
                                        var key = (TKey)BlipDataValueMaterializer.GetValue(kvp.Key, this._context)!;
                                        var shape = shapeType.FormType<TShape>(kvp.Value);
                                        return new KeyValuePair<TKey, TShape>(key, shape);
                                    }).ToDictionary(k => k.Key, k => k.Value)));
                                }
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(change));
                    }
                }

                // The entries keep the order of the wire changes, which the lens must apply in
                // sequence for clears and sets to combine correctly.
                return changes;
            }
        }
    }
}
