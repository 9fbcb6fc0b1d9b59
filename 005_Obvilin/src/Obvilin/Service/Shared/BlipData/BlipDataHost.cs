/*
 * Reflects over a tree of BlipDataGroup objects to build a mirror tree of host groups and host
 * props, and produces two kinds of output from it. Full snapshots are gathered through each
 * group's visitor dispatcher, and incremental changes are polled from every prop since its
 * previous poll. Each output comes as a pair: one covers the whole tree and one is limited to
 * setup-only allowed groups. Each prop subscribes to its value's version changes and reports them
 * through ValueChanged, which bumps a shared counter and feeds a throttled observable. HoldChanges
 * tokens suppress those notifications until the last token is released, and then a single
 * notification fires if the counter moved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipMessages;
using Obvilin.Service.Shared.BlipMessages.Implementations;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Stores <see cref="IBlipDataGroupVisitor">visitable object tree</see>,
    /// gathers data when asked, communicates with dispatchers, stores context and context changes.
    /// </summary>
    ///
    /// Base types are self-contained and cannot reference groups.
    ///
    /// The implementations of  <see cref="IBlipDataGroupVisitor"/> must take variable declarations and statements,
    /// and compile them into dispatcher of gatherer commands, and optionally dispatcher of data sink commands.
    /// The gatherer commands should generate asset models.
    ///
    public partial class BlipDataHost : ICanHoldChanges
    {
        /// <summary>
        /// Live hold tokens; the set also serves as the lock object guarding itself and
        /// _changeCounterBeforeHolding.
        /// </summary>
        private readonly HashSet<HoldChangesToken> _holdChangesTokens = new HashSet<HoldChangesToken>();
        private readonly BlipDataGroup _rootGroup;
        private readonly BlipDataContext _context;
        /// <summary>
        /// Host groups keyed by their path segments joined with "/", filled during Visit.
        /// </summary>
        private Dictionary<string, BlipDataHostGroup> _groupsByPath;
        /// <summary>
        /// Raw change notifications; ValueChangedObservable exposes only a throttled view of them.
        /// </summary>
        private Subject<Unit> _valueChangedSubject = new Subject<Unit>();
        /// <summary>
        /// Every prop found by Visit, in visit order; GenerateSnapshotChange polls them in this
        /// order.
        /// </summary>
        private IReadOnlyList<BlipDataHostProp> _allProps;
        /// <summary>
        /// Subset of _allProps whose container is setup-only allowed; their changes also go into
        /// the setup-only update message.
        /// </summary>
        private HashSet<BlipDataHostProp> _setupProps;

        /// <summary>
        /// Counter value captured when the first of the overlapping hold tokens was taken; null
        /// while nothing is held, and reset to null by the last release.
        /// </summary>
        private int? _changeCounterBeforeHolding;
        /// <summary>
        /// Incremented for every reported change, including ones suppressed while held, so a
        /// release can tell whether anything happened.
        /// </summary>
        private int _changeCounter;

        public BlipDataHost(
            BlipDataGroup rootGroup,
            IReadOnlyList<String> vocabulary)
        {
            _rootGroup = rootGroup;

            _context = new BlipDataContext(vocabulary);
            foreach (var type in AllShapes.Types)
            {
                // Ensure the context has available type descriptions.
                _context.Lookup(type);
            }
            
            _groupsByPath = new Dictionary<String, BlipDataHostGroup>();
            var allProps = new List<BlipDataHostProp>();
            var setupProps = new HashSet<BlipDataHostProp>();
            void addProp(BlipDataHostProp prop)
            {
                allProps.Add(prop);
                if (prop.IsInSetupOnlyAllowedGroup)
                {
                    setupProps.Add(prop);
                }
            }

            // Records each group reporting IsInSetupOnlyAllowedGroup together with all its
            // ancestors, so a setup-only snapshot can walk down to it. For example, root/a/b with
            // only b allowed yields {root, a, b}.
            var groupsFineForSetup = new HashSet<BlipDataGroup>();
            void storeSetupOnlyAllowedGroups(BlipDataGroup gr, ImmutableList<BlipDataGroup> ancestors)
            {
                if (gr.IsInSetupOnlyAllowedGroup())
                {
                    groupsFineForSetup.Add(gr);
                    foreach (var ancestor in ancestors)
                    {
                        groupsFineForSetup.Add(ancestor);
                    }
                }

                // ImmutableList.Add returns a new list, so each sibling branch gets its own
                // ancestor chain without affecting the others.
                var newAncestors = ancestors.Add(gr);
                foreach (var subGr in gr.Groups())
                {
                    storeSetupOnlyAllowedGroups(subGr, newAncestors);
                }
            }
            storeSetupOnlyAllowedGroups(rootGroup, ImmutableList<BlipDataGroup>.Empty);
            // GatherToSnapshot consults this set to filter subgroups in setup-only mode.
            _groupsFineForSetup = groupsFineForSetup;

            // ValueChanged becomes every prop's change callback and addProp collects each prop, so
            // allProps and setupProps are complete once this call returns.
            BlipDataHostGroup visitedRoot = Visit(rootGroup, ValueChanged, addProp);
            RootHostGroup = visitedRoot;
            _allProps = allProps;
            _setupProps = setupProps;
            // Throttle forwards a notification only after 0.35 s pass with no newer one, so a
            // burst of changes yields a single emission.
            _valueChangedObservable = _valueChangedSubject.Throttle(TimeSpan.FromSeconds(0.35));
        }

        /// <summary>
        /// Suppresses change notifications while any returned token is alive. For example, with the
        /// counter at 5 and two tokens taken, two changes raise it to 7 silently. Releasing the
        /// first token does nothing, and releasing the second finds 5 != 7 and emits once.
        /// </summary>
        public HoldChangesToken HoldChanges()
        {
            lock (_holdChangesTokens)
            {
                // The counter is read inside the lock so the baseline and the token registration
                // are consistent with each other.
                var currentValueVersion = Volatile.Read(ref _changeCounter);
                var newToken = new HoldChangesToken(currentValueVersion, (HoldChangesToken token) =>
                {
                    // Whether to emit is decided under the lock, but ValueChanged is called after
                    // leaving it, so the subject's subscribers do not run while the lock is held.
                    var emit = false;
                    lock (_holdChangesTokens)
                    {
                        _holdChangesTokens.Remove(token);
                        // Only the release of the last outstanding token can trigger a
                        // notification.
                        if (_holdChangesTokens.Count == 0)
                        {
                            var before = _changeCounterBeforeHolding;
                            if (before != null)
                            {
                                _changeCounterBeforeHolding = null;
                                var newVal = Volatile.Read(ref _changeCounter);
                                if (before.Value != newVal)
                                {
                                    emit = true;
                                }
                            }
                        }
                    }
                    if (emit)
                    {
                        // This increments the counter again and, with no tokens left, pushes to
                        // the subject.
                        ValueChanged(null, null);
                    }
                });
                // Only the first of overlapping holds records the baseline; later holds keep the
                // earlier one, so changes made between them are still detected.
                if (_holdChangesTokens.Count == 0)
                {
                    _changeCounterBeforeHolding = currentValueVersion;
                }
                _holdChangesTokens.Add(newToken);
                return newToken;
            }
        }

        [FieldTag] private const bool _debugLog = false;

        private Action<string> _logger;

        internal void LogSnapshotChange(Action<string> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each prop returns null when nothing changed since its previous poll, and polling
        /// advances its known version, so a change is reported by one call only. When nothing
        /// changed, both messages still come back, carrying empty lists.
        /// </summary>
        public BlipDataIncrementalUpdates GenerateSnapshotChange()
        {
            var mainIncrementations = ImmutableList<BlipDataIncrementalChange>.Empty;
            var setupOnlyIncrementations = ImmutableList<BlipDataIncrementalChange>.Empty;
            foreach (var prop in _allProps)
            {
                var incrementalChanges = prop.GetIncrementalChangesSinceLastSnapshot();
                if (incrementalChanges != null)
                {
                    // Always transfer changes to the main dispatchers.
                    mainIncrementations = mainIncrementations.Add(incrementalChanges);
                    // Setup props are sent to both messages; all others go only to the main one.
                    if (_setupProps.Contains(prop))
                    {
                        setupOnlyIncrementations = setupOnlyIncrementations.Add(incrementalChanges);
                    }
                }
            }

            var logger = _logger;
            return new BlipDataIncrementalUpdates(
                new BlipDataIncrementalUpdateMessage(mainIncrementations),
                new BlipDataIncrementalUpdateMessage(setupOnlyIncrementations));
        }
        
        public IObservable<Unit> ValueChangedObservable => _valueChangedObservable;

        /// <summary>
        /// Path and value are ignored. The counter is incremented before the hold check, so
        /// suppressed changes are still seen on release.
        /// </summary>
        private void ValueChanged(NameSegments path, string value)
        {
            Interlocked.Increment(ref _changeCounter);
            lock (_holdChangesTokens)
            {
                if (_holdChangesTokens.Count > 0)
                {
                    return;
                }
            }
            _valueChangedSubject.OnNext(Unit.Default);
        }

        public BlipDataHostGroup RootHostGroup { get; }

        /// <summary>
        /// Recursively mirrors a group: nested groups are visited depth-first, and BlipHostedValue
        /// and BlipHostedKeyedCollection properties become host props wired to whenChanged.
        /// Properties of any other type are skipped.
        /// </summary>
        private BlipDataHostGroup Visit(
            BlipDataGroup gr,
            Action<NameSegments, string> whenChanged,
            Action<BlipDataHostProp> withProps)
        {
            var type = gr.GetType();
            var subgroups = new List<BlipDataHostGroup>();
            var values = new List<BlipDataHostProp>();
            var blipDataHostPropOfT = typeof(BlipDataHostProp<>);
            var blipDataHostKeyedCollectionPropOfT = typeof(BlipDataHostKeyedCollectionProp<,>);
            
            foreach (var propPath in gr.PropertyPaths())
            {
                // Each path must name a public property of the group's runtime type; otherwise
                // GetProperty returns null and reading PropertyType throws.
                var prop = type.GetProperty(propPath);
                var propType = prop.PropertyType;
                if (typeof(BlipDataGroup).IsAssignableFrom(propType))
                {
                    var subgr = (BlipDataGroup)prop.GetValue(gr);
                    var visited = Visit(subgr, whenChanged, withProps);
                    subgroups.Add(visited);
                }
                else if (propType.IsConstructedGenericType && 
                    propType.GetGenericTypeDefinition() == typeof(BlipHostedValue<>))
                {
                    void propChanged() => whenChanged(gr.GetPath(), prop.Name);
                    // CreateInstance selects the (container, prop, context, Action) constructor;
                    // the Action cast turns the local function into a delegate matching that
                    // parameter.
                    var visitedValue = (BlipDataHostProp)Activator.CreateInstance(blipDataHostPropOfT.MakeGenericType(
                        propType.GenericTypeArguments[0]),
                        gr, prop, _context, (Action)propChanged);
                    withProps(visitedValue);
                    values.Add(visitedValue);
                }
                else if (propType.IsConstructedGenericType && 
                    propType.GetGenericTypeDefinition() == typeof(BlipHostedKeyedCollection<,>))
                {
                    void propChanged() => whenChanged(gr.GetPath(), prop.Name);
                    // Generic arguments are passed in the same order, shape first and key second.
                    var visitedValue = (BlipDataHostProp)Activator.CreateInstance(
                        blipDataHostKeyedCollectionPropOfT.MakeGenericType(
                            propType.GenericTypeArguments[0],
                            propType.GenericTypeArguments[1]),
                        gr, prop, _context, (Action)propChanged);
                    withProps(visitedValue);
                    values.Add(visitedValue);
                }
            }
            var groupValue = new BlipDataHostGroup(gr, subgroups, values, _context);
            // Children are registered before their parent, and a group whose joined path equals an
            // earlier one replaces that entry.
            _groupsByPath[String.Join("/", gr.GetPath())] = groupValue;
            return groupValue;
        }

        /// <summary>
        /// Builds two full snapshots from the root, setup-only first and then complete, each
        /// carrying the vocabulary or an empty array when it is null. A single
        /// gatherPropertyDispatcher is reused across both walks.
        /// </summary>
        public BlipDataSnapshots GetSnapshotFromDispatcher()
        {
            var group = _rootGroup;
            var gatherPropertyDispatcher = new GatherPropertyDispatcher(_context);
            var updateOnly = GatherToSnapshot(group, gatherPropertyDispatcher, _context, true);
            return new BlipDataSnapshots(
                new BlipDataSnapshotMessage(
                GatherToSnapshot(group, gatherPropertyDispatcher, _context, false),
                _context.Vocabulary ?? Array.Empty<string>()),
                new BlipDataSnapshotMessage(
                updateOnly,
                _context.Vocabulary ?? Array.Empty<string>()));
        }

        private BlipDataGroupModel GatherToSnapshot(
            BlipDataGroup group, GatherPropertyDispatcher gatherPropertyDispatcher,
            BlipDataContext context, bool setupOnly)
        {
            var dispatcher = group.VisitorDispatcher;
            var subGroupsModels = new List<BlipDataGroupModel>();
            dispatcher.VisitProperties(group, gatherPropertyDispatcher);
            // Gather runs before recursing, because the recursion reuses the same
            // gatherPropertyDispatcher for subgroups.
            var groupProps = gatherPropertyDispatcher.Gather();
            foreach (var (subGroup, subGroupDispatcher) in dispatcher.EnumerateSubGroups(group))
            {
                // The group passed in is always included; only its subgroups are filtered against
                // _groupsFineForSetup.
                if (setupOnly)
                {
                    if (!_groupsFineForSetup.Contains(subGroup))
                    {
                        continue;
                    }
                }
                subGroupsModels.Add(GatherToSnapshot(subGroup, gatherPropertyDispatcher, context, setupOnly));
            }

            // The model is named by the last segment of the group's path.
            var path = group.GetPath().GetLastSegment();
            return new BlipDataGroupModel(path, subGroupsModels, groupProps);
        }
        private HashSet<BlipDataGroup> _groupsFineForSetup;
        private IObservable<Unit> _valueChangedObservable;

        /// <summary>
        /// Holds a visited group's host subgroups and props; the group and context are stored but
        /// not exposed.
        /// </summary>
        public class BlipDataHostGroup
        {
            private readonly BlipDataGroup _group;
            private readonly IReadOnlyList<BlipDataHost.BlipDataHostGroup> _subgroups;
            private readonly IReadOnlyList<BlipDataHost.BlipDataHostProp> _values;
            private readonly BlipDataContext _context;

            public BlipDataHostGroup(
                BlipDataGroup group, IReadOnlyList<BlipDataHostGroup> subgroups,
                IReadOnlyList<BlipDataHostProp> values, BlipDataContext context)
            {
                _group = group;
                _subgroups = subgroups;
                _values = values;
                _context = context;
            }

            public IReadOnlyList<BlipDataHostGroup> Subgroups => _subgroups;
            public IReadOnlyList<BlipDataHostProp> Values => _values;
        }

        public class BlipDataHostKeyedCollectionProp<
            TShape,
            TKey> : BlipDataHostProp
        {
            /// <summary>
            /// Version and dictionary last reported; serves as the baseline for CheckIfNewer.
            /// </summary>
            private BlipVersionedValue<ImmutableDictionary<TKey, TShape>> _currentlyKnownValue;

            public BlipDataHostKeyedCollectionProp(
                BlipDataGroup container,
                System.Reflection.PropertyInfo prop,
                BlipDataContext context, Action propChanged) 
                : base(container, prop, context)
            {
                var getter = GetDictionaryValue();
                // The baseline is taken at construction, so the first poll reports only later
                // changes; the current state comes from full snapshots.
                _currentlyKnownValue = getter.GetVersionedValue();
                getter.VersionChanges.Subscribe(a => propChanged());
            }

            public override BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot()
            {
                var currentVersion = _currentlyKnownValue.Version;
                // Yields (version, change, dictionary) entries newer than the baseline; when there
                // are none, null is returned and the baseline is left unchanged.
                var changes = GetDictionaryValue().CheckIfNewer(currentVersion);
                if (changes.IsEmpty)
                {
                    return null;
                }
                var shapeType = Context.Lookup(typeof(TShape));

                var incrementalChanges = new List<BlipDataIncrementalKeyedCollectionChange>();
                // Remove maps to a key list, RemoveAll to an empty set with the flag true, Replace
                // to a full set with the flag true, and Set to a set with the flag false. An
                // unknown change throws before the baseline moves, so the next poll meets the same
                // changes again.
                foreach (var (_, change, _) in changes)
                {
                    switch (change)
                    {
                        case BlipKeyChangeRemove<TKey, TShape> rem:
                            incrementalChanges.Add(new BlipDataIncrementalKeyedCollectionChangeRemove(
                                rem.RemoveItems.Select(k => ToKeyModel(k)).ToArray()));
                            break;
                        case BlipKeyChangeRemoveAll<TKey, TShape> _:
                            incrementalChanges.Add(
                                new BlipDataIncrementalKeyedCollectionChangeSet(
                                new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>(), true));
                            break;
                        case BlipKeyChangeReplace<TKey, TShape> replace:
                            incrementalChanges.Add(
                                new BlipDataIncrementalKeyedCollectionChangeSet(
                                    replace.ReplaceWithItems
                                        .ToDictionary(
                                            kvp => ToKeyModel(kvp.Key),
                                            kvp => (IReadOnlyList<BlipDataPropModel>)ToModel(kvp.Value).Properties),
                                    true));
                            break;
                        case BlipKeyChangeSet<TKey, TShape> set:
                            incrementalChanges.Add(
                                new BlipDataIncrementalKeyedCollectionChangeSet(
                                    set.SetItems
                                        .ToDictionary(
                                            kvp => ToKeyModel(kvp.Key),
                                            kvp => (IReadOnlyList<BlipDataPropModel>)ToModel(kvp.Value).Properties),
                                    false));
                            break;
                        default: 
                            throw new ArgumentOutOfRangeException();
                    }
                    

                    // Goes through object to cast to ShapeBase, then snapshots with the shape type
                    // looked up above.
                    BlipDataPropValueShapeModel ToModel(TShape o)
                    {
                        var oo = (ShapeBase)(object)o;
                        return shapeType.Snapshot(oo);
                    }
                }

                // The baseline advances to the version and dictionary of the last entry, so the
                // next poll starts after it.
                var last = changes.Last();
                _currentlyKnownValue = new BlipVersionedValue<ImmutableDictionary<TKey, TShape>>(last.Item1, last.Item3);
                return new BlipDataIncrementalChangeKeyedCollectionChangesItemProp(
                    Container.GetPath().GetJoinedName(),
                    VocabularizedPropName,
                    incrementalChanges
                    );
            }

            public BlipHostedKeyedCollection<TShape, TKey> GetDictionaryValue()
            {
                return (BlipHostedKeyedCollection<TShape, TKey>)GetObjectValue();
            }
            public override Type ElementType => typeof(TShape);

            /// <summary>
            /// Only string, Guid and long keys are supported; casting through object unboxes the
            /// generic key. Any other key type throws ArgumentException.
            /// </summary>
            internal static BlipDataPropValueModel ToKeyModel(TKey key)
            {
                if (typeof(TKey) == typeof(string))
                {
                    return new BlipDataPropValueStringModel((string)(object)key);
                }
                if (typeof(TKey) == typeof(Guid))
                {
                    return new BlipDataPropValueGuidModel((Guid)(object)key);
                }
                if (typeof(TKey) == typeof(long))
                {
                    return new BlipDataPropValueLongModel((long)(object)key);
                }
                throw new ArgumentException("Unsupported key type for key value type prop.");
            }
        }

        /// <summary>
        /// Common base for host props: holds the owning group, the reflected property and the
        /// context, and defines the polling contract.
        /// </summary>
        public abstract class BlipDataHostProp
        {
            private readonly BlipDataGroup _container;
            private readonly System.Reflection.PropertyInfo _prop;
            private readonly BlipDataContext _context;
            public abstract Type ElementType { get; }

            public abstract BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot();

            public BlipDataHostProp(BlipDataGroup container, System.Reflection.PropertyInfo prop, BlipDataContext context)
            {
                _container = container;
                _prop = prop;
                _context = context;
                // Computed once; _prop must already be assigned because PropName reads it.
                VocabularizedPropName = VocabularyConversion.ToVocabularyName(context, PropName);
            }

            protected BlipDataContext Context => _context;
            
            protected BlipDataGroup Container => _container;
            protected string PropName => _prop.Name;
            protected string VocabularizedPropName { get; }

            /// <summary>
            /// When this is set to true, the dispatchers that are in setup only mode, get the
            /// changes too (nothing outside the setup only groups is sent there).
            /// Those change items are send to all the dispatchers but in most time they are redacted
            /// since dispatchers are in setup only mode.
            /// </summary>
            /// The setting of groups redaction is done even in non setup only mode.
            public bool IsInSetupOnlyAllowedGroup => _container.IsInSetupOnlyAllowedGroup();

            /// <summary>
            /// Reads the property through reflection on each call, so it returns whatever instance
            /// the group currently holds.
            /// </summary>
            public object GetObjectValue()
            {
                return _prop.GetValue(_container);
            }

            private BlipHostedValueBase<T> GetSpecificValue<T>()
            {
                return (BlipHostedValueBase<T>)GetObjectValue();
            }
            /// <summary>
            /// Snapshots each list element and keeps only their property lists, tagged with the
            /// shape's name.
            /// </summary>
            public BlipDataPropValueShapeCollectionModel GetSnapshotShapeCollection<
                T>(
                ObservableValue<ImmutableList<T>> mutableCurrentValue, BlipDataShapeType shapeType) where T: ShapeBase
            {
                var shapeModels = mutableCurrentValue.Value().Select(v => GetSnapshotShapeDirect(v, shapeType)).ToArray();
                return new BlipDataPropValueShapeCollectionModel(
                    shapeType.ShapeName, shapeModels.Select(v => v.Properties).ToArray());
            }

            private BlipDataPropValueShapeModel GetSnapshotShapeDirect<
                T>(
                T shape, BlipDataShapeType shapeType) where T: ShapeBase
            {
                return shapeType.Snapshot(shape);
            }
            private BlipDataPropValueShapeModel GetSnapshotShape<
                T>(
                ObservableValue<T> mutableCurrentValue, BlipDataShapeType shapeType) where T: ShapeBase
            {
                return shapeType.Snapshot(mutableCurrentValue.Value());
            }
        }

        public partial class BlipDataHostProp<T> : BlipDataHostProp
        {
            /// <summary>
            /// Last reported version and value; the baseline for version comparison.
            /// </summary>
            private BlipVersionedValue<T> _currentlyKnownValue;
            private BlipDataShapeType _shapeType;

            public BlipDataHostProp(
                BlipDataGroup container,
                System.Reflection.PropertyInfo prop,
                BlipDataContext context, Action propChanged) 
                : base(container, prop, context)
            {
                var getter = GetValue();
                // As with keyed collections, the baseline starts at construction, and the
                // subscription notifies the host on each version change.
                _currentlyKnownValue = getter.GetVersionedValue();
                getter.VersionChanges.Subscribe(a => propChanged());
            
                // _shapeType stays null when T is not a ShapeBase.
                if (typeof(ShapeBase).IsAssignableFrom(typeof(T)))
                {
                    _shapeType = context.Lookup(typeof (T));
                }
                
            }
            public BlipHostedValue<T> GetValue()
            {
                return (BlipHostedValue<T>)GetObjectValue();
            }

            /// <summary>
            /// Compares versions only. For example, with a known version of 3 and a current version
            /// of 5, it reports a set of the current value and moves the baseline to 5; an
            /// immediate second call returns null.
            /// </summary>
            public override BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot()
            {
                var currentVersion = _currentlyKnownValue.Version;
                var checking = GetValue().GetVersionedValue();
                if (currentVersion == checking.Version)
                {
                    return null;
                }
                _currentlyKnownValue = checking;
                return new BlipDataIncrementalChangeSetProp(Container.GetPath().GetJoinedName(),
                     new BlipDataPropModel(VocabularizedPropName, ToValue(checking.Value)));
            }
            public override Type ElementType => typeof(T);
        }
    }
}
