/*
 * Exposes one property group's values as typed read-only sources, looked up by property name. Each
 * Get*Source call converts the given full name to its vocabulary short name through the shared
 * context, finds the matching property in the group, and wraps that property's value model, or
 * null, in a small source object. Nothing is read or converted until the source's GetValue runs.
 * GetValue checks the stored value's runtime model type and returns null or default when the
 * property is absent or holds another kind of value. The shape sources also keep the context, so
 * they can look up the stored shape type and have it build the shape, list or dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
	internal class BlipDataGroupModelValues
		: IBlipDataGroupPropertyVisitorDispatcherModelValues
	{
		/// <summary>
		/// The group whose Properties are searched. The context is used both for name conversion
		/// and for shape type lookup, and it is passed on to every shape source.
		/// </summary>
		private readonly BlipDataGroupModel _group;
		private readonly BlipDataContext _context;

		public BlipDataGroupModelValues(BlipDataGroupModel group, BlipDataContext context)
		{
			_group = group;
			_context = context;
		}


		/// <summary>
		/// Returns the first property whose Key equals the converted short name, or null when none
		/// matches. If keys repeat, the earliest one wins.
		/// </summary>
		private BlipDataPropModel? FindProp(string fullName)
		{
			var shortName = VocabularyConversion.ToVocabularyName(_context, fullName);
			return _group.Properties.FirstOrDefault(p => p.Key == shortName);
		}


		public ILensModificationBoolSource GetBoolSource(string name)
		{
			// A missing property still yields a source, built over null, so a lookup never throws
			// here and GetValue later returns null.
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
		/// Shape sources receive the context because turning the stored model into TShape needs a
		/// shape type lookup when GetValue runs.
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
		/// Every scalar source follows the same rule: it returns the value only when the stored
		/// model is the matching subtype. For example, a string property read through GetBoolSource
		/// gives null, not an error.
		/// </summary>
		private class BoolSource : ILensModificationBoolSource
		{
			private readonly BlipDataPropValueModel? _value;

			public BoolSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public bool? GetValue()
			{
				if (_value is BlipDataPropValueBoolModel propBool)
					return propBool.Value;
				return null;
			}
		}

		private class BytesSource : ILensModificationBytesSource
		{
			private readonly BlipDataPropValueModel? _value;

			public BytesSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public byte[]? GetValue()
			{
				if (_value is BlipDataPropValueBytesModel propBytes)
					return propBytes.Value;
				return null;
			}
		}

		private class DateTimeUTCSource : ILensModificationDateTimeUTCSource
		{
			private readonly BlipDataPropValueModel? _value;

			public DateTimeUTCSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public DateTime? GetValue()
			{
				if (_value is BlipDataPropValueDateTimeUTCModel propDateTimeUTC)
					return propDateTimeUTC.Value;
				return null;
			}
		}

		private class GuidSource : ILensModificationGuidSource
		{
			private readonly BlipDataPropValueModel? _value;

			public GuidSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public Guid? GetValue()
			{
				if (_value is BlipDataPropValueGuidModel propGuid)
					return propGuid.Value;
				return null;
			}
		}

		private class LongSource : ILensModificationLongSource
		{
			private readonly BlipDataPropValueModel? _value;

			public LongSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public long? GetValue()
			{
				if (_value is BlipDataPropValueLongModel propLong)
					return propLong.Value;
				return null;
			}
		}

		private class StringSource : ILensModificationStringSource
		{
			private readonly BlipDataPropValueModel? _value;

			public StringSource(BlipDataPropValueModel? value)
			{
				_value = value;
			}

			public string? GetValue()
			{
				if (_value is BlipDataPropValueStringModel propString)
					return propString.Value;
				return null;
			}
		}

		private class ShapeSource<TShape> : ILensModificationShapeSource<TShape>
		{
			private readonly BlipDataPropValueModel? _value;
			private readonly BlipDataContext _context;

			public ShapeSource(BlipDataPropValueModel? value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}

			/// <summary>
			/// For a missing value, a non-shape value or an unknown shape type, this returns
			/// default(TShape), which is null only when TShape is a reference type.
			/// </summary>
			public TShape? GetValue()
			{
				if (_value is BlipDataPropValueShapeModel propShape)
				{
					// The shape type named in the stored model decides how the value is formed. If
					// the context does not know that type, the result is default rather than an
					// exception.
					BlipDataShapeType? shape = _context.Lookup(propShape.ShapeType);
					if (shape == null)
						return default;

					// The cast throws InvalidCastException if the formed object is not a TShape.
					return (TShape)shape.FormShape(propShape);
				}
				return default;
			}
		}

		private class ShapeCollectionSource<TShape> : ILensModificationShapeCollectionSource<TShape>
		{
			private readonly BlipDataPropValueModel? _value;
			private readonly BlipDataContext _context;

			public ShapeCollectionSource(BlipDataPropValueModel? value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}

			public ImmutableList<TShape>? GetValue()
			{
				if (_value is BlipDataPropValueShapeCollectionModel propShapeColl)
				{
					BlipDataShapeType? shape = _context.Lookup(propShapeColl.ShapeType);
					if (shape == null)
						return null;

					// The formed collection must actually be an ImmutableList<TShape>, or this
					// cast throws.
					return (ImmutableList<TShape>)shape.FormCollection(propShapeColl);
				}
				return null;
			}
		}

		private class ShapeKeyedCollectionSource<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
		{
			private readonly BlipDataPropValueModel? _value;
			private readonly BlipDataContext _context;

			public ShapeKeyedCollectionSource(BlipDataPropValueModel? value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}

			public ImmutableDictionary<TKey, TShape>? GetValue()
			{
				if (_value is BlipDataPropValueShapeKeyedCollectionModel propShapeKeyColl)
				{
					BlipDataShapeType? shape = _context.Lookup(propShapeKeyColl.ShapeType);
					if (shape == null)
						return null;

					var keyType = propShapeKeyColl.KeyType;

					// The shape type builds the dictionary directly with the caller's TShape and
					// TKey type arguments.
					return shape.FormTypedKeyedCollection<TShape, TKey>(propShapeKeyColl);
				}
				return null;
			}

			public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
			{
				throw new NotSupportedException();
			}
		}
	}
}
