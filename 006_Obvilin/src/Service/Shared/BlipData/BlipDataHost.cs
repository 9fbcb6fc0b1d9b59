/*
 * Mirrors a tree of groups into host groups and host properties found by reflection, and turns
 * their versioned values into full and incremental snapshot messages. Each message is produced
 * twice: once for everything and once for the setup subset. The constructor walks the tree once,
 * wrapping each hosted value or keyed collection and subscribing to its version changes. Every
 * change goes through ValueChanged, which bumps a shared counter and feeds a throttled observable,
 * and HoldChanges mutes those signals until the last outstanding token is done.
 * GenerateSnapshotChange asks each wrapped property what changed since its previous call, while
 * GetSnapshotFromDispatcher rebuilds complete snapshots through the groups' visitor dispatchers.
 */
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reflection;
using System.Threading;

namespace Obvilin.Service.Shared.BlipData
{
    public partial class BlipDataHost : ICanHoldChanges
    {
        /// <summary>
        /// The group tree handed to the constructor; full snapshots start from here rather than
        /// from the host groups.
        /// </summary>
        private readonly IHasGroupPath _rootGroup;
        private readonly BlipDataContext _context;

        /// <summary>
        /// Host groups keyed by their joined path; Visit overwrites an entry whose key repeats.
        /// </summary>
        private Dictionary<string, BlipDataHostGroup> _groupsByPath;

        /// <summary>
        /// Counter value when the first of the currently held tokens was issued; null while nothing
        /// is held or once the last token has finished.
        /// </summary>
        private int? _changeCounterBeforeHolding;

        /// <summary>
        /// Outstanding tokens; also the lock object guarding both this set and
        /// _changeCounterBeforeHolding.
        /// </summary>
        private readonly HashSet<HoldChangesToken> _holdChangesTokens = new HashSet<HoldChangesToken>();
        /// <summary>
        /// Incremented on every change, held or not, so releasing a hold can tell whether anything
        /// happened meanwhile.
        /// </summary>
        private int _changeCounter;

        /// <summary>
        /// Raw change signal; only the throttled view of it is exposed.
        /// </summary>
        private Subject<Unit> _valueChangedSubject = new Subject<Unit>();

        private IObservable<Unit> _valueChangedObservable;

        /// <summary>
        /// Every wrapped property in Visit's depth-first order, which is also the order their
        /// changes appear in incremental messages.
        /// </summary>
        private IReadOnlyList<BlipDataHostProp> _allProps;

        private Action<string> _logger;

        [DebugLogToggle]
        private const bool _debugLog = false;

        /// <summary>
        /// Props whose own container allows setup; only the direct container is checked, not its
        /// ancestors.
        /// </summary>
        private HashSet<BlipDataHostProp> _setupProps;
        /// <summary>
        /// Groups allowed during setup plus all their ancestors, so a setup snapshot can descend
        /// from the root to reach them.
        /// </summary>
        private HashSet<IHasGroupPath> _groupsFineForSetup;

        /// <summary>
        /// Returns a token that mutes change signals until its Done is called; tokens nest, and
        /// only finishing the last one can emit. Example: the counter is 5 when the first token is
        /// taken, two changes raise it to 7 silently, and when the last token is done 5 differs
        /// from 7. ValueChanged is then called once, bumping the counter to 8, and emits because no
        /// token remains.
        /// </summary>
        public HoldChangesToken HoldChanges()
        {
            lock (_holdChangesTokens)
            {
                var currentChangeCounter = Volatile.Read(ref _changeCounter);

                var token = new HoldChangesToken(currentChangeCounter, (token) =>
                {
                    // The signal is raised only after leaving the lock, so subscribers do not run
                    // while it is held.
                    bool pleaseSignalChanged = false;
                    lock (_holdChangesTokens)
                    {
                        // A second Done on the same token removes nothing; with the start value
                        // already cleared, it then signals nothing.
                        _holdChangesTokens.Remove(token);
                        if (_holdChangesTokens.Count == 0)
                        {
                            if (_changeCounterBeforeHolding != null)
                            {
                                var start = _changeCounterBeforeHolding.Value;
                                _changeCounterBeforeHolding = null;
                                var end = Volatile.Read(ref _changeCounter);
                                if (start != end)
                                {
                                    pleaseSignalChanged = true;
                                }
                            }
                        }
                    }
                    if (pleaseSignalChanged)
                    {
                        ValueChanged(null, null);
                    }
                });

                // Only the first token of a holding period records the start value; nested tokens
                // keep the earliest one.
                if (_holdChangesTokens.Count == 0)
                {
                    _changeCounterBeforeHolding = currentChangeCounter;
                }

                _holdChangesTokens.Add(token);
                return token;
            }
        }

