/*
 * Lens property adapters that tie a property name and an owning group to delegates that read and
 * write the property's current value. Each class follows one pattern: GetCurrentValue reads
 * through the getter, SetCurrentValue takes a value from a modification source and writes it, and
 * ResetValue writes an empty value suited to its type. The last class instead backs a keyed
 * collection and turns full replacements and incremental change lists into operations on that
 * collection. Instances come only from the static Create methods, because the constructors are
 * private.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

namespace Obvilin.Service.Shared.BlipData
{
	public class LensPropLong<TGroup> : ILensPropLong<TGroup>
	{
		/// <summary>
		/// The caller supplies both delegates, so the value is stored outside this class; the lens
		/// only routes reads and writes.
		/// </summary>
		private readonly Func<long?> _getValue;
		private readonly Action<long?> _setValue;

		private LensPropLong(TGroup group, string propName, Func<long?> getValue, Action<long?> setValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropLong<TGroup> Create(TGroup group, string propName, Func<long?> getter, Action<long?> setter)
		{
			return new LensPropLong<TGroup>(group, propName, getter, setter);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public long? GetCurrentValue()
		{
			return _getValue();
		}

		public void SetCurrentValue(ILensModificationLongSource source)
		{
			_setValue(source.GetValue());
		}

		public void ResetValue()
		{
			// For long? the default is null, so a reset clears the value instead of writing zero.
			_setValue(default);
		}
	}

	public class LensPropShape<TGroup, TShape> : ILensPropShape<TGroup, TShape>
	{
		private readonly Func<TShape> _getValue;
		private readonly Action<TShape> _setValue;
		/// <summary>
		/// This is a factory, not a stored value, so each reset uses whatever the caller's function
		/// returns at that moment.
		/// </summary>
		private readonly Func<TShape> _getResetValue;

		private LensPropShape(TGroup group, string propName, Func<TShape> getValue, Action<TShape> setValue, Func<TShape> getResetValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			_getResetValue = getResetValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShape<TGroup, TShape> Create(TGroup group, string propName, Func<TShape> getter, Action<TShape> setter, Func<TShape> getResetValue)
		{
			return new LensPropShape<TGroup, TShape>(group, propName, getter, setter, getResetValue);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public TShape GetCurrentValue()
		{
			return _getValue();
		}

		public void SetCurrentValue(ILensModificationShapeSource<TShape> source)
		{
			var value = source.GetValue();

			// A null from the source is not written through. It is treated as a reset, so the
			// stored shape becomes the reset factory's result.
			if (value is null)
			{
				ResetValue();
				return;
			}

			_setValue(value);
		}

		public void ResetValue()
		{
			_setValue(_getResetValue());
		}
	}

	public class LensPropShapeCollection<TGroup, TShape> : ILensPropShapeCollection<TGroup, TShape>
	{
		private readonly Func<ImmutableList<TShape>> _getValue;
		private readonly Action<ImmutableList<TShape>> _setValue;

		private LensPropShapeCollection(TGroup group, string propName, Func<ImmutableList<TShape>> getValue, Action<ImmutableList<TShape>> setValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShapeCollection<TGroup, TShape> Create(TGroup group, string propName, Func<ImmutableList<TShape>> getter, Action<ImmutableList<TShape>> setter)
		{
			return new LensPropShapeCollection<TGroup, TShape>(group, propName, getter, setter);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public ImmutableList<TShape> GetCurrentValue()
		{
			return _getValue();
		}

		public void SetCurrentValue(ILensModificationShapeCollectionSource<TShape> source)
		{
			_setValue(source.GetValue());
		}

		public void ResetValue()
		{
			// A reset writes an empty list, not null.
			_setValue(ImmutableList<TShape>.Empty);
		}
	}

	public class LensPropShapeKeyedCollection<TGroup, TShape, TKey> : ILensPropShapeKeyedCollection<TGroup, TShape, TKey>
	{
		private readonly Func<ImmutableDictionary<TKey, TShape>> _getValue;
		private readonly Action<ImmutableDictionary<TKey, TShape>> _setValue;

		private LensPropShapeKeyedCollection(TGroup group, string propName, Func<ImmutableDictionary<TKey, TShape>> getValue, Action<ImmutableDictionary<TKey, TShape>> setValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShapeKeyedCollection<TGroup, TShape, TKey> Create(TGroup group, string propName, Func<ImmutableDictionary<TKey, TShape>> getter, Action<ImmutableDictionary<TKey, TShape>> setter)
		{
			return new LensPropShapeKeyedCollection<TGroup, TShape, TKey>(group, propName, getter, setter);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public ImmutableDictionary<TKey, TShape> GetCurrentValue()
		{
			return _getValue();
		}

		public void SetCurrentValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			_setValue(source.GetValue());
		}

		/// <summary>
		/// Reports false: this lens accepts only whole-dictionary replacement through
		/// SetCurrentValue, and UpdateIncrementallyUpdatableValue throws.
		/// </summary>
		public bool SupportIncrementalUpdates => false;

		public void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			throw new NotImplementedException();
		}

		public void ResetValue()
		{
			_setValue(ImmutableDictionary<TKey, TShape>.Empty);
		}
	}

#nullable disable

	public class LensPropShapeKeyedCollectionIncrementalUpdates<TGroup, TShape, TKey> : ILensPropShapeKeyedCollection<TGroup, TShape, TKey>
	where TShape : IBlipDataKeyShape<TShape, TKey>
	{
		/// <summary>
		/// Holds the live contents. Unlike the delegate-based lenses, there is no getter or setter;
		/// every read and write goes to this collection.
		/// </summary>
		private readonly BlipClientKeyedCollection<TShape, TKey> _keyedCollection;

		private LensPropShapeKeyedCollectionIncrementalUpdates(TGroup group, string propName, BlipClientKeyedCollection<TShape, TKey> keyedCollection)
		{
			_keyedCollection = keyedCollection;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShapeKeyedCollection<TGroup, TShape, TKey> Create(TGroup group, string propName, BlipClientKeyedCollection<TShape, TKey> keyedCollection)
		{
			return new LensPropShapeKeyedCollectionIncrementalUpdates<TGroup, TShape, TKey>(group, propName, keyedCollection);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public ImmutableDictionary<TKey, TShape> GetCurrentValue()
		{
			// Builds a fresh immutable snapshot from the cache items, keyed by each item's
			// ShapeKey. AddRange throws if two items share a key but are unequal values.
			return ImmutableDictionary<TKey, TShape>.Empty.AddRange(
				_keyedCollection
				.ObservableCache
				.Items
				.Select(i => new KeyValuePair<TKey, TShape>(i.ShapeKey, i))
			);
		}

		public void SetCurrentValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			var changes = new List<BlipKeyChange<TKey, TShape>>();
			var value = source.GetValue();
			// Wrapping the full dictionary in a single Replace change sends whole-value sets
			// through the same path as incremental updates.
			changes.Add(new BlipKeyChangeReplace<TKey, TShape>(source.GetValue()));
			HandleIncrementalChanges(changes);
		}

		public bool SupportIncrementalUpdates => true;

		public void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			var changes = source.GetIncrementalChanges();
			HandleIncrementalChanges(changes);
		}

		public void ResetValue()
		{
			// A reset empties the backing collection instead of writing an empty dictionary.
			_keyedCollection.Clear();
		}

		/// <summary>
		/// Changes are applied in list order, and the order matters. RemoveAll followed by Set
		/// leaves only the set items, while Set followed by RemoveAll leaves the collection empty.
		/// An unknown change type throws after the earlier changes have already been applied.
		/// </summary>
		private void HandleIncrementalChanges(IReadOnlyList<BlipKeyChange<TKey, TShape>> changes)
		{
			foreach (var change in changes)
			{
				switch (change)
				{
					case BlipKeyChangeRemove<TKey, TShape> ri:
						_keyedCollection.Remove(ri.RemoveItems);
						break;
					case BlipKeyChangeRemoveAll<TKey, TShape> _:
						_keyedCollection.Clear();
						break;
					case BlipKeyChangeReplace<TKey, TShape> rl:
						_keyedCollection.ReplaceContents(rl.ReplaceWithItems);
						break;
					case BlipKeyChangeSet<TKey, TShape> su:
						_keyedCollection.AddOrReplace(su.SetItems);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(change));
				}
			}
		}
	}
#nullable enable
}
