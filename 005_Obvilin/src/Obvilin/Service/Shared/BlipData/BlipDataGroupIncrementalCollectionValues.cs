/*
 * Turns a recorded list of incremental collection changes into a lens source that rebuilds a shape
 * collection on demand. The dispatcher gets that source through
 * ApplyIncrementalChangesShapeCollectionSource and hands it the current list. The nested source
 * keeps that list together with the change record, the shape's CLR type and the context. Each
 * GetValue call replays the changes onto a builder made from the base list, converting shape
 * values through the descriptor the context returns for the stored type.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using DynamicData;

namespace Obvilin.Service.Shared.BlipData
{
#nullable enable

    internal class BlipDataGroupIncrementalCollectionValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
    {
        class ShapeCollectionSource<TShape> : ILensModificationShapeCollectionSource<TShape>
        {
            readonly ImmutableList<TShape>? _baseValue;
            readonly Type _shapeType;
            readonly BlipDataIncrementalChangeCollectionChangesItemProp _changeProp;
            readonly BlipDataContext _context;

            public ShapeCollectionSource(ImmutableList<TShape> baseValue, Type shapeType, BlipDataIncrementalChangeCollectionChangesItemProp changeProp, BlipDataContext context)
            {
                _changeProp = changeProp;
                _baseValue = baseValue;
                _shapeType = shapeType;
                _context = context;
            }

            /// <summary>
            /// Nothing is cached: every call starts again from the base list and returns a new
            /// immutable list, and the base list stays unchanged.
            /// </summary>
            public ImmutableList<TShape>? GetValue()
            {
                // A missing base is treated as an empty list, so the changes apply to nothing.
                var baseval = _baseValue ?? ImmutableList<TShape>.Empty;
                var shapeType = _context.Lookup(_shapeType);

                if (shapeType is null)
                    return null;

                // Any value that is not a shape becomes default(TShape), which is null for
                // reference types, so the positions still line up with the indices in later
                // changes.
                TShape ConvertToShape(BlipDataPropValueModel prop)
                {
                    if (prop is BlipDataPropValueShapeModel shape)
                        return shapeType.FormType<TShape>(shape.Properties);

                    return default!;
                }

                var builder = baseval.ToBuilder();

                // Changes are applied strictly in recorded order, because each index refers to the
                // list as the previous change left it.
                foreach(var changeRaw in _changeProp.Changes)
                {
                    switch (changeRaw)
                    {
                        case BlipDataIncrementalCollectionChangeAdd add:
                            builder.AddOrInsertRange(from v in add.Value select ConvertToShape(v), add.Index);
                            break;
                        case BlipDataIncrementalCollectionChangeClear _:
                            builder.Clear();
                            break;
                        // The item is removed before it is inserted, so NewIndex counts positions
                        // in the list without it. For example, moving index 0 to 2 in [a,b,c,d]
                        // gives [b,c,d] and then [b,c,a,d].
                        case BlipDataIncrementalCollectionChangeMoved moved:
                            var tempItem = builder[moved.PreviousIndex];
                            builder.RemoveAt(moved.PreviousIndex);
                            builder.Insert(moved.NewIndex, tempItem);
                            break;
                        case BlipDataIncrementalCollectionChangeRemove rmv:
                            var rmvStartIndex = rmv.Index;
                            // Removing from the last index down means each RemoveAt still points
                            // at an item of the original range. With Index 2 and Count 3 it
                            // removes positions 4, 3, then 2. An index past the end makes the
                            // builder throw ArgumentOutOfRangeException.
                            for (var i = rmv.Count - 1; i >= 0; i--)
                            {
                                builder.RemoveAt(rmvStartIndex + i);
                            }
                            break;
                        case BlipDataIncrementalCollectionChangeReplace replace:
                            builder[replace.Index] = ConvertToShape(replace.Value);
                            break;
                        // A change kind not handled above stops the replay with an exception
                        // instead of being skipped.
                        default:
                            throw new ArgumentOutOfRangeException("changeRaw");
                    }
                }

                return builder.ToImmutable();
            }
        }

        readonly BlipDataIncrementalChangeCollectionChangesItemProp _changeProp;
        readonly Type _shapeType;
        readonly BlipDataContext _context;

        public BlipDataGroupIncrementalCollectionValues(BlipDataIncrementalChangeCollectionChangesItemProp changeProp, Type shapeType, BlipDataContext context)
        {
            _changeProp = changeProp;
            _shapeType = shapeType;
            _context = context;
        }

        public ILensModificationBoolSource GetBoolSource(string name) => throw new NotImplementedException();
        public ILensModificationBytesSource GetBytesSource(string name) => throw new NotImplementedException();
        public ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name) => throw new NotImplementedException();
        public ILensModificationGuidSource GetGuidSource(string name) => throw new NotImplementedException();
        public ILensModificationStringSource GetStringSource(string name) => throw new NotImplementedException();
        public ILensModificationLongSource GetLongSource(string name) => throw new NotImplementedException();
        public ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name) => throw new NotImplementedException();
        public ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name) => throw new NotImplementedException();
        /// <summary>
        /// The name argument is not used; the source relies on the change record, shape type and
        /// context given to this object's constructor.
        /// </summary>
        public ILensModificationShapeCollectionSource<TShape> ApplyIncrementalChangesShapeCollectionSource<TShape>(ImmutableList<TShape> baseValue, string name) => new ShapeCollectionSource<TShape>(baseValue, _shapeType, _changeProp, _context);
        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name) => throw new NotImplementedException();
    }
}