        /// <summary>
        /// Builds the context from the vocabulary, precomputes the setup groups, wraps the whole
        /// tree, and only then creates the throttled observable.
        /// </summary>
        public BlipDataHost(IHasGroupPath rootGroup, IReadOnlyList<string> vocabulary)
        {
            _rootGroup = rootGroup;
            _context = new BlipDataContext(vocabulary);

            // Looks up every known shape type in the context up front; the results are discarded,
            // so these calls matter only for their effect on the context.
            foreach (var x in Obvilin.BlipData.Common.AllShapes.Types)
            {
                _context.Lookup(x);
            }
            _groupsByPath = new Dictionary<string, BlipDataHostGroup>();

            var allProps = new List<BlipDataHostProp>();
            var setupProps = new HashSet<BlipDataHostProp>();

            // Collects each prop that Visit creates into the full list and, when its container
            // allows setup, into the setup set as well.
            Action<BlipDataHostProp> withProp = prop =>
            {
                allProps.Add(prop);
                if (prop.IsInSetupOnlyAllowedGroup)
                    setupProps.Add(prop);
            };

            _groupsFineForSetup = new HashSet<IHasGroupPath>();

            // Depth-first search that adds a setup-allowed group together with every ancestor on
            // its path from the root. The ancestors list is immutable, so each branch extends its
            // own copy. Example: for root > A > B with only B allowed, it adds B, A and root.
            void FindGroupsFineForSetup(IHasGroupPath gr, ImmutableList<IHasGroupPath> ancestors)
            {
                if (gr.AllowedDuringSetup)
                {
                    _groupsFineForSetup.Add(gr);
                    foreach (var a in ancestors)
                    {
                        _groupsFineForSetup.Add(a);
                    }
                }
                var acstrs = ancestors.Add(gr);
                foreach (var sgr in gr.EnumerateSubGroups())
                {
                    FindGroupsFineForSetup(sgr, acstrs);
                }
            }

            FindGroupsFineForSetup(rootGroup, ImmutableList<IHasGroupPath>.Empty);

            var rootHostGr = Visit(rootGroup, ValueChanged, withProp);

            RootHostGroup = rootHostGr;
            _allProps = allProps;
            _setupProps = setupProps;

            // Throttle waits until 0.35 s pass without a new signal before emitting, so a burst of
            // changes yields one notification.
            _valueChangedObservable = _valueChangedSubject.Throttle(TimeSpan.FromSeconds(0.35));
        }

