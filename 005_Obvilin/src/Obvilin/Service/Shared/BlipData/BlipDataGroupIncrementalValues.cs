/*
 * Holds the serialized tree of groups and properties, and exposes one set-property change as typed
 * lens sources. Each getter on BlipDataGroupIncrementalValues ignores its name and wraps the same
 * stored property value in a small source object. On GetValue, each source checks the value's
 * runtime model type and returns its payload, or null or default when the type does not match, so
 * asking for the wrong kind yields no value instead of an error. Shape sources also resolve a
 * description through the context at that point and return null or default for an unknown shape
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Utils.Lens;

namespace Obvilin.Service.Shared.BlipData
{
	/// <summary>
	/// With MessagePackObject(false) the members are written under the integer Key numbers below,
	/// so those numbers fix the serialized layout and must stay stable for data already written.
	/// </summary>
	[MessagePack.MessagePackObject(false)]
	public class BlipDataGroupModel
	{
		/// <summary>
		/// Arguments are stored as given, without null checks; null is allowed where the property
		/// summaries say so.
		/// </summary>
		public BlipDataGroupModel(
			string groupKey,
			IReadOnlyList<BlipDataGroupModel> subGroups,
			IReadOnlyList<BlipDataPropModel> properties
			)
		{
			GroupKey = groupKey;
			SubGroups = subGroups;
			Properties = properties;
		}


		/// <summary>
		/// Can be null for the root.
		/// </summary>
		[MessagePack.Key(0)]
		public string GroupKey { get; }


		/// <summary>
		/// Can be null for no sub groups.
		/// </summary>
		[MessagePack.Key(1)]
		public IReadOnlyList<BlipDataGroupModel> SubGroups { get; }


		/// <summary>
		/// Can be null for no properties.
		/// </summary>
		[MessagePack.Key(2)]
		public IReadOnlyList<BlipDataPropModel> Properties { get; }
	}



	/// <summary>
	/// Built around a single set change: all getters read _setProp.PropValue.Value, so the getter
	/// the caller picks decides how that one value is interpreted.
	/// </summary>
	internal class BlipDataGroupIncrementalValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
	{
		public BlipDataGroupIncrementalValues(
			BlipDataIncrementalChangeSetProp setProp,
			BlipDataContext context
			)
		{
			_setProp = setProp;
			_context = context;
		}


		private readonly BlipDataIncrementalChangeSetProp _setProp;
		private readonly BlipDataContext _context;


		public ILensModificationBoolSource GetBoolSource(string name)
		{
			// The value is read when the getter is called and handed to the source; its type is
			// only checked later, in GetValue.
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


		public ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name)
		{
			return new ShapeSource<TShape>(
				_setProp.PropValue.Value,
				_context
				);
		}


		public ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name)
		{
			return new ShapeCollectionSource<TShape>(
				_setProp.PropValue.Value,
				_context
				);
		}


		public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name)
		{
			return new ShapeKeyedCollectionSource<TShape, TKey>(
				_setProp.PropValue.Value,
				_context
				);
		}


		/// <summary>
		/// The six scalar sources share one pattern: hold the model value and unwrap it only if it
		/// is the matching model type.
		/// </summary>
		private class BoolSource : ILensModificationBoolSource
		{
			public BoolSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			/// <summary>
			/// For example, a BlipDataPropValueLongModel wrapped here yields null, not a converted
			/// bool.
			/// </summary>
			public bool? GetValue()
			{
				if (_value is BlipDataPropValueBoolModel boolValue)
				{
					return boolValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class BytesSource : ILensModificationBytesSource
		{
			public BytesSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			public byte[] GetValue()
			{
				if (_value is BlipDataPropValueBytesModel bytesValue)
				{
					return bytesValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class DateTimeUTCSource : ILensModificationDateTimeUTCSource
		{
			public DateTimeUTCSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			/// <summary>
			/// The stored DateTime is returned as is; nothing here converts it to UTC.
			/// </summary>
			public DateTime? GetValue()
			{
				if (_value is BlipDataPropValueDateTimeUTCModel dateTimeUTCValue)
				{
					return dateTimeUTCValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class GuidSource : ILensModificationGuidSource
		{
			public GuidSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			public Guid? GetValue()
			{
				if (_value is BlipDataPropValueGuidModel guidValue)
				{
					return guidValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class StringSource : ILensModificationStringSource
		{
			public StringSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			public string GetValue()
			{
				if (_value is BlipDataPropValueStringModel stringValue)
				{
					return stringValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class LongSource : ILensModificationLongSource
		{
			public LongSource(BlipDataPropValueModel value)
			{
				_value = value;
			}


			private readonly BlipDataPropValueModel _value;


			public long? GetValue()
			{
				if (_value is BlipDataPropValueLongModel longValue)
				{
					return longValue.Value;
				}
				else
				{
					return null;
				}
			}
		}


		private class ShapeSource<TShape> : ILensModificationShapeSource<TShape>
		{
			public ShapeSource(BlipDataPropValueModel value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}


			private readonly BlipDataPropValueModel _value;
			private readonly BlipDataContext _context;


			/// <summary>
			/// Returns default in three cases, checked in order: the value is not a shape model,
			/// its shape type is unknown to the context, or its Properties are null. Only then is
			/// the shape formed and cast, and the cast throws if the formed object is not a TShape.
			/// </summary>
			public TShape GetValue()
			{
				if (_value is BlipDataPropValueShapeModel shape)
				{
					var description = _context.Lookup(shape.ShapeType);
					if (description is null) return default;

					if (shape.Properties is null) return default;

					var formed = description.FormShape(shape);

					return (TShape)formed;
				}
				else
				{
					return default;
				}
			}
		}


		private class ShapeCollectionSource<TShape> : ILensModificationShapeCollectionSource<TShape>
		{
			public ShapeCollectionSource(BlipDataPropValueModel value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}


			private readonly BlipDataPropValueModel _value;
			private readonly BlipDataContext _context;


			public ImmutableList<TShape> GetValue()
			{
				if (_value is BlipDataPropValueShapeCollectionModel p)
				{
					// The description comes from the shape type stored in the model, not from
					// TShape.
					var description = _context.Lookup(p.ShapeType);
					if (description is null) return null;

					// A non-null result of another type makes this cast throw.
					return (ImmutableList<TShape>)description.FormCollection(p);
				}
				else
				{
					return null;
				}
			}
		}


		private class ShapeKeyedCollectionSource<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
		{
			public ShapeKeyedCollectionSource(BlipDataPropValueModel value, BlipDataContext context)
			{
				_value = value;
				_context = context;
			}


			private readonly BlipDataPropValueModel _value;
			private readonly BlipDataContext _context;


			/// <summary>
			/// Like the list source, this resolves the description from the model's own shape type
			/// and returns null for a mismatched model or an unknown type; FormTypedKeyedCollection
			/// already returns the typed dictionary, so no cast is needed.
			/// </summary>
			public ImmutableDictionary<TKey, TShape> GetValue()
			{
				if (_value is BlipDataPropValueShapeKeyedCollectionModel p)
				{
					var description = _context.Lookup(p.ShapeType);
					if (description is null) return null;

					return description.FormTypedKeyedCollection<TShape, TKey>(p);
				}
				else
				{
					return null;
				}
			}


			/// <summary>
			/// Only GetValue is supported; asking this source for incremental changes throws.
			/// </summary>
			public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
			{
				throw new NotSupportedException();
			}
		}
	}
}
