/*
 * Reads named properties out of a whole group model and exposes each one through the typed source
 * interfaces that the group property visitor dispatcher reads. Each Get*Source call maps the
 * requested full name to its vocabulary short name and finds the first property with that key. It
 * wraps that property's value model in a nested source, or wraps null when no property matches.
 * The nested sources check the runtime type of the value model and return its value only on a
 * match, otherwise null or default. A missing property and one of the wrong kind therefore look
 * the same to the caller. Shape sources use the shared BlipDataContext to resolve the shape type
 * and build the typed result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    internal class BlipDataGroupModelValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
    {
        /// <summary>
        /// The group whose Properties are searched by key on every Get*Source call.
        /// </summary>
        private readonly BlipDataGroupModel _group;
        /// <summary>
        /// Used both for the name conversion in FindProp and by the shape sources to look up shape
        /// types.
        /// </summary>
        private readonly BlipDataContext _context;

        public BlipDataGroupModelValues(BlipDataGroupModel group, BlipDataContext context)
        {
            _group = group;
            _context = context;
        }

        /// <summary>
        /// Converts fullName with VocabularyConversion.ToVocabularyName and compares the result
        /// with each property's Key in order, so matching is on the short name only. The scan is
        /// linear on each call. With duplicate keys the first one wins, and with no match it
        /// returns null.
        /// </summary>
        private BlipDataPropModel FindProp(string fullName)
        {
            string shortName = VocabularyConversion.ToVocabularyName(_context, fullName);
            return _group.Properties.FirstOrDefault(p => p.Key == shortName);
        }

        public ILensModificationBoolSource GetBoolSource(string name)
        {
            // The null-conditional turns a missing property into a null value model, which the
            // source then reports as null instead of throwing. The value model is captured when
            // the source is created.
            return new BoolSource(FindProp(name)?.Value);
        }

        public ILensModificationBytesSource GetBytesSource(string name)
        {
            return new BytesSource(FindProp(name)?.Value);
        }

        public ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name)
        {
            return new DateTimeUTCSource(FindProp(name)?.Value);
        }

        public ILensModificationGuidSource GetGuidSource(string name)
        {
            return new GuidSource(FindProp(name)?.Value);
        }

        public ILensModificationStringSource GetStringSource(string name)
        {
            return new StringSource(FindProp(name)?.Value);
        }

        public ILensModificationLongSource GetLongSource(string name)
        {
            return new LongSource(FindProp(name)?.Value);
        }

        /// <summary>
        /// Shape sources also take the context, since forming TShape needs the shape type named in
        /// the value model.
        /// </summary>
        public ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name)
        {
            return new ShapeSource<TShape>(FindProp(name)?.Value, _context);
        }

        public ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name)
        {
            return new ShapeCollectionSource<TShape>(FindProp(name)?.Value, _context);
        }

        public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name)
        {
            return new ShapeKeyedCollectionSource<TShape, TKey>(FindProp(name)?.Value, _context);
        }

        /// <summary>
        /// Scalar sources share one rule: return the wrapped model's value if it is the matching
        /// model subtype, otherwise null. For example, GetLongSource on a property holding a
        /// BlipDataPropValueStringModel gives a source whose GetValue returns null. A null model
        /// fails the is pattern in the same way.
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
        /// Forms a single shape when the value is a shape model whose shape type resolves in the
        /// context; otherwise it returns default(TShape), which is null for reference types.
        /// Properties is not checked here, so a shape model with null Properties is still passed to
        /// FormShape.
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

                    // The cast throws InvalidCastException if FormShape returns an object that is
                    // not a TShape.
                    return (TShape)shapeType.FormShape(shapeModel);
                }

                return default(TShape);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, in three cases: the property is missing, it is not a
        /// collection model, or it names an unknown shape type.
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
        /// Builds the keyed dictionary with FormTypedKeyedCollection and returns null in the same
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
