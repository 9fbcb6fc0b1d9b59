/*
 * Hosts a keyed collection as a chain of immutable dictionary snapshots, each tagged with a
 * version number. Every mutator takes _lock, bumps _version, builds the next dictionary from the
 * current one, and records the change plus the dictionary it produced in _changes under the new
 * version. Only after leaving the lock does it push that version to VersionChanges subscribers.
 * Readers either take the whole snapshot through GetVersionedValue, or call CheckIfNewer with the
 * version they last saw to get the recorded changes since then. CheckIfNewer also prunes the
 * history it has read past.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    // Does NOT imply a mutable collection is available itself; rather, provides a way to flip the state
    // and maintain an interlocked state of those collections... to the outside world.
    public class BlipHostedKeyedCollection<TShape, TKey> : BlipHostedValueBase<ImmutableDictionary<TKey, TShape>>
    {
        // _version MUST only be incremented within a _lock.
        int _version;

        BlipVersionedValue<ImmutableDictionary<TKey, TShape>> _currentDictionary = (0, ImmutableDictionary<TKey, TShape>.Empty);
        /// <summary>
        /// History keyed by version, each entry holding the change and the dictionary that
        /// resulted. All CheckIfNewer callers share it, and that method removes every entry it
        /// returns except the newest one.
        /// </summary>
        ImmutableDictionary<int, (BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)> _changes =
            ImmutableDictionary<int, (BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)>.Empty;

        /// <summary>
        /// Carries only version numbers, so subscribers fetch the data themselves. Because it is
        /// fed after the lock is released, no subscriber callback runs while _lock is held by a
        /// writer. For the same reason, notifications from racing writers can arrive out of version
        /// order.
        /// </summary>
        Subject<int> _versionSubject = new Subject<int>();

        readonly object _lock = new object();

        public BlipHostedKeyedCollection()
        {
        }

        public BlipHostedKeyedCollection(ImmutableDictionary<TKey, TShape> dict)
        {
            // The initial contents become version 1, recorded as a Replace. No subscriber can
            // exist yet, so that notification reaches no one.
            Update((IReadOnlyDictionary<TKey, TShape>)dict);
        }

        public override void Update(ImmutableDictionary<TKey, TShape> newValue)
        {
            // The cast selects the IReadOnlyDictionary overload; without it this call would bind
            // to this same method and recurse forever.
            Update((IReadOnlyDictionary<TKey, TShape>)newValue);
        }

        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();

        public ImmutableDictionary<TKey, TShape> Value => _currentDictionary.Value;

        public void Update(IReadOnlyDictionary<TKey, TShape> dict)
        {
            ReplaceEntireContents(dict);
        }

        public void Clear()
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var old = _currentDictionary;
                // Clearing the immutable dictionary keeps its key comparer. The shared RemoveAll
                // instance is recorded as the change.
                _currentDictionary = (newVersion, old.Value.Clear());
                _changes = _changes.SetItem(newVersion, (BlipKeyChangeRemoveAll<TKey, TShape>.Instance, _currentDictionary.Value));
            }
            _versionSubject.OnNext(newVersion);
        }

        public void ReplaceEntireContents(IReadOnlyDictionary<TKey, TShape> newItems)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var old = _currentDictionary;
                // Clearing first and then applying newItems drops every key missing from newItems,
                // so {a:1,b:2} replaced by {b:5} gives {b:5}.
                _currentDictionary = (newVersion, old.Value.Clear().SetItems(newItems));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeReplace<TKey, TShape>(newItems), _currentDictionary.Value));
            }
            _versionSubject.OnNext(newVersion);
        }

        public void AddOrSetItems(IReadOnlyDictionary<TKey, TShape> changedItems)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var old = _currentDictionary;
                // SetItems adds new keys and overwrites existing ones, so {a:1,b:2} with {b:3,c:4}
                // becomes {a:1,b:3,c:4}. An empty input still yields a new version.
                _currentDictionary = (newVersion, old.Value.SetItems(changedItems));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeSet<TKey, TShape>(changedItems), _currentDictionary.Value));
            }
            _versionSubject.OnNext(newVersion);
        }

        public void Remove(ImmutableHashSet<TKey> removeKeys)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var old = _currentDictionary;
                // Keys that are absent are skipped by RemoveRange, yet a new version and a Remove
                // change are recorded even if nothing was removed.
                _currentDictionary = (newVersion, old.Value.RemoveRange(removeKeys));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeRemove<TKey, TShape>(removeKeys), _currentDictionary.Value));
            }
            _versionSubject.OnNext(newVersion);
        }

        /// <summary>
        /// Returns changes from the given version up to the latest, oldest first. The range is
        /// inclusive, so the passed version's own entry is returned too while it is still stored. A
        /// version equal to or above the current one gives an empty list.
        /// </summary>
        public ImmutableList<(int version, BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)> CheckIfNewer(int version)
        {
            int existingVersion = Volatile.Read(ref _version);
            if (version == existingVersion)
                return ImmutableList<(int version, BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)>.Empty;

            var ret = ImmutableList<(int version, BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)>.Empty;
            
            lock (_lock)
            {
                var changes = _changes;
                ImmutableDictionary<int, (BlipKeyChange<TKey, TShape> change, ImmutableDictionary<TKey, TShape> value)>.Builder changes_toBuild = null;
                // Example: entries 1, 2 and 3 with caller version 1 returns all three and leaves
                // only entry 3. A second caller also passing 1 then skips the missing 1. At the
                // missing 2 it gets a single Replace built from the newest dictionary.
                for (int i = version; i <= existingVersion; ++i)
                {
                    // The given version itself may have no entry (version 0, or already dropped).
                    if (!changes.TryGetValue(i, out var t))
                    {
                        if (i == version)
                            continue;
                        // Later entries were already dropped, so send the newest full value as a replace.
                        if (changes.TryGetValue(_version, out var last))
                            ret = ret.Clear().Add((_version, new BlipKeyChangeReplace<TKey, TShape>(last.value), last.value));
                        break;
                    }
                    ret = ret.Add((i, t.change, t.value));
                    // The newest entry is never dropped here, so a later caller that hits a gap
                    // still has a full dictionary to send.
                    if (i < existingVersion)
                    {
                        if (changes_toBuild == null)
                        {
                            changes_toBuild = changes.ToBuilder();
                        }
                        changes_toBuild.Remove(i);
                    }
                }

                // If we cleared any intermediate changes, remove those as well.
                if (changes_toBuild != null)
                {
                    _changes = changes_toBuild.ToImmutable();
                }
            }

            return ret;
        }

        public override BlipVersionedValue<ImmutableDictionary<TKey, TShape>> GetVersionedValue()
        {
            return Volatile.Read(ref _currentDictionary);
        }
    }
}
