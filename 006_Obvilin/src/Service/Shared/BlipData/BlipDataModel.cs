/*
 * Defines the MessagePack wire model for a tree of grouped properties. A snapshot message carries
 * the whole tree plus a list of strings named Vocabulary. An incremental update message carries a
 * list of changes: set a property, edit an ordered collection property, or edit a keyed collection
 * property, each inside the group named by a path string. Every type uses integer keys, so a
 * property's [Key] number is its position on the wire, and every abstract base lists its subtypes
 * by Union tag; both numbers must stay fixed for data written by one side to be readable by the
 * other. Several value types implement ICustomDumpable, and the property model passes its key down
 * to the nested value through the dump context.
 */
using System.Collections.Generic;
using System.Text;
using MessagePack;
using Obvilin.Core.Common;

namespace Obvilin.Service.Shared.BlipData
{
	/// <summary>
	/// Pairs two variants of one snapshot, Full and DuringSetup; nothing in this file builds them
	/// or relates their contents.
	/// </summary>
	public record BlipDataSnapshots(BlipDataSnapshotMessage Full, BlipDataSnapshotMessage DuringSetup);

	public record BlipDataIncrementalUpdates(
		BlipDataIncrementalUpdateMessage Full,
		BlipDataIncrementalUpdateMessage DuringSetup);

	/// <summary>
	/// The Union tag, 0 or 1, is written ahead of the payload so a reader of BlipDataMessage can
	/// tell a snapshot from an incremental update.
	/// </summary>
	[MessagePackObject(false)]
	[Union(0, typeof(BlipDataSnapshotMessage))]
	[Union(1, typeof(BlipDataIncrementalUpdateMessage))]
	public abstract class BlipDataMessage { }

	[MessagePackObject(false)]
	public class BlipDataSnapshotMessage : BlipDataMessage
	{
		/// <summary>
		/// The parameters line up with keys 0 and 1, so MessagePack can build this get-only object
		/// through the constructor when it deserializes.
		/// </summary>
		public BlipDataSnapshotMessage(
			BlipDataGroupModel root,
			IReadOnlyList<string> vocabulary)
		{
			Root = root;
			Vocabulary = vocabulary;
		}

		[Key(0)]
		public BlipDataGroupModel Root { get; }

