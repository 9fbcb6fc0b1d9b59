/*
 * Exposes the single value carried by one incremental set-property change through the typed source
 * interfaces that the group property visitor dispatcher reads. Every Get*Source method ignores the
 * requested name and wraps the same _setProp.PropValue.Value. Which property is affected is
 * therefore decided by whoever picked this change, not here. Each nested source checks the runtime
 * type of that value model and returns its value only on a match, otherwise null or default, so
 * asking for the wrong kind reads as absent rather than throwing. Shape sources also resolve the
 * shape type through the shared BlipDataContext and let that shape type build the typed result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    internal class BlipDataGroupIncrementalValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
    {
        /// <summary>
        /// The one property change whose value every source wraps; only its PropValue.Value is read
        /// here.
        /// </summary>
        private readonly BlipDataIncrementalChangeSetProp _setProp;
        /// <summary>
        /// Passed on to the shape sources, which call its Lookup to resolve the shape type named in
        /// the value model.
        /// </summary>
        private readonly BlipDataContext _context;

        public BlipDataGroupIncrementalValues(BlipDataIncrementalChangeSetProp setProp, BlipDataContext context)
        {
            _setProp = setProp;
            _context = context;
        }

        /// <summary>
        /// The name is ignored, so GetBoolSource("a") and GetBoolSource("b") wrap the same value
        /// model. That model is read when this method runs, and the source keeps that reference.
        /// </summary>
        public ILensModificationBoolSource GetBoolSource(string name)
        {
            return new BoolSource(_setProp.PropValue.Value);
        }

        public ILensModificationBytesSource GetBytesSource(string name)
        {
            return new BytesSource(_setProp.PropValue.Value);
        }

        public ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name)
        {
            return new DateTimeUTCSource(_setProp.PropValue.Value);
        }

        public ILensModificationGuidSource GetGuidSource(string name)
        {
            return new GuidSource(_setProp.PropValue.Value);
        }

        public ILensModificationStringSource GetStringSource(string name)
        {
            return new StringSource(_setProp.PropValue.Value);
        }

        public ILensModificationLongSource GetLongSource(string name)
        {
            return new LongSource(_setProp.PropValue.Value);
        }

        /// <summary>
        /// Shape sources also get the context, because turning a shape value model into TShape
        /// needs the shape type it names.
        /// </summary>
        public ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name)
        {
            return new ShapeSource<TShape>(_setProp.PropValue.Value, _context);
        }

        public ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name)
        {
            return new ShapeCollectionSource<TShape>(_setProp.PropValue.Value, _context);
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name)
        {
            return new ShapeKeyedCollectionSource<TShape, TKey>(_setProp.PropValue.Value, _context);
        }

        /// <summary>
        /// Each scalar source below follows one rule: return the wrapped model's value if it is the
        /// matching model subtype, otherwise null. For example, a BoolSource over a
        /// BlipDataPropValueLongModel returns null. A null model also fails the is pattern and
        /// gives null.
        /// </summary>
        class BoolSource : ILensModificationBoolSource
        {
            private readonly BlipDataPropValueModel _value;

            public BoolSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public bool? GetValue()
            {
                if (_value is BlipDataPropValueBoolModel boolModel)
                    return boolModel.Value;

                return null;
            }
        }

        class BytesSource : ILensModificationBytesSource
        {
            private readonly BlipDataPropValueModel _value;

            public BytesSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public byte[] GetValue()
            {
                if (_value is BlipDataPropValueBytesModel bytesModel)
                    return bytesModel.Value;

                return null;
            }
        }

        class DateTimeUTCSource : ILensModificationDateTimeUTCSource
        {
            private readonly BlipDataPropValueModel _value;

            public DateTimeUTCSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public DateTime? GetValue()
            {
                if (_value is BlipDataPropValueDateTimeUTCModel dateTimeUTCModel)
                    return dateTimeUTCModel.Value;

                return null;
            }
        }

        class GuidSource : ILensModificationGuidSource
        {
            private readonly BlipDataPropValueModel _value;

            public GuidSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public Guid? GetValue()
            {
                if (_value is BlipDataPropValueGuidModel guidModel)
                    return guidModel.Value;

                return null;
            }
        }

        class StringSource : ILensModificationStringSource
        {
            private readonly BlipDataPropValueModel _value;

            public StringSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public string GetValue()
            {
                if (_value is BlipDataPropValueStringModel stringModel)
                    return stringModel.Value;

                return null;
            }
        }

        class LongSource : ILensModificationLongSource
        {
            private readonly BlipDataPropValueModel _value;

            public LongSource(BlipDataPropValueModel value)
            {
                _value = value;
            }

            public long? GetValue()
            {
                if (_value is BlipDataPropValueLongModel longModel)
                    return longModel.Value;

                return null;
            }
        }

        /// <summary>
        /// Forms a single shape only when three things hold: the value is a shape model, its shape
        /// type resolves in the context, and its Properties is not null. Any other case gives
        /// default(TShape), which is null for reference types.
        /// </summary>
        class ShapeSource<TShape> : ILensModificationShapeSource<TShape>
        {
            private readonly BlipDataPropValueModel _value;
            private readonly BlipDataContext _context;

            public ShapeSource(BlipDataPropValueModel value, BlipDataContext context)
            {
                _value = value;
                _context = context;
            }

            public TShape GetValue()
            {
                if (_value is BlipDataPropValueShapeModel shapeModel)
                {
                    var shapeType = _context.Lookup(shapeModel.ShapeType);
                    if (shapeType == null)
                        return default(TShape);

                    // A shape model without properties is treated as absent instead of being
                    // handed to FormShape.
                    if (shapeModel.Properties == null)
                        return default(TShape);

                    // The cast throws InvalidCastException if FormShape returns an object that is
                    // not a TShape.
                    return (TShape)shapeType.FormShape(shapeModel);
                }

                return default(TShape);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the value is not a collection model or its shape
        /// type is unknown, so callers must tell absent from empty.
        /// </summary>
        class ShapeCollectionSource<TShape> : ILensModificationShapeCollectionSource<TShape>
        {
            private readonly BlipDataPropValueModel _value;
            private readonly BlipDataContext _context;

            public ShapeCollectionSource(BlipDataPropValueModel value, BlipDataContext context)
            {
                _value = value;
                _context = context;
            }

            public ImmutableList<TShape> GetValue()
            {
                if (_value is BlipDataPropValueShapeCollectionModel shapeCollectionModel)
                {
                    var shapeType = _context.Lookup(shapeCollectionModel.ShapeType);
                    if (shapeType == null)
                        return null;

                    // A FormCollection result of any runtime type other than ImmutableList<TShape>
                    // makes this cast throw.
                    return (ImmutableList<TShape>)shapeType.FormCollection(shapeCollectionModel);
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a keyed dictionary through FormTypedKeyedCollection and returns null in the same
        /// cases as the collection source.
        /// </summary>
        class ShapeKeyedCollectionSource<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
        {
            private readonly BlipDataPropValueModel _value;
            private readonly BlipDataContext _context;

            public ShapeKeyedCollectionSource(BlipDataPropValueModel value, BlipDataContext context)
            {
                _value = value;
                _context = context;
            }

            public ImmutableDictionary<TKey, TShape> GetValue()
            {
                if (_value is BlipDataPropValueShapeKeyedCollectionModel shapeKeyedCollectionModel)
                {
                    var shapeType = _context.Lookup(shapeKeyedCollectionModel.ShapeType);
                    if (shapeType == null)
                        return null;

                    var keyType = shapeKeyedCollectionModel.KeyType;

                    return shapeType.FormTypedKeyedCollection<TShape, TKey>(shapeKeyedCollectionModel);
                }

                return null;
            }

            /// <summary>
            /// Throws NotSupportedException on every call, so GetValue is the only usable member of
            /// this source.
            /// </summary>
            public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
            {
                throw new NotSupportedException();
            }
        }
    }
}
