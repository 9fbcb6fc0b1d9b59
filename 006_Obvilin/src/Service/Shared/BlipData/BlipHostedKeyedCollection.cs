/*
 * Hosts a versioned immutable dictionary of shapes. For each version it keeps the change that
 * produced it and the resulting snapshot, so readers can catch up either change by change or by
 * full value. Each writer takes the lock, increments _version, swaps in a new snapshot and records
 * the change; after leaving the lock it publishes the version through the subject. Readers call
 * CheckIfNewer with the last version they hold and get back the stored changes since then, with
 * delivered ones pruned. GetVersionedValue reads the newest snapshot without locking. The
 * BlipKeyChange subclasses describe the four kinds of change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Type tells a consumer which subclass it holds without a type test.
    /// </summary>
    public abstract class BlipKeyChange<TKey, TShape>
    {
        public abstract BlipKeyChangeType Type { get; }
    }

    public class BlipKeyChangeRemoveAll<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public override BlipKeyChangeType Type => BlipKeyChangeType.RemoveAll;

        /// <summary>
        /// The private constructor leaves Instance as the only object for each TKey and TShape
        /// pairing.
        /// </summary>
        private BlipKeyChangeRemoveAll()
        {
        }

        public static BlipKeyChangeRemoveAll<TKey, TShape> Instance { get; } = new BlipKeyChangeRemoveAll<TKey, TShape>();
    }

    public class BlipKeyChangeReplace<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeReplace( IReadOnlyDictionary<TKey, TShape> items )
        {
            ReplaceWithItems = items;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Replace;

        public IReadOnlyDictionary<TKey, TShape> ReplaceWithItems { get; }
    }

    public class BlipKeyChangeSet<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeSet( IReadOnlyDictionary<TKey, TShape> items )
        {
            SetItems = items;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Set;

        public IReadOnlyDictionary<TKey, TShape> SetItems { get; }
    }

    public class BlipKeyChangeRemove<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeRemove( ImmutableHashSet<TKey> keys )
        {
            RemoveItems = keys;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Remove;

        public ImmutableHashSet<TKey> RemoveItems { get; }
    }

    public class BlipHostedKeyedCollection<TShape, TKey>
        : BlipHostedValueBase<ImmutableDictionary<TKey, TShape>> {

        // This puts a version on the whole dictionary

        public override void Update(
            ImmutableDictionary<TKey, TShape>
            newValue )
        {
            // The cast selects the IReadOnlyDictionary overload; without it, this call would bind
            // to this same override and recurse.
            Update((IReadOnlyDictionary<TKey, TShape>)newValue);
        }

        /// <summary>
        /// Emits each new version number after the writer has released the lock.
        /// </summary>
        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();

        public BlipHostedKeyedCollection()
        {
            // Empty hosted dictionary
        }

        public BlipHostedKeyedCollection( ImmutableDictionary<TKey, TShape> dict )
        {
            // A starting dictionary is recorded as version 1 with a Replace change.
            Update( (IReadOnlyDictionary<TKey, TShape>)dict );
        }

        public ImmutableDictionary<TKey, TShape> Value => _currentDictionary.Value;

        public void Update( IReadOnlyDictionary<TKey, TShape> dict )
        {
            ReplaceEntireContents( dict );
        }

        public void Clear()
        {
            // Clear advances the version and records RemoveAll even when the dictionary is already
            // empty.
            int version = -1;
            lock( _lock )
            {
                // Sets at a new version. We always advance version
                version = ++_version;
                var valueSnapshot = _currentDictionary;
                // Clear on an immutable dictionary keeps its key comparer.
                _currentDictionary = (version, valueSnapshot.Value.Clear() );
                _changes = _changes.SetItem( version,
                    (BlipKeyChangeRemoveAll<TKey,TShape>.Instance, _currentDictionary.Value) );
            }
            // Notifying outside the lock keeps subscriber code from running while other writers
            // wait.
            _versionSubject.OnNext( version );
        }

        public void ReplaceEntireContents( IReadOnlyDictionary<TKey, TShape> newItems )
        {
            int version = -1;
            lock( _lock )
            {
                // Sets at a new version. We always advance version
                version = ++_version;
                var valueSnapshot = _currentDictionary;
                // Starting from the cleared snapshot drops every key absent from newItems;
                // SetItems then adds all the given pairs.
                _currentDictionary = (version, valueSnapshot.Value.Clear().SetItems( newItems ));
                _changes = _changes.SetItem( version,
                    (new BlipKeyChangeReplace<TKey, TShape>( newItems ), _currentDictionary.Value) );
            }
            _versionSubject.OnNext( version );
        }


        public void AddOrSetItems( IReadOnlyDictionary<TKey, TShape> changedItems )
        {
            int version = -1;
            lock( _lock )
            {
                // Sets at a new version. We always advance version
                version = ++_version;
                var valueSnapshot = _currentDictionary;
                // Merges into the snapshot: with {a:1, b:2} and changedItems {b:3, c:4}, the
                // result is {a:1, b:3, c:4}.
                _currentDictionary = (version, valueSnapshot.Value.SetItems( changedItems ) );
                _changes = _changes.SetItem( version,
                    (new BlipKeyChangeSet<TKey, TShape>( changedItems ), _currentDictionary.Value) );
            }
            _versionSubject.OnNext( version );
        }

        public void Remove( ImmutableHashSet<TKey> removeKeys )
        {
            int version = -1;
            lock( _lock )
            {
                // Sets at a new version. We always advance version
                version = ++_version;
                var valueSnapshot = _currentDictionary;
                // RemoveRange ignores keys that are not present, but the version still advances.
                _currentDictionary = (version, valueSnapshot.Value.RemoveRange( removeKeys ) );
                _changes = _changes.SetItem( version,
                    (new BlipKeyChangeRemove<TKey, TShape>( removeKeys ), _currentDictionary.Value) );
            }
            _versionSubject.OnNext( version );
        }


        /// <summary>
        /// If this object did not confirm this version before, it now must prepare changes as well.
        /// </summary>
        public ImmutableList<(int Version, BlipKeyChange<TKey, TShape> Change, ImmutableDictionary<TKey,TShape> Value)> CheckIfNewer(int version )
        {
            // Safe cross thread reading without lock
            int current = Volatile.Read( ref _version );
            // The range walked below includes the caller's own version. Each returned tuple
            // carries the change and the snapshot it produced. Suppose entries 1, 2 and 3 are
            // stored and the caller holds 0: the call yields versions 1 to 3 and prunes 1 and 2,
            // keeping 3.
            ImmutableList<(int, BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape>)> ret = ImmutableList<(int,BlipKeyChange<TKey, TShape>,ImmutableDictionary<TKey,TShape>)>.Empty;
            // Equal versions mean the caller is up to date, so it gets an empty list without the
            // lock being taken.
            if( version == current )
                return ret;

            // We need to gather changes here, which requires a lock. We also want to forget
            // old change deliveries here.
            lock( _lock )
            {
                // The map is read once, so the loop sees one snapshot while removals go into a
                // separate builder.
                var changes = _changes;
                ImmutableDictionary<int, (BlipKeyChange<TKey, TShape>,ImmutableDictionary<TKey,TShape>)>.Builder newChanges = null;
                for( int i = version; i <= current; ++i )
                {
                    // The caller's own version may have no entry (version 0 never has one). A
                    // later missing version was already pruned by another caller, so the newest
                    // full value is sent as a replace instead.
                    if( !changes.TryGetValue( i, out var entry ) )
                    {
                        if( i == version )
                            continue;
                        // Continuing the example, a second caller holding 1 skips 1, finds 2
                        // missing, and gets a single Replace built from the version 3 snapshot;
                        // anything gathered so far is discarded.
                        if( changes.TryGetValue( _version, out var last ) )
                            ret = ret.Clear().Add( (_version, new BlipKeyChangeReplace<TKey, TShape>( last.Item2 ), last.Item2) );
                        break;
                    }
                    ret = ret.Add( (i, entry.Item1, entry.Item2) );

                    // We remove the changes unless a delivery is still possible
                    if( i < current )
                    {
                        if( newChanges == null )
                            newChanges = changes.ToBuilder();
                        newChanges.Remove( i );
                    }
                }
                // Did we mutate the changes?
                if( newChanges != null )
                {
                    _changes = newChanges.ToImmutable();
                }
            }

            return ret;
        }

        public override BlipVersionedValue<ImmutableDictionary<TKey, TShape>> GetVersionedValue()
        {
            // Version and value sit in one immutable object that is swapped as a whole, so this
            // lock-free read returns a matching pair.
            return Volatile.Read( ref _currentDictionary );
        }

        /// <summary>
        /// Starts at version 0 with an empty dictionary; writers replace the whole object rather
        /// than changing it.
        /// </summary>
        BlipVersionedValue<ImmutableDictionary<TKey, TShape>>
            _currentDictionary = (0, ImmutableDictionary<TKey, TShape>.Empty);

        /// <summary>
        /// Maps a version to the change made at it and the snapshot after it. CheckIfNewer removes
        /// entries older than the current version once it has returned them.
        /// </summary>
        ImmutableDictionary<int,(BlipKeyChange<TKey,TShape>,ImmutableDictionary<TKey,TShape>)> _changes
            = ImmutableDictionary<int, (BlipKeyChange<TKey,TShape>,ImmutableDictionary<TKey,TShape>)>.Empty;
        /// <summary>
        /// After each write, this equals _currentDictionary.Version.
        /// </summary>
        private int _version = 0;

        readonly Subject<int> _versionSubject = new Subject<int>();

        readonly object _lock = new object();
    }
}
