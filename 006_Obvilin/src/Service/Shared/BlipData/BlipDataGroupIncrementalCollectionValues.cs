/*
 * Replays an ordered list of recorded list changes (add, clear, move, remove, replace) over a base
 * immutable list of shapes. The outer values object answers only
 * ApplyIncrementalChangesShapeCollectionSource. It hands the base list, the shape type, the change
 * set and the context to a ShapeCollectionSource. Nothing is computed until that source's GetValue
 * runs: it finds the shape type through BlipDataContext.Lookup, copies the base into a builder,
 * applies each change in turn and returns the frozen result.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using DynamicData;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Implements IBlipDataGroupPropertyVisitorDispatcherModelValues that applies IncrementalChangeCollectionChangesItem.
    /// </summary>
    internal class BlipDataGroupIncrementalCollectionValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
    {
        /// <summary>
        /// Holds the ordered changes that each ShapeCollectionSource created here replays against
        /// its own base list.
        /// </summary>
        private readonly BlipDataIncrementalChangeCollectionChangesItemProp _changeProp;
        /// <summary>
        /// Runtime type given to BlipDataContext.Lookup to get the object whose FormType builds
        /// TShape instances from property models.
        /// </summary>
        private readonly Type _shapeType;
        private readonly BlipDataContext _context;

        public BlipDataGroupIncrementalCollectionValues(BlipDataIncrementalChangeCollectionChangesItemProp changeProp, Type shapeType, BlipDataContext context)
        {
            _changeProp = changeProp;
            _shapeType = shapeType;
            _context = context;
        }

        public ILensModificationBoolSource GetBoolSource(string name)
        {
            // Only list changes are carried, so every scalar, shape and keyed getter throws
            // NotSupportedException; the collection property must be routed to
            // ApplyIncrementalChangesShapeCollectionSource instead.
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

        public ILensModificationShapeCollectionSource<TShape> ApplyIncrementalChangesShapeCollectionSource<TShape>(ImmutableList<TShape> baseValue, string name)
        {
            // The name argument is not read; the source pairs the given base list with the single
            // change set this object holds.
            return new ShapeCollectionSource<TShape>(baseValue, this._shapeType, this._changeProp, this._context);
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name)
        {
            throw new NotSupportedException();
        }

        private class ShapeCollectionSource<TShape> : ILensModificationShapeCollectionSource<TShape>
        {
            private readonly ImmutableList<TShape> _baseValue;
            private readonly Type _shapeType;
            private readonly BlipDataIncrementalChangeCollectionChangesItemProp _changeProp;
            private readonly BlipDataContext _context;

            public ShapeCollectionSource(ImmutableList<TShape> baseValue, Type shapeType, BlipDataIncrementalChangeCollectionChangesItemProp changeProp, BlipDataContext context)
            {
                this._changeProp = changeProp;
                this._baseValue = baseValue;
                this._shapeType = shapeType;
                this._context = context;
            }

            public ImmutableList<TShape>? GetValue()
            {
                // A null base list is treated as empty, so the first add starts from an empty
                // builder.
                var value = this._baseValue ?? ImmutableList<TShape>.Empty;

                // If the context has no entry for the shape type, GetValue returns null and none
                // of the changes are applied.
                var shapeType = this._context.Lookup(this._shapeType);
                if (shapeType == null)
                    return null;

                var valueBuilder = value.ToBuilder();
                // Changes are applied in order, and each index refers to the list as the previous
                // change left it.
                foreach (var change in this._changeProp.Changes)
                {
                    switch (change)
                    {
                        case BlipDataIncrementalCollectionChangeAdd changeAdd:
                            // Each added value that is a shape model is formed into a TShape, and
                            // any other value becomes default(TShape), which is null for reference
                            // types; the DynamicData extension AddOrInsertRange puts the range in
                            // at changeAdd.Index.
                            valueBuilder.AddOrInsertRange(changeAdd.Value.Select(prop => (prop as BlipDataPropValueShapeModel) is { } sprop ? shapeType.FormType<TShape>(sprop.Properties) : default(TShape)!), changeAdd.Index);
                            break;
                        case BlipDataIncrementalCollectionChangeClear changeClear:
                            valueBuilder.Clear();
                            break;
                        case BlipDataIncrementalCollectionChangeMoved changeMoved:
                            // NewIndex counts in the list after the removal: moving 0 to 2 in
                            // [a,b,c,d] removes a, giving [b,c,d], then inserts it at 2, giving
                            // [b,c,a,d].
                            var moved = valueBuilder[changeMoved.PreviousIndex];
                            valueBuilder.RemoveAt(changeMoved.PreviousIndex);
                            valueBuilder.Insert(changeMoved.NewIndex, moved);
                            break;
                        case BlipDataIncrementalCollectionChangeRemove changeRemove:
                            var remStartIndex = changeRemove.Index;
                            // Removing from the highest index down leaves the lower indices
                            // unchanged: Index 2 and Count 3 on [a,b,c,d,e,f] remove e, then d,
                            // then c, leaving [a,b,f].
                            for (int i = changeRemove.Count - 1; i >= 0; i--)
                                valueBuilder.RemoveAt(remStartIndex + i);
                            break;
                        case BlipDataIncrementalCollectionChangeReplace changeReplace:
                            // Uses the same conversion as adds, so a value that is not a shape
                            // model writes default(TShape) at the index.
                            valueBuilder[changeReplace.Index] = ((changeReplace.Value as BlipDataPropValueShapeModel) is { } sprop2 ? shapeType.FormType<TShape>(sprop2.Properties) : default(TShape)!);
                            break;
                        default:
                            // An unknown change kind aborts the whole replay, so no partly changed
                            // list is returned.
                            throw new ArgumentOutOfRangeException(nameof(change));
                    }
                }

                return valueBuilder.ToImmutable();
            }
        }
    }
}
