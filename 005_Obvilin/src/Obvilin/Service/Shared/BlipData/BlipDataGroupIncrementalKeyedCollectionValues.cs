/*
 * Turns one keyed-collection change property into lens sources for a dictionary of shapes. Only
 * the two keyed-collection change methods return sources, and every other getter throws
 * NotSupportedException. ApplyIncrementalChangesShapeKeyedCollectionSource gives a source whose
 * GetValue folds the changes, in order, into a base dictionary.
 * GetIncrementalChangesShapeKeyedCollectionSource gives a source that turns the same changes into
 * BlipKeyChange records without applying them. Both sources share the constructor's change
 * property, shape type and context, cast keys from BlipDataValueMaterializer to TKey, form values
 * with FormType, and return null when the context cannot look up the shape type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Utils.Lens;

namespace Obvilin.Service.Shared.BlipData
{
	internal class BlipDataGroupIncrementalKeyedCollectionValues : IBlipDataGroupPropertyVisitorDispatcherModelValues
	{
		public BlipDataGroupIncrementalKeyedCollectionValues(
			BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp,
			Type shapeType,
			BlipDataContext context
			)
		{
			_changeProp = changeProp;
			_shapeType = shapeType;
			_context = context;
		}


		private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
		private readonly Type _shapeType;
		private readonly BlipDataContext _context;


		/// <summary>
		/// This getter and the ones below it up to GetShapeKeyedCollectionSource throw, so a caller
		/// holding these values can only ask for keyed-collection changes.
		/// </summary>
		public ILensModificationBoolSource GetBoolSource(string name)
		{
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


		/// <summary>
		/// The name argument is not used; baseValue may be null, and the returned source then
		/// starts from an empty dictionary.
		/// </summary>
		public ILensModificationShapeKeyedCollectionSource<TShape, TKey> ApplyIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>(ImmutableDictionary<TKey, TShape> baseValue, string name)
		{
			return new ShapeKeyedCollectionSourceReplacement<TShape, TKey>(
				baseValue,
				_shapeType,
				_changeProp,
				_context
				);
		}


		/// <summary>
		/// The returned source only answers GetIncrementalChanges; its GetValue throws.
		/// </summary>
		public ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>()
		{
			return new ShapeKeyedCollectionSourceIncremental<TShape, TKey>(
				_shapeType,
				_changeProp,
				_context
				);
		}




		private class ShapeKeyedCollectionSourceIncremental<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
		{
			public ShapeKeyedCollectionSourceIncremental(
				Type shapeType,
				BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp,
				BlipDataContext context
				)
			{
				_shapeType = shapeType;
				_changeProp = changeProp;
				_context = context;
			}


			private readonly Type _shapeType;
			private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
			private readonly BlipDataContext _context;


			public ImmutableDictionary<TKey, TShape> GetValue()
			{
				throw new NotSupportedException();
			}


			/// <summary>
			/// Translates each change in order without touching any dictionary. A Remove with no
			/// keys and a plain Set with no objects add nothing; a Set with RemoveAllOthers becomes
			/// a Replace when it has objects and the shared RemoveAll instance when it has none.
			/// For example, changes [Remove {k1}, Set RemoveAllOthers {}, Set {k2: v}] yield
			/// [Remove {k1}, RemoveAll, Set {k2: v}].
			/// </summary>
			public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
			{
				// The change count is only a capacity; skipped changes leave the list shorter.
				var changes = new List<BlipKeyChange<TKey, TShape>>(_changeProp.Changes.Count);

				var shapeType = _context.Lookup(_shapeType);
				// An unknown shape type gives null rather than an empty list, even when the
				// changes hold only removals.
				if (shapeType is null) return null;

				foreach (var change in _changeProp.Changes)
				{
					switch (change)
					{
						case BlipDataIncrementalKeyedCollectionChangeRemove remove:
							if (remove.Keys.Count > 0)
							{
								// Keys go into a hash set, so keys that materialize to equal
								// values collapse into one; the cast throws if a key does not
								// materialize to a TKey.
								changes.Add(new BlipKeyChangeRemove<TKey, TShape>(remove.Keys.Select(m => (TKey)BlipDataValueMaterializer.GetValue(m, _context)).ToImmutableHashSet()));
							}
							break;
						case BlipDataIncrementalKeyedCollectionChangeSet set:
							if (set.RemoveAllOthers)
							{
								if (set.Objects.Count > 0)
								{
									// ToDictionary throws ArgumentException if two objects
									// materialize to the same key.
									changes.Add(new BlipKeyChangeReplace<TKey, TShape>(set.Objects.Select(
										kvp => new KeyValuePair<TKey, TShape>((TKey)BlipDataValueMaterializer.GetValue(kvp.Key, _context), shapeType.FormType<TShape>(kvp.Value))
									).ToDictionary(k => k.Key, k => k.Value)));
								}
								else
								{
									changes.Add(BlipKeyChangeRemoveAll<TKey, TShape>.Instance);
								}
							}
							else
							{
								if (set.Objects.Count > 0)
								{
									changes.Add(new BlipKeyChangeSet<TKey, TShape>(set.Objects.Select(
										kvp => new KeyValuePair<TKey, TShape>((TKey)BlipDataValueMaterializer.GetValue(kvp.Key, _context), shapeType.FormType<TShape>(kvp.Value))
									).ToDictionary(k => k.Key, k => k.Value)));
								}
							}
							break;

						default:
							// Any change type other than Remove or Set stops the whole conversion
							// with an exception.
							throw new ArgumentOutOfRangeException(nameof(change));
					}
				}

				return changes;
			}
		}


		private class ShapeKeyedCollectionSourceReplacement<TShape, TKey> : ILensModificationShapeKeyedCollectionSource<TShape, TKey>
		{
			public ShapeKeyedCollectionSourceReplacement(
				ImmutableDictionary<TKey, TShape> baseValue,
				Type shapeType,
				BlipDataIncrementalChangeKeyedCollectionChangesItemProp changeProp,
				BlipDataContext context
				)
			{
				_baseValue = baseValue;
				_shapeType = shapeType;
				_changeProp = changeProp;
				_context = context;
			}


			private readonly ImmutableDictionary<TKey, TShape> _baseValue;
			private readonly Type _shapeType;
			private readonly BlipDataIncrementalChangeKeyedCollectionChangesItemProp _changeProp;
			private readonly BlipDataContext _context;


			/// <summary>
			/// Starts from the base dictionary and applies every change in order, so later changes
			/// win over earlier ones and over the base.
			/// </summary>
			public ImmutableDictionary<TKey, TShape> GetValue()
			{
				// A null base is treated as empty, so changes applied to no base still yield a
				// dictionary.
				var result = _baseValue ?? ImmutableDictionary<TKey, TShape>.Empty;

				var shapeType = _context.Lookup(_shapeType);
				// An unknown shape type gives null even when the base holds entries.
				if (shapeType is null) return null;

				// Only a lone empty Set takes the fast path; two or more changes, even if all are
				// empty, go through the builder below.
				if (_changeProp.Changes.Count == 1 && _changeProp.Changes[0] is BlipDataIncrementalKeyedCollectionChangeSet set && set.Objects.Count == 0)
				{
					//Special case - if we don't add anything, we can immediately return the result with 0 or 1 copy.
					//Additionally, for explicitly cleared sets, we shortcut to a clear.

					if (set.RemoveAllOthers)
					{
						return result.Clear();
					}
					else
					{
						return result;
					}
				}
				else
				{
					//General case.

					var builder = result.ToBuilder();
					foreach (var change in _changeProp.Changes)
					{
						switch (change)
						{
							case BlipDataIncrementalKeyedCollectionChangeRemove remove:
								if (remove.Keys.Count > 0)
								{
									// RemoveRange skips keys that are not present, so removing an
									// absent key is not an error.
									builder.RemoveRange(remove.Keys.Select(m => (TKey)BlipDataValueMaterializer.GetValue(m, _context)));
								}
								break;
							case BlipDataIncrementalKeyedCollectionChangeSet set1:
								if (set1.RemoveAllOthers)
								{
									// Clearing comes before adding, so the Set's own objects
									// survive: base {a, b} with Set RemoveAllOthers {c} ends as
									// {c}.
									builder.Clear();
								}
								if (set1.Objects.Count > 0)
								{
									// A Set overwrites keys that are already present, whether
									// from the base or from earlier changes.
									foreach (var kvp in set1.Objects)
									{
										builder[(TKey)BlipDataValueMaterializer.GetValue(kvp.Key, _context)] = shapeType.FormType<TShape>(kvp.Value);
									}
								}
								break;

							default:
								throw new ArgumentOutOfRangeException(nameof(change));
						}
					}
					return builder.ToImmutable();
				}
			}


			/// <summary>
			/// This source only answers GetValue; the change list comes from the incremental source
			/// instead.
			/// </summary>
			public IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges()
			{
				throw new NotSupportedException();
			}
		}
	}
}