        internal void LogSnapshotChange(Action<string> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each prop moves its own baseline forward when it reports a change, so a second call with
        /// nothing new returns empty messages. A change also goes into the setup message when its
        /// prop is in _setupProps.
        /// </summary>
        public BlipDataIncrementalUpdates GenerateSnapshotChange()
        {
            var changes = ImmutableList<BlipDataIncrementalChange>.Empty;
            var setupChanges = ImmutableList<BlipDataIncrementalChange>.Empty;

            foreach (var prop in _allProps)
            {
                var change = prop.GetIncrementalChangesSinceLastSnapshot();
                if (change != null)
                {
                    changes = changes.Add(change);
                    if (_setupProps.Contains(prop))
                    {
                        setupChanges = setupChanges.Add(change);
                    }
                }
            }

            var log = _logger;

            return new BlipDataIncrementalUpdates(
                new BlipDataIncrementalUpdateMessage(changes),
                new BlipDataIncrementalUpdateMessage(setupChanges)
                );
        }

        public IObservable<Unit> ValueChangedObservable => _valueChangedObservable;

        /// <summary>
        /// Both arguments are ignored. The counter moves even while changes are held, so releasing
        /// the hold can detect the change; the emission itself happens outside the lock.
        /// </summary>
        private void ValueChanged(GroupPath path, string value)
        {
            Interlocked.Increment(ref _changeCounter);
            lock (_holdChangesTokens)
            {
                if (_holdChangesTokens.Count > 0) return;
            }
            _valueChangedSubject.OnNext(Unit.Default);
        }

        public BlipDataHostGroup RootHostGroup { get; }

        /// <summary>
        /// Builds a host group for gr by reflecting on each property named by EnumerateSubItems.
        /// Group-typed properties recurse; BlipHostedValue&lt;T&gt; becomes
        /// BlipDataHostProp&lt;T&gt;; BlipHostedKeyedCollection&lt;TShape, TKey&gt; becomes
        /// BlipDataHostKeyedCollectionProp&lt;TShape, TKey&gt; with its type arguments in the same
        /// order. Any other property type is skipped, and subgroups are finished and registered
        /// before their parent.
        /// </summary>
        private BlipDataHostGroup Visit(IHasGroupPath gr, Action<GroupPath, string> whenChanged, Action<BlipDataHostProp> withProps)
        {
            var thisType = gr.GetType();

            var subGroups = new List<BlipDataHostGroup>();
            var values = new List<BlipDataHostProp>();

            var bhpType = typeof(BlipDataHostProp<>);
            var bhkcpType = typeof(BlipDataHostKeyedCollectionProp<,>);

            foreach (var propName in gr.EnumerateSubItems())
            {
                var prop = thisType.GetProperty(propName);
                var ct = prop.PropertyType;
                if (typeof(IHasGroupPath).IsAssignableFrom(ct))
                {
                    var ctGr = (IHasGroupPath)prop.GetValue(gr);
                    var hostGr = Visit(ctGr, whenChanged, withProps);
                    subGroups.Add(hostGr);
                }
                else if (ct.IsConstructedGenericType && ct.GetGenericTypeDefinition() == typeof(BlipHostedValue<>))
                {
                    // Each wrapper's change callback reports its container's path and the property
                    // name to whenChanged.
                    var propChanged = new Action(() =>
                    {
                        whenChanged(gr.GroupPath, prop.Name);
                    });
                    var bhp = (BlipDataHostProp)Activator.CreateInstance(bhpType.MakeGenericType(ct.GenericTypeArguments[0]), gr, prop, _context, propChanged);
                    withProps(bhp);
                    values.Add(bhp);
                }
                else if (ct.IsConstructedGenericType && ct.GetGenericTypeDefinition() == typeof(BlipHostedKeyedCollection<,>))
                {
                    var propChanged = new Action(() =>
                    {
                        whenChanged(gr.GroupPath, prop.Name);
                    });
                    var bhp = (BlipDataHostProp)Activator.CreateInstance(bhkcpType.MakeGenericType(ct.GenericTypeArguments[0], ct.GenericTypeArguments[1]), gr, prop, _context, propChanged);
                    withProps(bhp);
                    values.Add(bhp);
                }
            }

            var hgp = new BlipDataHostGroup(gr, subGroups, values, _context);
            _groupsByPath[String.Join(".", gr.GroupPath)] = hgp;

            return hgp;
        }

        /// <summary>
        /// Builds the setup snapshot and the full snapshot from the same root with one shared
        /// gathering dispatcher; a null vocabulary is sent as an empty array.
        /// </summary>
        public BlipDataSnapshots GetSnapshotFromDispatcher()
        {
            var group = _rootGroup;

            var gatherPropertyDispatcher = new GatherPropertyDispatcher(_context);
            var setup = GatherToSnapshot(group, gatherPropertyDispatcher, _context, true);
            var full = GatherToSnapshot(group, gatherPropertyDispatcher, _context, false);

            return new BlipDataSnapshots(
                new BlipDataSnapshotMessage(full, _context.Vocabulary ?? Array.Empty<string>()),
                new BlipDataSnapshotMessage(setup, _context.Vocabulary ?? Array.Empty<string>()));
        }

        /// <summary>
        /// Each visited group's own properties are always gathered; setupOnly only prunes subgroups
        /// missing from _groupsFineForSetup, and the starting group itself is never pruned.
        /// </summary>
        private BlipDataGroupModel GatherToSnapshot(IHasGroupPath group, GatherPropertyDispatcher gatherPropertyDispatcher,
            BlipDataContext context, bool setupOnly)
        {
            var dispatcher = group.VisitorDispatcher;

            var subGroups = new List<BlipDataGroupModel>();

            dispatcher.VisitProperties(group, gatherPropertyDispatcher, null);
            // Reads this group's gathered properties before recursing, since the subgroups reuse
            // the same dispatcher.
            var thisProps = gatherPropertyDispatcher.Gather();

            foreach (var (subGroup, subGroupDispatcher) in dispatcher.EnumerateSubGroups(group))
            {
                if (!setupOnly || _groupsFineForSetup.Contains(subGroup))
                {
                    var subGroupSnapshot = GatherToSnapshot(subGroup, gatherPropertyDispatcher, context, setupOnly);
                    subGroups.Add(subGroupSnapshot);
                }
            }

            return new BlipDataGroupModel(group.GroupPath.Name, subGroups, thisProps);
        }

        /// <summary>
        /// Node of the host tree that pairs a group with its host subgroups and its wrapped props,
        /// all fixed at construction.
        /// </summary>
        public class BlipDataHostGroup
        {
            private readonly IHasGroupPath _group;
            private readonly IReadOnlyList<BlipDataHostGroup> _subgroups;
            private readonly IReadOnlyList<BlipDataHostProp> _values;

            private readonly BlipDataContext _context;

            public IReadOnlyList<BlipDataHostGroup> Subgroups => _subgroups;
            public IReadOnlyList<BlipDataHostProp> Values => _values;

            public BlipDataHostGroup(IHasGroupPath group, IReadOnlyList<BlipDataHostGroup> subgroups, IReadOnlyList<BlipDataHostProp> values, BlipDataContext context)
            {
                _group = group;
                _subgroups = subgroups;
                _values = values;
                _context = context;
            }
        }

        /// <summary>
        /// Base wrapper over one reflected property of a group. It reads the live value through
        /// reflection on every access but computes the vocabulary name only once.
        /// </summary>
        public abstract class BlipDataHostProp
        {
            private readonly IHasGroupPath _container;
            private readonly PropertyInfo _prop;
            private readonly BlipDataContext _context;

            public abstract Type ElementType { get; }

            protected BlipDataContext Context => _context;
            protected IHasGroupPath Container => _container;
            protected string PropName => _prop.Name;
            protected string VocabularizedPropName { get; }

            /// <summary>
            /// True when the directly containing group allows setup.
            /// </summary>
            public bool IsInSetupOnlyAllowedGroup => _container.AllowedDuringSetup;

            public BlipDataHostProp(IHasGroupPath container, PropertyInfo prop, BlipDataContext context)
            {
                _container = container;
                _prop = prop;
                _context = context;
                VocabularizedPropName = VocabularyConversion.ToVocabularyName(context, PropName);
            }

            public object GetObjectValue()
            {
                return _prop.GetValue(_container);
            }

            public abstract BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot();

            private BlipHostedValueBase<T> GetSpecificValue<T>()
            {
                return (BlipHostedValueBase<T>)GetObjectValue();
            }

            /// <summary>
            /// Snapshots each shape in the current list with shapeType, keeps only each snapshot's
            /// properties, and labels the collection with the shape type's name.
            /// </summary>
            public BlipDataPropValueShapeCollectionModel GetSnapshotShapeCollection<T>(MutableCurrentValue<ImmutableList<T>> mutableCurrentValue, BlipDataShapeType shapeType) where T : IBlipDataShape
            {
                BlipDataPropValueShapeModel[] values = mutableCurrentValue.Value.Select(v =>
                {
                    return GetSnapshotShapeDirect(v, shapeType);
                }).ToArray();
                return new BlipDataPropValueShapeCollectionModel(shapeType.ShapeName, values.Select(v => v.Properties).ToArray());
            }

            private BlipDataPropValueShapeModel GetSnapshotShapeDirect<T>(T shape, BlipDataShapeType shapeType) where T : IBlipDataShape
            {
                return shapeType.Snapshot(shape);
            }

            private BlipDataPropValueShapeModel GetSnapshotShape<T>(MutableCurrentValue<T> mutableCurrentValue, BlipDataShapeType shapeType) where T : IBlipDataShape
            {
                return shapeType.Snapshot(mutableCurrentValue.Value);
            }
        }

        /// <summary>
        /// Wraps a keyed collection, remembers the version it last reported, and turns newer
        /// changes into keyed-collection deltas.
        /// </summary>
        public class BlipDataHostKeyedCollectionProp<TShape, TKey> : BlipDataHostProp
        {
            private BlipVersionedValue<ImmutableDictionary<TKey, TShape>> _currentlyKnownValue;

            public BlipDataHostKeyedCollectionProp(IHasGroupPath container, PropertyInfo prop, BlipDataContext context, Action propChanged) :
                base(container, prop, context)
            {
                // The value present at construction is the baseline, so changes made before this
                // point are never reported as incremental.
                var init = GetDictionaryValue();
                _currentlyKnownValue = init.GetVersionedValue();
                init.VersionChanges.Subscribe(_ =>
                {
                    propChanged();
                });
            }

            /// <summary>
            /// Returns null when nothing is newer than the baseline. Otherwise it maps each change
            /// in order: removals list their keys; remove-all becomes an empty set with the replace
            /// flag true; replace sends all new items with the flag true; set sends only the given
            /// items with the flag false. Item values are snapshotted through the shape type.
            /// </summary>
            public override BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot()
            {
                var currentVersion = _currentlyKnownValue.Version;
                var changes = GetDictionaryValue().CheckIfNewer(currentVersion);
                if (changes.IsEmpty) return null;

                var shapeType = Context.Lookup(typeof(TShape));

                var itemChanges = new List<BlipDataIncrementalKeyedCollectionChange>();

                foreach (var ch in changes)
                {
                    switch (ch.Change)
                    {
                        case BlipKeyChangeRemove<TKey, TShape> pr:
                            itemChanges.Add(new BlipDataIncrementalKeyedCollectionChangeRemove(pr.RemoveItems.Select(k => ToValue(k)).ToArray()));
                            break;
                        case BlipKeyChangeRemoveAll<TKey, TShape> _:
                            itemChanges.Add(new BlipDataIncrementalKeyedCollectionChangeSet(new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>(), true));
                            break;
                        case BlipKeyChangeReplace<TKey, TShape> pr:
                            itemChanges.Add(new BlipDataIncrementalKeyedCollectionChangeSet(
                                pr.ReplaceWithItems.ToDictionary(kvp => ToValue(kvp.Key), kvp => { IBlipDataShape o = (IBlipDataShape)kvp.Value; return shapeType.Snapshot(o).Properties; }), true));
                            break;
                        case BlipKeyChangeSet<TKey,TShape> pch:
                            itemChanges.Add(new BlipDataIncrementalKeyedCollectionChangeSet(
                                pch.SetItems.ToDictionary(kvp => ToValue(kvp.Key), kvp => { IBlipDataShape o = (IBlipDataShape)kvp.Value; return shapeType.Snapshot(o).Properties; }), false));
                            break;
                        default:
                            // Unknown change kinds throw rather than being dropped silently.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Moves the baseline to the last change's version and value, so the next call
                // reports only later changes.
                var last = changes.Last();
                _currentlyKnownValue = new BlipVersionedValue<ImmutableDictionary<TKey, TShape>>(last.Version, last.Value);

                return new BlipDataIncrementalChangeKeyedCollectionChangesItemProp(Container.GroupPath.AllNames, VocabularizedPropName, itemChanges);
            }

            public BlipHostedKeyedCollection<TShape, TKey> GetDictionaryValue()
            {
                return (BlipHostedKeyedCollection<TShape, TKey>)GetObjectValue();
            }

            public override Type ElementType => typeof(TShape);

            /// <summary>
            /// Converts a key to a value model; only string, Guid and long keys are accepted,
            /// chosen by the static type argument rather than the runtime value.
            /// </summary>
            internal static BlipDataPropValueModel ToValue(TKey key)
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
                throw new ArgumentException("Key types other than string, Guid and long is not supported");
            }
        }

        public partial class BlipDataHostProp<T> : BlipDataHostProp
        {
            /// <summary>
            /// Baseline version; a change is reported only when the live version differs from it.
            /// </summary>
            private BlipVersionedValue<T> _currentlyKnownValue;

            /// <summary>
            /// Set only when T implements IBlipDataShape, otherwise left null.
            /// </summary>
            private BlipDataShapeType _shapeType;

            public BlipHostedValue<T> GetValue()
            {
                return (BlipHostedValue<T>)GetObjectValue();
            }

            public BlipDataHostProp(IHasGroupPath container, PropertyInfo prop, BlipDataContext context, Action propChanged) :
                base(container, prop, context)
            {
                var init = GetValue();
                _currentlyKnownValue = init.GetVersionedValue();
                init.VersionChanges.Subscribe(_ =>
                {
                    propChanged();
                });

                if (typeof(IBlipDataShape).IsAssignableFrom(typeof(T)))
                {
                    _shapeType = context.Lookup(typeof(T));
                }
            }

            /// <summary>
            /// Versions are compared by equality only, so any different version counts as a change
            /// and replaces the baseline.
            /// </summary>
            public override BlipDataIncrementalChange GetIncrementalChangesSinceLastSnapshot()
            {
                var currentVersion = _currentlyKnownValue.Version;

                var newValue = GetValue().GetVersionedValue();
                if (currentVersion == newValue.Version)
                {
                    return null;
                }
                _currentlyKnownValue = newValue;

                return new BlipDataIncrementalChangeSetProp(Container.GroupPath.AllNames, new BlipDataPropModel(VocabularizedPropName, ToValue(newValue.Value)));
            }

            public override Type ElementType => typeof(T);
        }
    }

    /// <summary>
    /// Handle returned by HoldChanges; Done hands the token to the callback that ends its hold.
    /// </summary>
    public class HoldChangesToken
    {
        private int _startChangeCounter;
        private readonly Action<HoldChangesToken> _whenDone;

        public HoldChangesToken(int startChangeCounter, Action<HoldChangesToken> whenDone)
        {
            _startChangeCounter = startChangeCounter;
            _whenDone = whenDone;
        }

        public void Done()
        {
            _whenDone(this);
        }
    }
}
