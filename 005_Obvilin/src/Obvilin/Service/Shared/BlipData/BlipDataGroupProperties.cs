/*
 * Wraps get and set access to one named property of a group in lens objects, and runs property
 * visitors that either reset each lens or load it from a source of model values. Each lens holds
 * the group, the property name and either delegates or a backing collection. The dispatchers call
 * ResetValue or SetCurrentValue on whichever lens kind they are handed. For keyed collections,
 * UpdatePropertyDispatcher chooses one of three paths: apply incremental changes directly, merge
 * them into the current value and write the result back, or replace the whole value.
 * VocabularyConversion maps full names to two-character short forms through the context's
 * vocabulary index, and maps them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
#pragma warning disable CA1062 // Validate arguments of public methods

	/// <summary>
	/// Keyed-collection lens whose state lives in a BlipClientKeyedCollection, so full sets and
	/// incremental changes are both applied to that collection in place rather than through
	/// delegates; SupportIncrementalUpdates is true.
	/// </summary>
	public class LensPropShapeKeyedCollectionIncrementalUpdates<TGroup, TShape, TKey> : ILensPropShapeKeyedCollection<TGroup, TShape, TKey>
		where TShape: IShapeKeyed2<TShape, TKey>
	{
		private readonly BlipClientKeyedCollection<TShape, TKey> _keyedCollection;

		private LensPropShapeKeyedCollectionIncrementalUpdates(TGroup group, string propName, BlipClientKeyedCollection<TShape, TKey> keyedCollection)
		{
			_keyedCollection = keyedCollection;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShapeKeyedCollection<TGroup, TShape, TKey> Create(TGroup group, string propName, BlipClientKeyedCollection<TShape, TKey> collection)
		{
			return new LensPropShapeKeyedCollectionIncrementalUpdates<TGroup, TShape, TKey>(group, propName, collection);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		/// <summary>
		/// Builds a new immutable snapshot from the collection's current items, keyed by each
		/// item's ShapeKey. A repeated key whose items differ makes AddRange throw, and later
		/// changes to the collection do not alter a snapshot already returned.
		/// </summary>
		public ImmutableDictionary<TKey, TShape> GetCurrentValue()
		{
			return ImmutableDictionary<TKey, TShape>.Empty.AddRange(_keyedCollection.ObservableCache.Items.Select(i => new KeyValuePair<TKey, TShape>(i.ShapeKey, i)));
		}

		/// <summary>
		/// Wraps the source's full value in a single Replace change, so a complete set goes through
		/// the same path as incremental updates and ends as ReplaceContents on the collection.
		/// </summary>
		public void SetCurrentValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			var items = new List<BlipKeyChange<TKey, TShape>>();
			source.GetValue();

			items.Add((new BlipKeyChangeReplace<TKey, TShape>(source.GetValue())));

			HandleIncrementalChanges(items);
		}

		public bool SupportIncrementalUpdates => true;

		/// <summary>
		/// Applies the source's change list directly to the collection, without building a full
		/// dictionary first.
		/// </summary>
		public void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			var changes = source.GetIncrementalChanges();
			HandleIncrementalChanges(changes);
		}

		/// <summary>
		/// Clear empties the collection, the same effect as a RemoveAll change.
		/// </summary>
		public void ResetValue()
		{
			_keyedCollection.Clear();
		}

		/// <summary>
		/// Applies changes strictly in list order, so a Set after a RemoveAll leaves only the set
		/// items. An unrecognized change type throws ArgumentOutOfRangeException, and changes
		/// earlier in the list stay applied. An empty list leaves the collection unchanged.
		/// </summary>
		void HandleIncrementalChanges(IReadOnlyList<BlipKeyChange<TKey, TShape>> changes)
		{
			foreach (var change in changes)
			{
				switch (change)
				{
					case BlipKeyChangeRemove<TKey, TShape> remove:
						_keyedCollection.Remove(remove.RemoveItems);
						break;

					case BlipKeyChangeRemoveAll<TKey, TShape> _:
						_keyedCollection.Clear();
						break;

					case BlipKeyChangeReplace<TKey, TShape> replace:
						_keyedCollection.ReplaceContents(replace.ReplaceWithItems);
						break;

					case BlipKeyChangeSet<TKey, TShape> set:
						_keyedCollection.AddOrReplace(set.SetItems);
						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(change));
				}
			}
		}
	}

	/// <summary>
	/// Keyed-collection lens backed by getter and setter delegates over an immutable dictionary. It
	/// accepts only whole values, so callers must check SupportIncrementalUpdates (false) first,
	/// because UpdateIncrementallyUpdatableValue always throws.
	/// </summary>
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

		public static ILensPropShapeKeyedCollection<TGroup, TShape, TKey> Create(TGroup group, string propName, Func<ImmutableDictionary<TKey, TShape>> getValue, Action<ImmutableDictionary<TKey, TShape>> setValue)
		{
			return new LensPropShapeKeyedCollection<TGroup, TShape, TKey>(group, propName, getValue, setValue);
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

		public bool SupportIncrementalUpdates => false;

		public void UpdateIncrementallyUpdatableValue(ILensModificationShapeKeyedCollectionSource<TShape, TKey> source)
		{
			throw new NotSupportedException();
		}

		public void ResetValue()
		{
			// Reset writes an empty dictionary to the setter rather than null.
			_setValue(ImmutableDictionary<TKey, TShape>.Empty);
		}
	}

	/// <summary>
	/// Lens over a single shape value; the reset value comes from a delegate that is called on
	/// every reset rather than captured once.
	/// </summary>
	public class LensPropShape<TGroup, TShape> : ILensPropShape<TGroup, TShape>
	{
		private readonly Func<TShape> _getValue;
		private readonly Action<TShape> _setValue;
		private readonly Func<TShape> _getResetValue;

		private LensPropShape(TGroup group, string propName, Func<TShape> getValue, Action<TShape> setValue, Func<TShape> getResetValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			_getResetValue = getResetValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropShape<TGroup, TShape> Create(TGroup group, string propName, Func<TShape> getValue, Action<TShape> setValue, Func<TShape> getResetValue)
		{
			return new LensPropShape<TGroup, TShape>(group, propName, getValue, setValue, getResetValue);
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
			// A null value from the source is not stored; it becomes a reset, so the property ends
			// up holding whatever getResetValue returns.
			if (value == null)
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

	/// <summary>
	/// String lens whose reset value is null; unlike LensPropShape, it passes a null from the
	/// source straight to the setter.
	/// </summary>
	public class LensPropString<TGroup> : ILensPropString<TGroup>
	{
		private readonly Func<string?> _getValue;
		private readonly Action<string?> _setValue;

		private LensPropString(TGroup group, string propName, Func<string?> getValue, Action<string?> setValue)
		{
			_getValue = getValue;
			_setValue = setValue;
			Group = group;
			PropName = propName;
		}

		public static ILensPropString<TGroup> Create(TGroup group, string propName, Func<string?> getValue, Action<string?> setValue)
		{
			return new LensPropString<TGroup>(group, propName, getValue, setValue);
		}

		public TGroup Group { get; }

		public string PropName { get; }

		public string? GetCurrentValue()
		{
			return _getValue();
		}

		public void SetCurrentValue(ILensModificationStringSource source)
		{
			_setValue(source.GetValue());
		}

		public void ResetValue()
		{
			_setValue(null);
		}
	}

	/// <summary>
	/// Visitor that ignores the group and the model values and resets every lens it visits,
	/// whatever the property kind, so s may be null here.
	/// </summary>
	internal class ResetPropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
	{
		public void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
			where TShape : IShapeKeyed2<TShape, TKey>
		{
			lens.ResetValue();
		}

		public void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}

		public void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.ResetValue();
		}
	}

	/// <summary>
	/// Visitor that loads each lens from the model values s, looking each value up by the lens's
	/// PropName; s must be non-null, because every method dereferences it.
	/// </summary>
	internal class UpdatePropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
	{
		private BlipDataContext _context;

		public UpdatePropertyDispatcher(BlipDataContext context)
		{
			_context = context;
		}

		private string FromVocabularized(string name)
		{
			return VocabularyConversion.FromVocabularyName(_context, name);
		}

		public void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetBoolSource(lens.PropName));
		}

		public void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetBytesSource(lens.PropName));
		}

		public void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetDateTimeUTCSource(lens.PropName));
		}

		public void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetGuidSource(lens.PropName));
		}

		/// <summary>
		/// With incremental keyed values and a lens that supports them, the changes go straight to
		/// the lens. With incremental values but no support, they are merged into the lens's
		/// current dictionary and the result is written back whole. Otherwise the full value for
		/// PropName replaces the current one.
		/// </summary>
		public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
			where TShape : IShapeKeyed2<TShape, TKey>
		{
			if (s is BlipDataGroupIncrementalKeyedCollectionValues incrementalValues)
			{
				if (lens.SupportIncrementalUpdates)
				{
					lens.UpdateIncrementallyUpdatableValue(incrementalValues.GetIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>());
					return;
				}
				lens.SetCurrentValue(incrementalValues.ApplyIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>(lens.GetCurrentValue(), lens.PropName));
				return;
			}
			lens.SetCurrentValue(s!.GetShapeKeyedCollectionSource<TShape, TKey>(lens.PropName));
		}

		/// <summary>
		/// Incremental collection values are merged into the current value and written back whole,
		/// because collection lenses have no in-place path here.
		/// </summary>
		public void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			if (s is BlipDataGroupIncrementalCollectionValues incrementalValues)
			{
				lens.SetCurrentValue(incrementalValues.ApplyIncrementalChangesShapeCollectionSource<TShape>(lens.GetCurrentValue(), lens.PropName));
				return;
			}
			lens.SetCurrentValue(s!.GetShapeCollectionSource<TShape>(lens.PropName));
		}

		public void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetShapeSource<TShape>(lens.PropName));
		}

		public void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetStringSource(lens.PropName));
		}

		public void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
		{
			lens.SetCurrentValue(s!.GetLongSource(lens.PropName));
		}
	}

	/// <summary>
	/// Shortens names known to the context's vocabulary to '$' plus one character whose code is the
	/// vocabulary index plus startsAt, and expands such short forms back.
	/// </summary>
	internal static class VocabularyConversion
	{
		private const char openingChar = '$';
		private const int startsAt = 32;

		public static string ToVocabularyName(BlipDataContext context, string fullName)
		{
			int? index = context.GetVocabularyIndex(fullName);
			if (index.HasValue)
			{
				// For example, index 3 gives code 35, so the name becomes '$' followed by the
				// character with code 35; names not in the vocabulary are returned unchanged.
				int code = index.Value + startsAt;
				return new string(new[] { openingChar, (char)code });
			}
			return fullName;
		}

		public static string FromVocabularyName(BlipDataContext context, string name)
		{
			// Only the second character is decoded, so '$' followed by the character with code 35
			// gives index 3. If the name is shorter than two characters, does not start with '$',
			// or the context has no name for the index, the input is returned as is.
			if (name.Length > 1 && name[0] == openingChar)
			{
				int index = name[1] - startsAt;
				string? fullName = context.GetNameFromVocabularyIndex(index);
				if (fullName != null)
				{
					return fullName;
				}
			}
			return name;
		}
	}
#pragma warning restore CA1062 // Validate arguments of public methods
}
