/*
 * Mirrors a tree of IHasGroupPath groups so it can be snapshotted and updated from snapshot and
 * incremental messages. The constructor walks the tree by reflection to build a parallel
 * BlipDataClientGroup / BlipDataClientProp tree, indexed by full group path. It also records each
 * group's visitor dispatcher and its shape-typed properties. Process applies a full snapshot and
 * remembers which connection it came from; ProcessIncremental then applies changes only from that
 * same connection. Edits to any mirrored value raise one shared subject, which is throttled into
 * ValueChangedObservable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reflection;
using Obvilin.BlipData.Common;
using Microsoft.AspNetCore.SignalR.Client;
using Obvilin.Service.Shared.Features;
using MessagePack.Resolvers;
using MessagePack;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Immutable;
using NodaTime.TimeZones;
using System.Reflection.Metadata;
using NodaTime;
using Microsoft.Win32;

namespace Obvilin.Service.Shared.BlipData
{
	public class BlipDataClient
	{
		/// <summary>
		/// Client-side node for one group: its child groups, its value properties, and recursive
		/// snapshot export and import.
		/// </summary>
		public class BlipDataClientGroup
		{
			private readonly IHasGroupPath _group;
			private readonly BlipDataContext _context;

			/// <summary>
			/// Keyed by each child's AllComponentsName, the full path, not its last name;
			/// ToDictionary throws ArgumentException if two children share a path.
			/// </summary>
			private readonly IReadOnlyDictionary<string, BlipDataClientGroup> _subgroups;
			/// <summary>
			/// Keyed by property name; duplicate names throw in the constructor.
			/// </summary>
			private readonly IReadOnlyDictionary<string, BlipDataClientProp> _values;
			ValueHolder _valueHolder;

			public IReadOnlyDictionary<string, BlipDataClientGroup> Subgroups => _subgroups;
			public IReadOnlyDictionary<string, BlipDataClientProp> Values => _values;
			public string LastComponentName => _group.GroupPath.Name;
			public string AllComponentsName => _group.GroupPath.AllNames;

			public BlipDataClientGroup(IHasGroupPath group, IReadOnlyList<BlipDataClientGroup> subgroups, IReadOnlyList<BlipDataClientProp> values, BlipDataContext context)
			{
				_group = group;
				_context = context;
				if (group is IHasValueHolder ivh)
				{
					var valueHolder = (ValueHolder)ivh.ValueHolder;
					_valueHolder = valueHolder;
				}
				// Children are built before their parent (see Visit), so their full names are
				// already available here.
				_subgroups = subgroups.ToDictionary(g => g.AllComponentsName);
				_values = values.ToDictionary(v => v.Name);
			}

			/// <summary>
			/// Recursively exports this group; property snapshots that come back null are dropped
			/// rather than stored as empty entries.
			/// </summary>
			public BlipDataGroupModel GetSnapshot()
			{
				var groupSnapshots = Subgroups.Values.Select(gr => gr.GetSnapshot()).ToArray();
				var propSnapshots = Values.Values.Select(pr => pr.GetSnapshot()).Where(p => p != null).ToArray();
				// The group name is every path component joined with dots, unlike
				// GatherToSnapshot, which uses only the last component.
				var groupName = string.Join(".", _group.GroupPath.Path);
				return new BlipDataGroupModel(groupName, groupSnapshots, propSnapshots);
			}

			/// <summary>
			/// Pushes model values into the matching properties and subgroups; model entries with
			/// no matching name are silently skipped.
			/// </summary>
			public void VisitSnapshot(BlipDataGroupModel groupModel)
			{
				foreach (var p in groupModel.Properties)
				{
					if (Values.TryGetValue(p.Key, out var val))
					{
						val.AcceptValue(p);
					}
				}
				foreach (var sub in groupModel.SubGroups)
				{
					// Subgroups is keyed by full path, so a child matches only when the model's
					// GroupKey equals that child's full AllComponentsName.
					if (Subgroups.TryGetValue(sub.GroupKey, out var child))
					{
						child.VisitSnapshot(sub);
					}
				}
			}
		}

		private readonly IHasGroupPath _rootGroup;
		/// <summary>
		/// Hot subject: it emits once for every property change in the whole tree, and subscribers
		/// only see emissions made after they subscribe.
		/// </summary>
		private Subject<Unit> _valueChangedSubject = new Subject<Unit>();
		/// <summary>
		/// Null until the first snapshot is adopted, so every incremental message is dropped before
		/// that.
		/// </summary>
		private Guid? _lastAdoptedSnapshotConnectionID;

		/// <summary>
		/// Order matters: the context must exist before Visit and InitIncrementalSet, because both
		/// hand it to the objects they build.
		/// </summary>
		public BlipDataClient(IHasGroupPath rootGroup, IReadOnlyList<string> vocabulary)
		{
			_rootGroup = rootGroup;
			_context = new BlipDataContext(vocabulary);
			
			// Every known shape type is looked up once up front, so the context has met each of
			// them before any snapshot or update runs.
			foreach (var t in AllShapes.Types)
			{
				_context.Lookup(t);
			}
			_groupsByPath = new Dictionary<string, BlipDataClientGroup>();

			var root = Visit(rootGroup, ValueChanged);
			RootClientGroup = root;

			InitIncrementalSet();

			// Throttle emits only after 0.04 s with no new change, so a burst of edits 10 ms apart
			// yields a single notification 40 ms after the last one.
			_valueChangedObservable = _valueChangedSubject.Throttle(TimeSpan.FromSeconds(0.04));
		}

		public IObservable<Unit> ValueChangedObservable => _valueChangedObservable;

		/// <summary>
		/// The path and property name are ignored; consumers learn only that something changed, not
		/// what.
		/// </summary>
		private void ValueChanged(GroupPath path, string value)
		{
			_valueChangedSubject.OnNext(Unit.Default);

		}

		public BlipDataClientGroup RootClientGroup { get; }

		/// <summary>
		/// Builds the client node for gr depth-first and registers it in _groupsByPath by full
		/// path; children are registered before their parent.
		/// </summary>
		private BlipDataClientGroup Visit(IHasGroupPath gr, Action<GroupPath, string> whenChanged)
		{
			var type = gr.GetType();
			var resGroups = new List<BlipDataClientGroup>();
			var resValues = new List<BlipDataClientProp>();

			var groupValueType = typeof(BlipDataClientProp<>);
			ValueHolder valueHolder = null;
			if (gr is IHasValueHolder ivh)
			{
				valueHolder = (ValueHolder)ivh.ValueHolder;
			}
			// GetMutableValue is generic, so it is looked up once here and closed over each
			// property's value type inside the loop.
			var getMutableValueMethod = typeof(ValueHolder).GetMethod("GetMutableValue");
			// Each sub-item name must be a public property of the group's runtime type; properties
			// that are neither groups nor ICurrentValue<> are ignored.
			foreach (var item in gr.EnumerateSubItems())
			{
				var prop = type.GetProperty(item);
				var t = prop.PropertyType;
				if (typeof(IHasGroupPath).IsAssignableFrom(t))
				{
					var childGroup = (IHasGroupPath)prop.GetValue(gr);
					var childClientGroup = Visit(childGroup, whenChanged);
					resGroups.Add(childClientGroup);
				}
				else if (t.IsConstructedGenericType && t.GetGenericTypeDefinition() == typeof(ICurrentValue<>))
				{
					// Fetches the writable value object that backs this ICurrentValue<X> property
					// from the group's ValueHolder, keyed by the property name.
					var mutableCurrentValue = getMutableValueMethod.MakeGenericMethod(t.GenericTypeArguments[0]).Invoke(valueHolder, new object[] { prop.Name });
					var groupType = groupValueType.MakeGenericType(t.GenericTypeArguments[0]);
					// The closure captures this group's path and the property name, so a change
					// can be reported against its own location.
					Action whenValueChanged = () => whenChanged(gr.GroupPath, prop.Name);
					// Builds BlipDataClientProp<X> at runtime, because X is only known from
					// reflection; the argument order must match that class's constructor.
					var childClientProp = (BlipDataClientProp)Activator.CreateInstance(groupType, gr, prop, mutableCurrentValue, whenValueChanged, _context);
					resValues.Add(childClientProp);
				}
			}
			var childGroupRes = new BlipDataClientGroup(gr, resGroups, resValues, _context);
			// A later group with the same full path overwrites the earlier entry.
			_groupsByPath[gr.GroupPath.AllNames] = childGroupRes;
			return childGroupRes;
		}

		private Dictionary<string, BlipDataClientGroup> _groupsByPath;

		private IObservable<Unit> _valueChangedObservable;

		private BlipDataContext _context;

		/// <summary>
		/// Builds a snapshot message straight from the live groups through their visitor
		/// dispatchers; a null vocabulary is sent as an empty array.
		/// </summary>
		public BlipDataSnapshotMessage GetSnapshotFromDispatcher()
		{
			var root = _rootGroup;
			var dispatcher = new GatherPropertyDispatcher(_context);
			return new BlipDataSnapshotMessage(GatherToSnapshot(root, dispatcher, _context), _context.Vocabulary ?? Array.Empty<string>());
		}


		/// <summary>
		/// One gather dispatcher is shared across the whole recursion. Gather is called after
		/// visiting this group's properties and before recursing, so that group's properties are
		/// collected before children reuse the dispatcher.
		/// </summary>
		private BlipDataGroupModel GatherToSnapshot(IHasGroupPath group, GatherPropertyDispatcher gatherPropertyDispatcher, BlipDataContext context)
		{
			var dispatcher = group.VisitorDispatcher;
			var subGroups = new List<BlipDataGroupModel>();
			dispatcher.VisitProperties(group, gatherPropertyDispatcher, null);
			var groupPropertiesSnapshots = gatherPropertyDispatcher.Gather();

			foreach (var subgroupTuple in dispatcher.EnumerateSubGroups(group))
			{
				var subGroup = subgroupTuple.Item1;
				subGroups.Add(GatherToSnapshot(subGroup, gatherPropertyDispatcher, context));
			}
			// Groups are named by their last path component here; UpdateFromSnapshot relies on
			// that when it rebuilds child paths.
			return new BlipDataGroupModel(group.GroupPath.Name, subGroups, groupPropertiesSnapshots);
		}

		/// <summary>
		/// Per full group path: property name mapped to the shape type held by that property, used
		/// to decode collection changes.
		/// </summary>
		private IReadOnlyDictionary<string, IReadOnlyDictionary<string, Type>> _shapesProps;
		/// <summary>
		/// Per full group path: the live group and its visitor dispatcher, so incremental changes
		/// can reach a group without walking the tree.
		/// </summary>
		private IReadOnlyDictionary<string, (IHasGroupPath, IBlipDataGroupVisitorDispatcher)> _groupVisitors;
		/// <summary>
		/// Rebuilds both lookup tables from the current root; the constructor calls it once.
		/// </summary>
		public void InitIncrementalSet()
		{
			var group = _rootGroup;

			var dispatcher = new UpdatePropertyDispatcher(_context);

			var visitors = new Dictionary<string, (IHasGroupPath, IBlipDataGroupVisitorDispatcher)>();
			var shapesProps = new Dictionary<string, IReadOnlyDictionary<string, Type>>();
			InitializeUpdateFromSnapshotMapping(group, dispatcher, _context, visitors, shapesProps);
			_groupVisitors = visitors;
			_shapesProps = shapesProps;
		}

		void InitializeUpdateFromSnapshotMapping(IHasGroupPath group, UpdatePropertyDispatcher updatePropertyDispatcher, BlipDataContext context, Dictionary<string, (IHasGroupPath, IBlipDataGroupVisitorDispatcher)> groupVisitors, Dictionary<string, IReadOnlyDictionary<string, Type>> shapesProps)
		{
			// The group is recorded before its children are visited; its shape map is recorded
			// only after they return.
			groupVisitors[group.GroupPath.AllNames] = (group, group.VisitorDispatcher);
			var dispatcher = group.VisitorDispatcher;
			foreach (var subgroupTuple in dispatcher.EnumerateSubGroups(group))
			{
				var subGroup = subgroupTuple.Item1;
				InitializeUpdateFromSnapshotMapping(subGroup, updatePropertyDispatcher, context, groupVisitors, shapesProps);
			}

			// A fresh rememberer for each group, so each group's map holds only its own
			// properties.
			var visitorShapeRememberer = new ShapeRememberer();
			dispatcher.VisitProperties(group, visitorShapeRememberer, null);
			shapesProps[group.GroupPath.AllNames] = visitorShapeRememberer.RememberedShapeTypes;

		}

		/// <summary>
		/// Property visitor that records nothing but the shape type behind shape, shape-collection
		/// and keyed-shape-collection properties; every other property kind is a no-op.
		/// </summary>
		class ShapeRememberer : IBlipDataGroupPropertyVisitorDispatcher
		{
			public void VisitBoolProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{}

			public void VisitBytesProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{ }

			public void VisitDateTimeUTCProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{ }

			public void VisitGuidProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{ }

			public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
				where TShape : IBlipDataKeyShape<TShape, TKey>
			{
				// For keyed collections, only the value shape is kept; the key type is not
				// recorded.
				_associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
			}

			// for each property, remember the shape (the only property type in the model that requires remembering)
			public void VisitShapeCollectionProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{
				_associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
			}

			public void VisitShapeProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{
				_associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
			}

			public void VisitStringProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{ }

			public void VisitLongProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
			{ }

			/// <summary>
			/// Exposes the live dictionary, not a copy, so it holds whatever was visited by the
			/// time it is read.
			/// </summary>
			public IReadOnlyDictionary<string, Type> RememberedShapeTypes => _associatedShapeTypesForProperties;

			private Dictionary<string, Type> _associatedShapeTypesForProperties = new Dictionary<string, Type>();
		}

		/// <summary>
		/// Applies one incremental message. Each change is routed by its group path to that group's
		/// dispatcher, which updates only the named property.
		/// </summary>
		public void ProcessIncremental(BlipDataIncrementalUpdateMessage msg, Guid connectionID)
		{
			// Drops messages unless they come from the connection whose snapshot was last adopted;
			// a null ID never equals a Guid, so nothing passes before the first Process.
			if (!(_lastAdoptedSnapshotConnectionID == connectionID))
			{
				return;
			}
			var group = _rootGroup;
			var dispatcher = new UpdatePropertyDispatcher(_context);
			// Changes apply in order with no rollback, so if a later change throws, earlier ones
			// in the same message stay applied.
			foreach (var change in msg.Changes)
			{
				if (change is BlipDataIncrementalChangeSetProp setProp)
				{
					// The dictionary indexer throws KeyNotFoundException if the message names a
					// group path absent from the tree.
					var clientGroup = _groupsByPath[setProp.GroupPath];
					var propValue = setProp.PropValue.Value;
					var key = setProp.PropValue.Key;
					// The wire key is a vocabulary name and is translated back to the property
					// name before dispatch.
					var keyName = VocabularyConversion.FromVocabularyName(_context, key);

					var (visitableGroup, visitor) = _groupVisitors[setProp.GroupPath];
					visitor.VisitSpecificProperty(visitableGroup, keyName, dispatcher, new BlipDataGroupIncrementalValues(setProp, _context));
				}
				else if (change is BlipDataIncrementalChangeCollectionChangesItemProp ccip)
				{
					var clientGroup = _groupsByPath[ccip.GroupPath];
					var (visitableGroup, visitor) = _groupVisitors[ccip.GroupPath];
					var key = ccip.PropertyName;
					var keyName = VocabularyConversion.FromVocabularyName(_context, key);
					
					// Collection items carry no type, so the shape type recorded by
					// InitIncrementalSet for this group and property is supplied to decode them.
					var updateCollection = new BlipDataGroupIncrementalCollectionValues(ccip, _shapesProps[ccip.GroupPath][keyName], _context);
					visitor.VisitSpecificProperty(visitableGroup, keyName, dispatcher, updateCollection);
				}
				else if (change is BlipDataIncrementalChangeKeyedCollectionChangesItemProp kccp)
				{
					var clientGroup = _groupsByPath[kccp.GroupPath];
					var (visitableGroup, visitor) = _groupVisitors[kccp.GroupPath];
					var key = kccp.PropertyName;
					var keyName = VocabularyConversion.FromVocabularyName(_context, key);
					var shapeType = _shapesProps[kccp.GroupPath][keyName];
					var updateCollection = new BlipDataGroupIncrementalKeyedCollectionValues(kccp, shapeType, _context);
					visitor.VisitSpecificProperty(visitableGroup, keyName, dispatcher, updateCollection);
				}
				else
				{
					// Any other change kind stops processing with an exception.
					throw new ArgumentOutOfRangeException(nameof(change));
				}
			}
		}

		/// <summary>
		/// Replaces all state from a full snapshot: it resets the vocabulary, clears the group
		/// tree, applies the model, and only then records the connection ID.
		/// </summary>
		public void Process(BlipDataSnapshotMessage msg, Guid connectionID)
		{
			// The vocabulary must be swapped first, because the update dispatcher resolves names
			// through the context.
			_context.ResetVocabulary(msg.Vocabulary);
			var group = _rootGroup;
			// Clearing first means values absent from the snapshot do not survive from earlier
			// state.
			HasGroupPathResetter.ResetToCleanSlate(group);
			var dispatcher = new UpdatePropertyDispatcher(_context);
			UpdateFromSnapshot(group, msg.Root, dispatcher, _context);
			// Recorded only if applying the snapshot did not throw, so incremental updates are
			// accepted only after a complete snapshot.
			_lastAdoptedSnapshotConnectionID = connectionID;
		}

		/// <summary>
		/// Pushes one model level into the live group, then recurses into the subgroups the model
		/// names.
		/// </summary>
		private void UpdateFromSnapshot(IHasGroupPath group, BlipDataGroupModel groupModel, UpdatePropertyDispatcher updatePropertyDispatcher, BlipDataContext context)
		{
			var dispatcher = group.VisitorDispatcher;
			dispatcher.VisitProperties(group, updatePropertyDispatcher, new BlipDataGroupModelValues(groupModel, context));

			foreach (var subGroup in groupModel.SubGroups)
			{
				// The child's full path is rebuilt from the parent's path plus the model's
				// last-component key; for example, parent "Settings" and key "Audio" give
				// "Settings.Audio".
				var subgroupTuple = dispatcher.FindSubGroup(group, group.GroupPath.AllNames + "." + subGroup.GroupKey);
				// Model subgroups with no matching live group are skipped.
				if (subgroupTuple.HasValue)
				{
					var (subGroup1, _) = subgroupTuple.Value;
					UpdateFromSnapshot(subGroup1, subGroup, updatePropertyDispatcher, context);
				}
			}
		}

		/// <summary>
		/// Untyped base for one mirrored value property; the generic subclass supplies ElementType,
		/// which GetSnapshot and AcceptValue switch on.
		/// </summary>
		public abstract class BlipDataClientProp
		{
			private readonly IHasGroupPath _container;
			private readonly PropertyInfo _prop;
			/// <summary>
			/// Kept as object because the element type varies; GetSpecificValue casts it back to
			/// MutableCurrentValue&lt;T&gt;.
			/// </summary>
			private readonly object _mutableCurrentValue;
			private readonly BlipDataContext _context;
			private readonly string _name;
			public string Name => _name;

			public abstract Type ElementType { get; }

			public BlipDataClientProp(IHasGroupPath container, PropertyInfo prop, object mutableCurrentValue, BlipDataContext context)
			{
				_container = container;
				_prop = prop;
				_mutableCurrentValue = mutableCurrentValue;
				_context = context;
				_name = prop.Name;
			}

			/// <summary>
			/// Reads the property itself from the container by reflection, not the stored mutable
			/// value.
			/// </summary>
			public object GetObjectValue()
			{
				return _prop.GetValue(_container);
			}

			/// <summary>
			/// Throws InvalidCastException if T differs from the type the value was created with,
			/// including a nullable versus non-nullable mismatch.
			/// </summary>
			private MutableCurrentValue<T> GetSpecificValue<T>()
			{
				return (MutableCurrentValue<T>)_mutableCurrentValue;
			}

			/// <summary>
			/// Each item is snapshotted with the same shape type; only its properties are kept, and
			/// the shape name is stored once for the whole collection.
			/// </summary>
			public BlipDataPropValueShapeCollectionModel GetSnapshotShapeCollection<T>(MutableCurrentValue<Collection<T>> mutableCurrentValue, BlipDataShapeType shapeType) where T : IBlipDataShape
			{
				var shapes = mutableCurrentValue.Value.Select(v => GetSnapshotShapeDirect<T>(v, shapeType)).ToArray();
				return new BlipDataPropValueShapeCollectionModel(shapeType.ShapeName, shapes.Select(v => v.Properties).ToArray());
			}

			/// <summary>
			/// Returns a Guid model for Guid keys and throws NotImplementedException for any other
			/// key type.
			/// </summary>
			public BlipDataPropValueModel GetValueForKeyedCollectionKey<TKey>(TKey key)
			{
				if (typeof(TKey) == typeof(Guid))
				{
					return new BlipDataPropValueGuidModel((Guid)(object)key);
				}
				throw new NotImplementedException("Keyed collections with key types other than Guid");
			}

			public BlipDataPropValueShapeKeyedCollectionModel GetSnapshotShapeKeyedCollection<TKey, TValue>(MutableCurrentValue<Dictionary<TKey, TValue>> mutableCurrentValue, BlipDataShapeType shapeType) where TValue : IBlipDataShape
			{
				// Each key goes through GetValueForKeyedCollectionKey, so a non-Guid key throws
				// before the key type below is worked out.
				var loose = mutableCurrentValue.Value.ToDictionary(kvp => GetValueForKeyedCollectionKey(kvp.Key), kvp => GetSnapshotShapeDirect(kvp.Value, shapeType).Properties);

				// Maps TKey to the wire key-type enum; any type besides Guid, string or long
				// throws ArgumentException.
				var keyType = typeof(Guid) == typeof(TKey) ? BlipDataPropKeyedCollectionKeyType.Guid
					: typeof(string) == typeof(TKey) ? BlipDataPropKeyedCollectionKeyType.String
					: typeof(long) == typeof(TKey) ? BlipDataPropKeyedCollectionKeyType.Long
					: throw new ArgumentException("Keyed collection must have Guid, long or string key");

				return new BlipDataPropValueShapeKeyedCollectionModel(shapeType.ShapeName, keyType, loose);
			}

			private BlipDataPropValueShapeModel GetSnapshotShapeDirect<T>(T shape, BlipDataShapeType shapeType) where T : IBlipDataShape
			{
				return shapeType.Snapshot(shape);
			}

			private BlipDataPropValueShapeModel GetSnapshotShape<T>(MutableCurrentValue<T> mutableCurrentValue, BlipDataShapeType shapeType) where T : IBlipDataShape
			{
				return shapeType.Snapshot(mutableCurrentValue.Value);
			}

			/// <summary>
			/// Converts the current value into a wire model by testing ElementType against each
			/// supported type; any unsupported type throws ArgumentOutOfRangeException.
			/// </summary>
			public BlipDataPropModel GetSnapshot()
			{
				BlipDataPropValueModel val;
				if (ElementType == typeof(bool))
				{
					val = new BlipDataPropValueBoolModel(GetSpecificValue<bool>().Value);
				}
				else if (ElementType == typeof(bool?))
				{
					// Nullable and non-nullable variants map to the same model type.
					val = new BlipDataPropValueBoolModel(GetSpecificValue<bool?>().Value);
				}
				else if (ElementType == typeof(byte[]))
				{
					val = new BlipDataPropValueBytesModel(GetSpecificValue<byte[]>().Value);
				}
				else if (ElementType == typeof(DateTime))
				{
					val = new BlipDataPropValueDateTimeUTCModel(GetSpecificValue<DateTime>().Value);
				}
				else if (ElementType == typeof(DateTime?))
				{
					val = new BlipDataPropValueDateTimeUTCModel(GetSpecificValue<DateTime?>().Value);
				}
				else if (ElementType == typeof(Guid))
				{
					val = new BlipDataPropValueGuidModel(GetSpecificValue<Guid>().Value);
				}
				else if (ElementType == typeof(Guid?))
				{
					val = new BlipDataPropValueGuidModel(GetSpecificValue<Guid?>().Value);
				}
				else if (ElementType == typeof(string))
				{
					val = new BlipDataPropValueStringModel(GetSpecificValue<string>().Value);
				}
				else if (ElementType == typeof(long))
				{
					val = new BlipDataPropValueLongModel(GetSpecificValue<long>().Value);
				}
				else if (ElementType == typeof(long?))
				{
					val = new BlipDataPropValueLongModel(GetSpecificValue<long?>().Value);
				}
				else if (ElementType.IsConstructedGenericType && typeof(Collection<>).IsAssignableFrom(ElementType.GetGenericTypeDefinition()))
				{
					// Collections are supported only when their item type is a shape; their typed
					// snapshot helpers are reached by reflection because the item type is known
					// only at runtime.
					var gen = ElementType.GenericTypeArguments[0];
					var getSpecificMethodInfo = typeof(BlipDataClientProp).GetMethod(nameof(GetSpecificValue), BindingFlags.NonPublic | BindingFlags.Instance);
					if (typeof(IBlipDataShape).IsAssignableFrom(gen))
					{
						var shapeType = _context.Lookup(gen)!;
						// GetSpecificValue is closed over the full collection type, since the
						// stored value is a MutableCurrentValue of the collection.
						var specificPropValue = getSpecificMethodInfo.MakeGenericMethod(ElementType).Invoke(this, null);
						val = (BlipDataPropValueShapeCollectionModel)typeof(BlipDataClientProp).GetMethod(nameof(GetSnapshotShapeCollection)).MakeGenericMethod(gen).Invoke(this, new[] { specificPropValue, shapeType });
					}
					else
					{
						throw new ArgumentOutOfRangeException();
					}
				}
				else if (ElementType.IsConstructedGenericType && typeof(Dictionary<,>).IsAssignableFrom(ElementType.GetGenericTypeDefinition()))
				{
					// For dictionaries, the key and value types are both needed to close
					// GetSnapshotShapeKeyedCollection.
					var genKey = ElementType.GenericTypeArguments[0];
					var genValue = ElementType.GenericTypeArguments[1];
					var getSpecificMethodInfo = typeof(BlipDataClientProp).GetMethod(nameof(GetSpecificValue), BindingFlags.NonPublic | BindingFlags.Instance);
					if (typeof(IBlipDataShape).IsAssignableFrom(genValue))
					{
						var shapeType = _context.Lookup(genValue)!;
						var specificPropValue = getSpecificMethodInfo.MakeGenericMethod(ElementType).Invoke(this, null);
						val = (BlipDataPropValueShapeKeyedCollectionModel)typeof(BlipDataClientProp).GetMethod(nameof(GetSnapshotShapeKeyedCollection)).MakeGenericMethod(genKey, genValue).Invoke(this, new[] { specificPropValue, shapeType });
					}
					else
					{
						throw new ArgumentOutOfRangeException();
					}
				}

				else if (typeof(IBlipDataShape).IsAssignableFrom(ElementType))
				{
					// A single shape value is snapshotted through GetSnapshotShape, also closed by
					// reflection over the concrete shape type.
					var shapeType = _context.Lookup(ElementType)!;
					var getSpecificPropValueInfo = typeof(BlipDataClientProp).GetMethod(nameof(GetSpecificValue), BindingFlags.NonPublic | BindingFlags.Instance);
					var specificPropValue = getSpecificPropValueInfo.MakeGenericMethod(ElementType).Invoke(this, null);
					val = (BlipDataPropValueShapeModel)typeof(BlipDataClientProp).GetMethod(nameof(GetSnapshotShape), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(ElementType).Invoke(this, new object[] { specificPropValue, shapeType });
					
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}

				return new BlipDataPropModel(_prop.Name, val);
			}

			/// <summary>
			/// Writes one incoming model into the stored value. Scalars are written through the
			/// nullable type, so a bool, DateTime, Guid or long property must have been created as
			/// the nullable type, or the cast throws.
			/// </summary>
			public void AcceptValue(BlipDataPropModel pm)
			{
				var value = pm.Value;
				switch (value)
				{
					case BlipDataPropValueBoolModel bvm:
						GetSpecificValue<bool?>().Update(bvm.Value);
						break;
					case BlipDataPropValueBytesModel bvm:
						GetSpecificValue<byte[]>().Update(bvm.Value);
						break;
					case BlipDataPropValueDateTimeUTCModel datetimeUTC:
						GetSpecificValue<DateTime?>().Update(datetimeUTC.Value);
						break;
					case BlipDataPropValueGuidModel guidValue:
						GetSpecificValue<Guid?>().Update(guidValue.Value);
						break;
					case BlipDataPropValueStringModel stringValue:
						GetSpecificValue<string>().Update(stringValue.Value);
						break;
					case BlipDataPropValueLongModel longValue:
						GetSpecificValue<long?>().Update(longValue.Value);
						break;
					case BlipDataPropValueShapeCollectionModel collectionShapeValue:
						// An unknown shape name is ignored silently rather than raised as an
						// error.
						var shapeType1 = _context.Lookup(collectionShapeValue.ShapeType);
						if (shapeType1 == null)
						{
							return;
						}
						// The target is looked up as Collection<shape>, so this matches only
						// values stored with exactly that collection type.
						var collectionType = typeof(Collection<>).MakeGenericType(shapeType1.ShapeType);
						object collection = shapeType1.FormCollection(collectionShapeValue);
						object target = typeof(BlipDataClientProp).GetMethod(nameof(GetSpecificValue), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(collectionType).Invoke(this, null);
						// Update is called by name through reflection, because the target's
						// generic type is known only at runtime.
						target.GetType().GetMethod("Update").Invoke(target, new[] { collection });
						break;
					case BlipDataPropValueShapeModel singleShape:
						var shapeType = _context.Lookup(singleShape.ShapeType);
						if (shapeType == null)
						{
							return;
						}
						var shape = shapeType.FormShape(singleShape);
						var target1 = typeof(BlipDataClientProp).GetMethod(nameof(GetSpecificValue), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(shapeType.ShapeType).Invoke(this, null);
						target1.GetType().GetMethod("Update").Invoke(target1, new[] { shape });
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Typed property whose T fixes ElementType; Visit creates it through reflection for each
		/// ICurrentValue&lt;T&gt; property.
		/// </summary>
		public class BlipDataClientProp<T> : BlipDataClientProp
		{
			/// <summary>
			/// Casts the reflected property value, so it throws if that property does not hold a
			/// MutableCurrentValue&lt;T&gt;.
			/// </summary>
			public MutableCurrentValue<T> GetValue()
			{
				return (MutableCurrentValue<T>)GetObjectValue();
			}
			public BlipDataClientProp(IHasGroupPath container, PropertyInfo prop, MutableCurrentValue<T> mutableCurrentValue, Action whenChanged, BlipDataContext context) : base(container, prop, mutableCurrentValue, context)
			{
				// Each emission of the value calls whenChanged, which feeds the client's throttled
				// change stream; the subscription handle is discarded, so it lasts as long as the
				// value does.
				_ = mutableCurrentValue.Subscribe(_ => whenChanged());
			}

		public override Type ElementType => typeof(T);
		}
	}
}
