/*
 * Keeps a tree of BlipDataGroup objects in step with snapshot and incremental messages, and can
 * turn that tree back into a snapshot. The constructor calls Lookup on the context for each shape
 * type, builds the client group tree through Visit with ValueChanged as the callback, and then
 * builds two maps keyed by group path. One map holds each group with its visitor dispatcher, the
 * other the shape type of each shape property. Process must adopt a snapshot before
 * ProcessIncremental applies anything, and only changes from that snapshot's connection are
 * applied. Value changes go into a subject that is exposed throttled.
 */
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    public partial class BlipDataClient
    {
        /// <summary>
        /// Root of every tree walk; snapshots reset and rewrite this same instance rather than
        /// replacing it.
        /// </summary>
        private readonly BlipDataGroup _rootGroup;
        /// <summary>
        /// Turns vocabulary names into property names; Process resets its vocabulary from each
        /// snapshot.
        /// </summary>
        private readonly BlipDataContext _context;
        /// <summary>
        /// Null until the first snapshot is adopted; ProcessIncremental drops any message whose
        /// connection differs from this one.
        /// </summary>
        private Guid? _lastAdoptedSnapshotConnectionID;
        /// <summary>
        /// Client groups keyed by joined path; ProcessIncremental indexes it directly, so an
        /// unknown path throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, BlipDataClientGroup> _groupsByPath;
        /// <summary>
        /// Gets one Unit for every value change reported through ValueChanged.
        /// </summary>
        private readonly Subject<Unit> _valueChangedSubject = new Subject<Unit>();
        private readonly IObservable<Unit> _valueChangedObservable;
        /// <summary>
        /// Built by InitIncrementalSet: joined group path to the group and its visitor dispatcher,
        /// so an incremental change can reach its group without walking the tree.
        /// </summary>
        private IReadOnlyDictionary<string, (BlipDataGroup group, IBlipDataGroupVisitorDispatcher updatePropsDispatcher)> _groupVisitors;
        /// <summary>
        /// Per joined group path, shape-typed property name to shape type; only shape, shape
        /// collection and keyed collection properties appear.
        /// </summary>
        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, Type>> _shapesProps;

        /// <summary>
        /// Step order matters: the context must exist before Visit and the maps are built, and the
        /// throttled observable is created last.
        /// </summary>
        public BlipDataClient(BlipDataGroup rootGroup, IReadOnlyList<string> vocabulary)
        {
            _rootGroup = rootGroup;
            _context = new BlipDataContext(vocabulary);

            foreach (var t in AllShapes.Types)
            {
                _context.Lookup(t);
            }

            _groupsByPath = new Dictionary<string, BlipDataClientGroup>();
            var root = Visit(rootGroup, ValueChanged);
            RootClientGroup = root;

            InitIncrementalSet();


            // Throttle emits only after 40 ms with no further signal: changes at 0, 10 and 20 ms
            // give a single notification at about 60 ms.
            _valueChangedObservable = _valueChangedSubject.Throttle(TimeSpan.FromSeconds(0.04));
        }


        /// <summary>
        /// Rebuilds both lookup maps from the current root tree. The new dictionaries are filled
        /// completely before they replace the fields.
        /// </summary>
        public void InitIncrementalSet()
        {
            var group = _rootGroup;
            var updatePropertyDispatcher = new UpdatePropertyDispatcher(_context);

            var groupVisitors = new Dictionary<string, (BlipDataGroup group, IBlipDataGroupVisitorDispatcher updatePropsDispatcher)>();
            var shapesProps = new Dictionary<string, IReadOnlyDictionary<string, Type>>();
            InitializeUpdateFromSnapshotMapping(group, updatePropertyDispatcher, _context, groupVisitors, shapesProps);

            _groupVisitors = groupVisitors;
            _shapesProps = shapesProps;
        }
        /// <summary>
        /// Depth-first walk that registers the group under its joined path (a repeated path
        /// overwrites the earlier entry), recurses into every subgroup, and then records this
        /// group's shape property types.
        /// </summary>
        private void InitializeUpdateFromSnapshotMapping(BlipDataGroup group, UpdatePropertyDispatcher updatePropertyDispatcher, BlipDataContext context, Dictionary<string, (BlipDataGroup group, IBlipDataGroupVisitorDispatcher updatePropsDispatcher)> groupVisitors, Dictionary<string, IReadOnlyDictionary<string, Type>> shapesProps)
        {
            groupVisitors[group.GetPath().GetJoinedName()] = (group, group.VisitorDispatcher);
            var gvd = group.VisitorDispatcher;

            foreach(var (subGroup, visDispatcher) in gvd.EnumerateSubGroups(group))
            {
                InitializeUpdateFromSnapshotMapping(subGroup, updatePropertyDispatcher, context, groupVisitors, shapesProps);
            }

            // A new ShapeRememberer per group keeps each group's map limited to its own
            // properties; null is passed for values because only the property types are read.
            var shapeRememberer = new ShapeRememberer();
            gvd.VisitProperties(group, shapeRememberer, null);
            shapesProps[group.GetPath().GetJoinedName()] = shapeRememberer.RememberedShapeTypes;
        }

        /// <summary>
        /// Applies an incremental update to groups already filled by a snapshot from the same
        /// connection.
        /// </summary>
        public void ProcessIncremental(BlipDataIncrementalUpdateMessage msg, Guid connectionID)
        {
            // Example: after a snapshot on connection X, an update arriving on connection Y, or
            // any update before the first snapshot, returns without changing anything.
            if(_lastAdoptedSnapshotConnectionID == null || _lastAdoptedSnapshotConnectionID != connectionID)
            {
                return;
            }

            var rootGroup = _rootGroup;
            var context = _context;

            var updatePropertyDispatcher = new UpdatePropertyDispatcher(context);

            // Changes are applied in message order. Each case finds the group by path, converts
            // the vocabulary-encoded property name and visits only that one property.
            foreach (var change in msg.Changes)
            {
                switch (change)
                {
                    // Single value set: the change is wrapped so the update dispatcher reads its
                    // value as it would a snapshot value.
                    case BlipDataIncrementalChangeSetProp setProp:
                        {
                            var client = _groupsByPath[setProp.GroupPath];
                            var (correspondingGroup, updatePropsDispatcher) = _groupVisitors[setProp.GroupPath];
                            var val = setProp.PropValue.Value;
                            var propNameOctets = setProp.PropValue.Key;
                            var propName = VocabularyConversion.FromVocabularyName(context, propNameOctets);
                            updatePropsDispatcher.VisitSpecificProperty(correspondingGroup, propName, updatePropertyDispatcher, new BlipDataGroupIncrementalValues(setProp, context));
                            break;
                        }
                    // Collection item changes need the element shape type, taken from
                    // _shapesProps; a property name missing there throws KeyNotFoundException.
                    case BlipDataIncrementalChangeCollectionChangesItemProp itemPropChanges:
                        {
                            var client = _groupsByPath[itemPropChanges.GroupPath];
                            var (correspondingGroup, updatePropsDispatcher) = _groupVisitors[itemPropChanges.GroupPath];
                            var propNameOctets = itemPropChanges.PropertyName;
                            var propName = VocabularyConversion.FromVocabularyName(context, propNameOctets);
                            var incremental = new BlipDataGroupIncrementalCollectionValues(itemPropChanges, _shapesProps[itemPropChanges.GroupPath][propName], context);
                            updatePropsDispatcher.VisitSpecificProperty(correspondingGroup, propName, updatePropertyDispatcher, incremental);
                            break;
                        }
                    // Same as the collection case, but the change is wrapped with the
                    // keyed-collection value reader.
                    case BlipDataIncrementalChangeKeyedCollectionChangesItemProp itemPropChanges:
                        {
                            var client = _groupsByPath[itemPropChanges.GroupPath];
                            var (correspondingGroup, updatePropsDispatcher) = _groupVisitors[itemPropChanges.GroupPath];
                            var propNameOctets = itemPropChanges.PropertyName;
                            var propName = VocabularyConversion.FromVocabularyName(context, propNameOctets);
                            var incremental = new BlipDataGroupIncrementalKeyedCollectionValues(itemPropChanges, _shapesProps[itemPropChanges.GroupPath][propName], context);
                            updatePropsDispatcher.VisitSpecificProperty(correspondingGroup, propName, updatePropertyDispatcher, incremental);
                            break;
                        }
                    // An unrecognised change type throws, and changes already applied from the
                    // same message stay applied.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Vocabulary is reset first so the snapshot's names decode against its own vocabulary. All
        /// properties are then reset so anything absent from the snapshot does not keep an old
        /// value. The connection ID is recorded only after the update finishes, so if it throws the
        /// field keeps its earlier value.
        /// </summary>
        public void Process(BlipDataSnapshotMessage msg, Guid connectionID)
        {
            _context.ResetVocabulary(msg.Vocabulary);
            var rootGroup = _rootGroup;
            BlipDataResetExtensions.ResetProperties(rootGroup);
            var context = _context;

            var updatePropertyDispatcher = new UpdatePropertyDispatcher(context);
            UpdateFromSnapshot(rootGroup, msg.Root, updatePropertyDispatcher, context);
            _lastAdoptedSnapshotConnectionID = connectionID;
        }


        /// <summary>
        /// Visits this group's properties first, then matches each subgroup model by building the
        /// full path from this group's joined name, a ".", and the model's GroupKey. A subgroup
        /// that cannot be found is skipped together with its whole subtree.
        /// </summary>
        private void UpdateFromSnapshot(BlipDataGroup group, BlipDataGroupModel groupModel, UpdatePropertyDispatcher updatePropertyDispatcher, BlipDataContext context)
        {
            var visDispatcher = group.VisitorDispatcher;
            visDispatcher.VisitProperties(group, updatePropertyDispatcher, new BlipDataGroupModelValues(groupModel, context));

            foreach (var subGroup in groupModel.SubGroups)
            {
                var subGr = visDispatcher.FindSubGroup(group, group.GetPath().GetJoinedName() + "." + subGroup.GroupKey);
                if (subGr != null)
                {
                    var (newGroup, _) = subGr.Value;
                    UpdateFromSnapshot(newGroup, subGroup, updatePropertyDispatcher, context);
                }
            }
        }

        /// <summary>
        /// Consumers see the throttled stream, never the raw subject.
        /// </summary>
        public IObservable<Unit> ValueChangedObservable => _valueChangedObservable;
        /// <summary>
        /// Path and value are ignored; subscribers only learn that something changed, not what.
        /// </summary>
        private void ValueChanged(NameSegments path, string value)
        {
            _valueChangedSubject.OnNext(Unit.Default);
        }

        public BlipDataClientGroup RootClientGroup { get; }

        /// <summary>
        /// Builds a snapshot of the whole tree; a null vocabulary is sent as an empty array.
        /// </summary>
        public BlipDataSnapshotMessage GetSnapshotFromDispatcher()
        {
            var rootGroup = _rootGroup;
            var gatherPropertyDispatcher = new GatherPropertyDispatcher(_context);

            return new BlipDataSnapshotMessage(GatherToSnapshot(rootGroup, gatherPropertyDispatcher, _context), _context.Vocabulary ?? new string[0]);
        }

        /// <summary>
        /// One gather dispatcher is shared by the whole walk. Gather is taken right after this
        /// group's visit, before any subgroup visit reuses the dispatcher.
        /// </summary>
        private BlipDataGroupModel GatherToSnapshot(BlipDataGroup group, GatherPropertyDispatcher gatherPropertyDispatcher, BlipDataContext context)
        {
            var visDispatcher = group.VisitorDispatcher;
            var subGroups = new List<BlipDataGroupModel>();

            visDispatcher.VisitProperties(group, gatherPropertyDispatcher, null);
            var gatheredProps = gatherPropertyDispatcher.Gather();

            //instantiate subgroup models
            foreach (var (subGroup, subVisDispatcher) in visDispatcher.EnumerateSubGroups(group))
            {

                subGroups.Add(GatherToSnapshot(subGroup, gatherPropertyDispatcher, context));
            }

            // The group model is keyed by the last path segment only, unlike
            // BlipDataClientGroup.GetSnapshot, which joins all segments.
            return new BlipDataGroupModel(group.GetPath().GetLastSegment(), subGroups, gatheredProps);

        }


        /// <summary>
        /// Client-side view of one group: child client groups keyed by full joined name, and client
        /// properties keyed by property name.
        /// </summary>
        public class BlipDataClientGroup
        {
            private readonly BlipDataGroup _group;
            private readonly BlipDataContext _context;
            private readonly IReadOnlyDictionary<string, BlipDataClientGroup> _subgroups;
            private readonly IReadOnlyDictionary<string, BlipDataClientProp> _values;
            private ICollectionVisitorValueHolder _valueHolder;

            public BlipDataClientGroup(BlipDataGroup group, IReadOnlyList<BlipDataClientGroup> subgroups, IReadOnlyList<BlipDataClientProp> values, BlipDataContext context)
            {
                _group = group;
                _context = context;
                // A value holder exists only when the group implements IVisitorDispatcherProvider;
                // otherwise the field stays null.
                if (group is IVisitorDispatcherProvider col)
                {
                    _valueHolder = col.CreateValueHolder();
                }
                // ToDictionary throws ArgumentException if two subgroups share a joined name or
                // two properties share a name.
                _subgroups = subgroups.ToDictionary(g => g.AllComponentsName);
                _values = values.ToDictionary(v => v.Name);

            }

            public IReadOnlyDictionary<string, BlipDataClientGroup> Subgroups => _subgroups;
            public IReadOnlyDictionary<string, BlipDataClientProp> Values => _values;
            public string LastComponentName => _group.GetPath().GetLastSegment();
            public string AllComponentsName => _group.GetPath().GetJoinedName();

            /// <summary>
            /// Recursive snapshot; properties whose snapshot is null are left out, and the group
            /// key is every path segment joined with ".".
            /// </summary>
            public BlipDataGroupModel GetSnapshot()
            {
                var subgroups = Subgroups.Values.Select(gr => gr.GetSnapshot()).ToArray();
                var values = Values.Values.Select(pr => pr.GetSnapshot()).Where(p => p != null).ToArray();
                return new BlipDataGroupModel(string.Join(".", _group.GetPath().GetSegments()), subgroups, values);
            }

            /// <summary>
            /// Matches by key and silently ignores unknown properties and subgroups. Subgroups are
            /// keyed by full joined name, so a model's GroupKey must be the full path to match.
            /// </summary>
            public void VisitSnapshot(BlipDataGroupModel groupModel)
            {
                foreach (var prop in groupModel.Properties)
                {
                    if (Values.TryGetValue(prop.Key, out var targetProp))
                    {
                        targetProp.AcceptValue(prop);
                    }
                }

                foreach (var subgroup in groupModel.SubGroups)
                {
                    if (Subgroups.TryGetValue(subgroup.GroupKey, out var targetGroup))
                    {
                        targetGroup.VisitSnapshot(subgroup);
                    }
                }
            }
        }

        public abstract partial class BlipDataClientProp
        {
            private readonly BlipDataGroup _container;
            private readonly PropertyInfo _prop;
            private readonly object _mutableCurrentValue;
            private readonly BlipDataContext _context;
            private readonly string _name;

            /// <summary>
            /// The exposed name comes from the reflected property, not from the observable value.
            /// </summary>
            public BlipDataClientProp(BlipDataGroup container, PropertyInfo prop, object mutableCurrentValue, BlipDataContext context)
            {
                _container = container;
                _prop = prop;
                _mutableCurrentValue = mutableCurrentValue;
                _context = context;
                _name = prop.Name;
            }
            public string Name => _name;
            /// <summary>
            /// Reads the property from the container through reflection on every call, independent
            /// of the value held at construction.
            /// </summary>
            public object GetObjectValue()
            {
                var obj = _prop.GetValue(_container);
                return obj;
            }
            /// <summary>
            /// Throws InvalidCastException if T differs from the type the stored value was created
            /// with.
            /// </summary>
            private ObservableValue<T> GetSpecificValue<T>()
            {
                return (ObservableValue<T>)_mutableCurrentValue;
            }

            public abstract Type ElementType { get; }

            /// <summary>
            /// Snapshots each element with the shape type and keeps only each element's property
            /// list under the shape's name.
            /// </summary>
            public BlipDataPropValueShapeCollectionModel GetSnapshotShapeCollection<T>(ObservableValue<Collection<T>> mutableCurrentValue, BlipDataShapeType shapeType) where T : ShapeBase
            {
                var shapes = mutableCurrentValue.Value().Select(v => GetSnapshotShapeDirect(v, shapeType)).ToArray();
                return new BlipDataPropValueShapeCollectionModel(shapeType.ShapeName, shapes.Select(v => v.Properties).ToArray());
            }

            /// <summary>
            /// Only Guid keys convert; the box-then-unbox turns the Guid into a Guid? model value.
            /// Any other key type throws NotImplementedException.
            /// </summary>
            public BlipDataPropValueModel GetValueForKeyedCollectionKey<TKey>(TKey key)
            {
                if(typeof(TKey) == typeof(Guid))
                {
                    return new BlipDataPropValueGuidModel((Guid?)((object)key));
                }
                throw new NotImplementedException();
            }

            /// <summary>
            /// Each key is converted to a value model and each value reduced to its shape
            /// properties. The key-type tag is picked from TKey (Guid, string or long), and any
            /// other type throws ArgumentException.
            /// </summary>
            public BlipDataPropValueShapeKeyedCollectionModel GetSnapshotShapeKeyedCollection<TKey, TValue>(ObservableValue<Dictionary<TKey, TValue>> mutableCurrentValue, BlipDataShapeType shapeType) where TValue : ShapeBase
            {
                var shapes = mutableCurrentValue.Value()
                    .ToDictionary(kvp => GetValueForKeyedCollectionKey(kvp.Key), kvp => GetSnapshotShapeDirect(kvp.Value, shapeType).Properties);
                BlipDataPropKeyedCollectionKeyType keyType;
                if (typeof(TKey) == typeof(Guid))
                {
                    keyType = BlipDataPropKeyedCollectionKeyType.Guid;
                }
                else if (typeof(TKey) == typeof(string))
                {
                    keyType = BlipDataPropKeyedCollectionKeyType.String;
                }
                else if (typeof(TKey) == typeof(long))
                {
                    keyType = BlipDataPropKeyedCollectionKeyType.Long;
                }
                else
                {
                    throw new ArgumentException("Invalid TKey type for IDictionary");
                }
                return new BlipDataPropValueShapeKeyedCollectionModel(shapeType.ShapeName, keyType, shapes);
            }


            /// <summary>
            /// Snapshots a shape instance that is already in hand, such as a collection element.
            /// </summary>
            private BlipDataPropValueShapeModel GetSnapshotShapeDirect<T>(T shape, BlipDataShapeType shapeType) where T : ShapeBase
            {
                return shapeType.Snapshot(shape);
            }
            /// <summary>
            /// Unwraps the observable's current value before taking its snapshot.
            /// </summary>
            private BlipDataPropValueShapeModel GetSnapshotShape<T>(ObservableValue<T> mutableCurrentValue, BlipDataShapeType shapeType) where T : ShapeBase
            {
                return shapeType.Snapshot(mutableCurrentValue.Value());
            }
        }

        /// <summary>
        /// Typed property: every value the observable emits triggers whenChanged, which is how
        /// edits reach the client's change stream.
        /// </summary>
        public class BlipDataClientProp<T> : BlipDataClientProp
        {
            public BlipDataClientProp(BlipDataGroup container, PropertyInfo prop, ObservableValue<T> mutableCurrentValue, Action whenChanged, BlipDataContext context) : base(container, prop, mutableCurrentValue, context)
            {
                mutableCurrentValue.Subscribe(a => whenChanged());
            }

            /// <summary>
            /// Casts the reflected property value, so it throws if the property does not hold an
            /// ObservableValue&lt;T&gt;.
            /// </summary>
            public ObservableValue<T> GetValue() => (ObservableValue<T>)GetObjectValue();

            public override Type ElementType => typeof(T);
        }


        /// <summary>
        /// Property visitor that records a shape type only for shape, shape collection and keyed
        /// shape collection properties, keyed by the lens property name; a repeated name overwrites
        /// the earlier entry.
        /// </summary>
        private class ShapeRememberer : IBlipDataGroupPropertyVisitorDispatcher
        {
            private Dictionary<string, Type> _associatedShapeTypesForProperties = new Dictionary<string, Type>();
            public void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            public void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            public void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            public void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) where TShape : IShapeKeyed2<TShape, TKey>
            {
                _associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
            }

            public void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                _associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
            }

            public void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                _associatedShapeTypesForProperties[lens.PropName] = typeof(TShape);
            }

            public void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            public void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            {
                //nothing, shape type only needed for scematic props
            }

            /// <summary>
            /// Exposes the live dictionary, so later visits with this instance would still change
            /// what callers hold.
            /// </summary>
            public IReadOnlyDictionary<string, Type> RememberedShapeTypes => _associatedShapeTypesForProperties;
        }
    }

    /// <summary>
    /// Walks a group model against the live groups: subgroups are matched by GroupKey alone and
    /// visited before this group's properties.
    /// </summary>
    internal static class BlipDataClientPopulator
    {
        public static void Visit(BlipDataGroup gr, IBlipDataGroupVisitorDispatcher dispatcher, BlipDataClient client, BlipDataGroupModel groupModel)
        {
            foreach (var subgroup in groupModel.SubGroups)
            {
                var subGroup = dispatcher.FindSubGroup(gr, subgroup.GroupKey);
                if (subGroup != null)
                {
                    var (newGroup, vis) = subGroup.Value;
                    Visit(newGroup, vis, client, subgroup);
                }
            }
            // Each property value must be one of the listed model types; any type no case matches
            // throws ArgumentOutOfRangeException, and because subgroups go first a bad child
            // property throws before the parent's properties are checked.
            foreach (var prop in groupModel.Properties)
            {
                switch (prop.Value)
                {
                    case BlipDataPropValueBoolModel _:
                        break;
                    case BlipDataPropValueBytesModel _:
                        break;
                    case BlipDataPropValueDateTimeUTCModel _:
                        break;
                    case BlipDataPropValueGuidModel _:
                        break;
                    case BlipDataPropValueShapeCollectionModel _:
                        break;
                    case BlipDataPropValueShapeModel _:
                        break;
                    case BlipDataPropValueStringModel _:
                        break;

                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

    }
}