		[Key(1)]
		public IReadOnlyList<string> Vocabulary { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalUpdateMessage : BlipDataMessage
	{
		public BlipDataIncrementalUpdateMessage(
			IReadOnlyList<BlipDataIncrementalChange> changes)
		{
			Changes = changes;
		}

		[Key(0)]
		public IReadOnlyList<BlipDataIncrementalChange> Changes { get; }
	}

	/// <summary>
	/// Each of the three change kinds names its target group by a GroupPath string.
	/// </summary>
	[MessagePackObject(false)]
	[Union(0, typeof(BlipDataIncrementalChangeSetProp))]
	[Union(1, typeof(BlipDataIncrementalChangeCollectionChangesItemProp))]
	[Union(2, typeof(BlipDataIncrementalChangeKeyedCollectionChangesItemProp))]
	public abstract class BlipDataIncrementalChange { }

	[MessagePackObject(false)]
	public class BlipDataIncrementalChangeSetProp : BlipDataIncrementalChange
	{
		/// <summary>
		/// Carries a complete BlipDataPropModel, key and value together, whereas the collection
		/// changes carry a property name plus a list of edits.
		/// </summary>
		public BlipDataIncrementalChangeSetProp(
			string groupPath,
			BlipDataPropModel propValue)
		{
			GroupPath = groupPath;
			PropValue = propValue;
		}

		[Key(0)]
		public string GroupPath { get; }

		[Key(1)]
		public BlipDataPropModel PropValue { get; }
	}

	/// <summary>
	/// Index-based edits to an ordered collection property, with tags 0 to 4 fixed on the wire.
	/// </summary>
	[MessagePackObject(false)]
	[Union(0, typeof(BlipDataIncrementalCollectionChangeAdd))]
	[Union(1, typeof(BlipDataIncrementalCollectionChangeReplace))]
	[Union(2, typeof(BlipDataIncrementalCollectionChangeRemove))]
	[Union(3, typeof(BlipDataIncrementalCollectionChangeMoved))]
	[Union(4, typeof(BlipDataIncrementalCollectionChangeClear))]
	public abstract class BlipDataIncrementalCollectionChange { }

	[MessagePackObject(false)]
	public class BlipDataIncrementalCollectionChangeAdd : BlipDataIncrementalCollectionChange
	{
		/// <summary>
		/// Unlike Replace, Value is a list, so one Add holds several values for a single Index.
		/// </summary>
		public BlipDataIncrementalCollectionChangeAdd(
			int index,
			IReadOnlyList<BlipDataPropValueModel> value)
		{
			Index = index;
			Value = value;
		}

		[Key(0)]
		public int Index { get; }

		[Key(1)]
		public IReadOnlyList<BlipDataPropValueModel> Value { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalCollectionChangeReplace : BlipDataIncrementalCollectionChange
	{
		public BlipDataIncrementalCollectionChangeReplace(
			int index,
			BlipDataPropValueModel value)
		{
			Index = index;
			Value = value;
		}

		[Key(0)]
		public int Index { get; }

		[Key(1)]
		public BlipDataPropValueModel Value { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalCollectionChangeRemove : BlipDataIncrementalCollectionChange
	{
		/// <summary>
		/// Removal is given as a start Index and a Count rather than by the values removed.
		/// </summary>
		public BlipDataIncrementalCollectionChangeRemove(
			int index,
			int count)
		{
			Index = index;
			Count = count;
		}

		[Key(0)]
		public int Index { get; }

		[Key(1)]
		public int Count { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalCollectionChangeMoved : BlipDataIncrementalCollectionChange
	{
		/// <summary>
		/// Holds only two positions and no value, so the moved item itself is not sent again.
		/// </summary>
		public BlipDataIncrementalCollectionChangeMoved(
			int previousIndex,
			int newIndex)
		{
			PreviousIndex = previousIndex;
			NewIndex = newIndex;
		}

		[Key(0)]
		public int PreviousIndex { get; }

		[Key(1)]
		public int NewIndex { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalCollectionChangeClear : BlipDataIncrementalCollectionChange
	{
		public BlipDataIncrementalCollectionChangeClear(
			bool dummy)
		{
			Dummy = dummy;
		}

		[Key(0)]
		public bool Dummy { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalChangeCollectionChangesItemProp : BlipDataIncrementalChange
	{
		/// <summary>
		/// Changes is a list, so several edits to the same property in the same group travel in one
		/// change.
		/// </summary>
		public BlipDataIncrementalChangeCollectionChangesItemProp(
			string groupPath,
			string propertyName,
			IReadOnlyList<BlipDataIncrementalCollectionChange> changes)
		{
			GroupPath = groupPath;
			PropertyName = propertyName;
			Changes = changes;
		}

		[Key(0)]
		public string GroupPath { get; }

		[Key(1)]
		public string PropertyName { get; }

		[Key(2)]
		public IReadOnlyList<BlipDataIncrementalCollectionChange> Changes { get; }
	}

	[MessagePackObject(false)]
	[Union(0, typeof(BlipDataIncrementalKeyedCollectionChangeSet))]
	[Union(1, typeof(BlipDataIncrementalKeyedCollectionChangeRemove))]
	public abstract class BlipDataIncrementalKeyedCollectionChange { }

	[MessagePackObject(false)]
	public class BlipDataIncrementalKeyedCollectionChangeSet : BlipDataIncrementalKeyedCollectionChange
	{
		/// <summary>
		/// Objects maps each key value to that entry's list of properties, and RemoveAllOthers is a
		/// separate flag sent with the map.
		/// </summary>
		public BlipDataIncrementalKeyedCollectionChangeSet(
			IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects,
			bool removeAllOthers)
		{
			Objects = objects;
			RemoveAllOthers = removeAllOthers;
		}

		[Key(0)]
		public IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> Objects { get; }

		[Key(1)]
		public bool RemoveAllOthers { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalKeyedCollectionChangeRemove : BlipDataIncrementalKeyedCollectionChange
	{
		/// <summary>
		/// Entries are removed by key value alone, with no property data attached.
		/// </summary>
		public BlipDataIncrementalKeyedCollectionChangeRemove(
			IReadOnlyList<BlipDataPropValueModel> keys)
		{
			Keys = keys;
		}

		[Key(0)]
		public IReadOnlyList<BlipDataPropValueModel> Keys { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataIncrementalChangeKeyedCollectionChangesItemProp : BlipDataIncrementalChange
	{
		public BlipDataIncrementalChangeKeyedCollectionChangesItemProp(
			string groupPath,
			string propertyName,
			IReadOnlyList<BlipDataIncrementalKeyedCollectionChange> changes)
		{
			GroupPath = groupPath;
			PropertyName = propertyName;
			Changes = changes;
		}

		[Key(0)]
		public string GroupPath { get; }

		[Key(1)]
		public string PropertyName { get; }

		[Key(2)]
		public IReadOnlyList<BlipDataIncrementalKeyedCollectionChange> Changes { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataGroupModel
	{
		/// <summary>
		/// Recursive: each group holds subgroups of the same type plus its own properties, so a
		/// snapshot's Root spans the whole tree.
		/// </summary>
		public BlipDataGroupModel(
			string groupKey,
			IReadOnlyList<BlipDataGroupModel> subGroups,
			IReadOnlyList<BlipDataPropModel> properties)
		{
			GroupKey = groupKey;
			SubGroups = subGroups;
			Properties = properties;
		}

		[Key(0)]
		public string GroupKey { get; }

		[Key(1)]
		public IReadOnlyList<BlipDataGroupModel> SubGroups { get; }

		[Key(2)]
		public IReadOnlyList<BlipDataPropModel> Properties { get; }
	}

	[MessagePackObject(false)]
	public class BlipDataPropModel : ICustomDumpable
	{
		public BlipDataPropModel(
			string key,
			BlipDataPropValueModel value)
		{
			Key = key;
			Value = value;
		}

		[Key(0)]
		public string Key { get; }

		[Key(1)]
		public BlipDataPropValueModel Value { get; }

		/// <summary>
		/// Writes "Key=" itself, then pushes Key under the info name "Key" before dumping Value.
		/// The string and long value dumps read that info back through PeekInfo, so the push must
		/// come first.
		/// </summary>
		public void Dump(StringBuilder sb, ICustomDumpableContext context)
		{
			sb.Append(Key);
			sb.Append('=');
			context.PushInfo("Key", Key);
			context.DumpObject(Value, Key);
		}
	}

	/// <summary>
	/// Tags do not follow declaration order: the long model uses 8 while the others use 0 to 7. A
	/// new subtype therefore needs an unused tag, and no existing tag may be renumbered.
	/// </summary>
	[MessagePackObject(false)]
	[Union(0, typeof(BlipDataPropValueBoolModel))]
	[Union(1, typeof(BlipDataPropValueStringModel))]
	[Union(8, typeof(BlipDataPropValueLongModel))]
	[Union(2, typeof(BlipDataPropValueDateTimeUTCModel))]
	[Union(3, typeof(BlipDataPropValueBytesModel))]
	[Union(4, typeof(BlipDataPropValueGuidModel))]
	[Union(5, typeof(BlipDataPropValueShapeModel))]
	[Union(6, typeof(BlipDataPropValueShapeCollectionModel))]
	[Union(7, typeof(BlipDataPropValueShapeKeyedCollectionModel))]
	public abstract class BlipDataPropValueModel { }

	[MessagePackObject(false)]
	public class BlipDataPropValueBoolModel : BlipDataPropValueModel, ICustomDumpable
	{
		public BlipDataPropValueBoolModel(
			bool? value)
		{
			Value = value;
		}

		[Key(0)]
		public bool? Value { get; }

		/// <summary>
		/// Writes Y or N when a value is set and the marker (bool)null when it is not, so null is
		/// never printed as false.
		/// </summary>
		public void Dump(StringBuilder sb, ICustomDumpableContext context)
		{
			if (Value.HasValue)
			{
				sb.Append(Value.Value ? 'Y' : 'N');
			}
			else
			{
				sb.Append("(bool)null");
			}
		}
	}

	[MessagePackObject(false)]
	public class BlipDataPropValueStringModel : BlipDataPropValueModel, ICustomDumpable
	{
		public BlipDataPropValueStringModel(
			string value)
		{
			Value = value;
		}

		[Key(0)]
		public string Value { get; }

		public void Dump(StringBuilder sb, ICustomDumpableContext context)
		{
			// Depends on the enclosing BlipDataPropModel.Dump having pushed the "Key" info before
			// this runs.
			context.DumpObject(Value, context.PeekInfo("Key"));
		}
	}

	[MessagePackObject(false)]
	public class BlipDataPropValueLongModel : BlipDataPropValueModel, ICustomDumpable
	{
		public BlipDataPropValueLongModel(
			long? value)
		{
			Value = value;
		}

		[Key(0)]
		public long? Value { get; }

		public void Dump(StringBuilder sb, ICustomDumpableContext context)
		{
			// Uses the same lookup of the pushed "Key" info as the string model and passes the
			// nullable long unchanged.
			context.DumpObject(Value, context.PeekInfo("Key"));
		}
	}

	[MessagePackObject(false)]
	public class BlipDataPropValueDateTimeUTCModel : BlipDataPropValueModel, ICustomDumpable
	{
		public BlipDataPropValueDateTimeUTCModel(
			System.DateTime? value)
		{
			Value = value;
		}

		[Key(0)]
		public System.DateTime? Value { get; }

		public void Dump(StringBuilder sb, ICustomDumpableContext context)
		{
			if (Value.HasValue)
			{
				// Uses a fixed year-month-day hour:minute:second pattern with five
				// fractional-second digits; an unset value prints (date)null instead.
				sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, Value.Value.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
			}
			else
			{
				sb.Append("(date)null");
			}
		}
	}
}
