#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// A dictionary-like fluxional keyed collection of shapes.  this is a very different data structure to
    /// the pass-throughs because instead of just saving the current state and version number, it also
    /// remembers changes in this class.
    /// </summary>
    public class BlipHostedKeyedCollection<TShape, TKey> : BlipHostedValueBase<ImmutableDictionary<TKey, TShape>>
    {
        /// <summary>
        /// Mutable state that is protected by the object's lock.
        /// `_version` is incremented at least one for every change (or batch of changes).
        /// </summary>
        private int _version;
        /// <summary>
        /// Starts at version 0 with an empty dictionary, so a reader holding version 0 sees no
        /// change until the first update.
        /// </summary>
        private BlipVersionedValue<ImmutableDictionary<TKey, TShape>> _currentDictionary = (0, ImmutableDictionary<TKey, TShape>.Empty);

        /// <summary>
        /// Change log keyed by version; each entry pairs the change with the full dictionary as it
        /// stood right after it. Entries are trimmed only by CheckIfNewer, so with no readers this
        /// grows by one per change.
        /// </summary>
        private ImmutableDictionary<int, (BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape>)> _changes = ImmutableDictionary<int, (BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape>)>.Empty;

        /// <summary>
        /// Notified after the lock is released, so subscribers run outside the lock and may call
        /// back into this object.
        /// </summary>
        private Subject<int> _versionSubject = new Subject<int>();

        private readonly object _lock = new object();

        public BlipHostedKeyedCollection()
        {
        }

        public BlipHostedKeyedCollection(ImmutableDictionary<TKey, TShape> dict)
        {
            // The first update makes this collection start at version 1 with one Replace entry in
            // the log, not at version 0.
            Update(dict);
        }

        public override void Update(ImmutableDictionary<TKey, TShape> newValue)
        {
            Update((IReadOnlyDictionary<TKey, TShape>)newValue);
        }

        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();


        /// <summary>
        /// Gets the current value of the collection.
        /// </summary>
        public ImmutableDictionary<TKey, TShape> Value => _currentDictionary.Value;

        /// <summary>
        /// Updates the dictionary with the given collection,
        /// resulting in a change of type <see cref="BlipKeyChangeReplace{TKey,TShape}"/>.
        /// </summary>
        /// <param name="dict"></param>
        public void Update(IReadOnlyDictionary<TKey, TShape> dict)
        {
            ReplaceEntireContents(dict);
        }

        public void Clear()
        {
            int newVersion = -1;
            lock (_lock)
            {
                // Incrementing inside the lock gives each change a unique, strictly increasing
                // version, and the log entry for that version is written in the same critical
                // section.
                newVersion = ++_version;
                var (_, currentDictionary) = _currentDictionary;
                _currentDictionary = (newVersion, currentDictionary.Clear());
                _changes = _changes.SetItem(newVersion, (BlipKeyChangeRemoveAll<TKey, TShape>.Instance, _currentDictionary.Value));
            }

            // Notifications from concurrent writers can arrive out of version order because OnNext
            // runs outside the lock.
            _versionSubject.OnNext(newVersion);
        }

        public void ReplaceEntireContents(IReadOnlyDictionary<TKey, TShape> newItems)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var (_, currentDictionary) = _currentDictionary;
                // Clearing before SetItems drops keys missing from newItems; duplicate keys cannot
                // occur in a dictionary source.
                _currentDictionary = (newVersion, currentDictionary.Clear().SetItems(newItems));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeReplace<TKey, TShape>(newItems), _currentDictionary.Value));
            }

            _versionSubject.OnNext(newVersion);
        }

        public void AddOrSetItems(
            IReadOnlyDictionary<TKey, TShape> changedItems)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var (_, currentDictionary) = _currentDictionary;
                // Keys already present are overwritten and other keys are kept; an empty input
                // still bumps the version and logs a change.
                _currentDictionary = (newVersion, currentDictionary.SetItems(changedItems));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeSet<TKey, TShape>(changedItems), _currentDictionary.Value));
            }

            _versionSubject.OnNext(newVersion);
        }
        public void Remove(
            ImmutableHashSet<TKey> removeKeys)
        {
            int newVersion = -1;
            lock (_lock)
            {
                newVersion = ++_version;
                var (_, currentDictionary) = _currentDictionary;
                // Keys that are not present are ignored, but the version still increments.
                _currentDictionary = (newVersion, currentDictionary.RemoveRange(removeKeys));
                _changes = _changes.SetItem(newVersion, (new BlipKeyChangeRemove<TKey, TShape>(removeKeys), _currentDictionary.Value));
            }

            _versionSubject.OnNext(newVersion);
        }

        public ImmutableList<(int Version, BlipKeyChange<TKey, TShape> Change, ImmutableDictionary<TKey,TShape> latestBranch)> CheckIfNewer(
            int version)
        {
            int endVersion;
            ImmutableList<(int Version, BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape> latestBranch)> result = ImmutableList<(int Version, BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape> latestBranch)>.Empty;
            // Read without the lock as a fast path; a change made after this read is picked up on
            // a later call.
            var thisVersion = Volatile.Read(ref _version);
            if (version == thisVersion)
            {
                return result;
            }

            lock (_lock)
            {
                var changes = _changes;
                ImmutableDictionary<int, (BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape>)>.Builder? updatedChangesBuilder = null;
                // The range starts at the caller's own version, but that entry is only trimmed and
                // not returned, so a caller at 3 with current 5 receives the entries for 4 and 5.
                // A caller at 0 starts from version 1, because version 0 is never logged.
                for (endVersion = version; endVersion <= thisVersion; endVersion++)
                {
                    if (!changes.TryGetValue(endVersion, out (BlipKeyChange<TKey, TShape>, ImmutableDictionary<TKey, TShape>) change))
                    {
                        if (endVersion == version)
                        {
                            continue;
                        }

                        // A later missing version was already trimmed by another reader, so the
                        // newest full value is sent as a replace instead.
                        if (changes.TryGetValue(_version, out var last))
                        {
                            result = result.Clear().Add((_version, new BlipKeyChangeReplace<TKey, TShape>(last.Item2), last.Item2));
                        }
                        break;
                    }

                    if (endVersion > version)
                    {
                        result = result.Add((endVersion, change.Item1, change.Item2));
                    }
                    // Returned entries are deleted from the shared log, so a second reader asking
                    // for the same old version finds a gap and receives the newest full value.
                    if (endVersion < thisVersion)
                    {
                        // Don't remove the current version, we still want changes from that version
                        updatedChangesBuilder ??= changes.ToBuilder();
                        updatedChangesBuilder.Remove(endVersion);
                    }
                }

                if (updatedChangesBuilder != null)
                {
                    _changes = updatedChangesBuilder.ToImmutable();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the version correlated value for this dictionary.
        /// </summary>
        /// <returns>
        /// A pair consisting of:
        /// * A number which increments by at least one every time a change is made to the collection
        /// * The current collection value as corresponds to that number
        /// </returns>
        public override BlipVersionedValue<ImmutableDictionary<TKey, TShape>> GetVersionedValue()
        {
            // Versioned values are immutable objects swapped in whole, so one read gives a
            // matching version and dictionary with no lock.
            return Volatile.Read(ref _currentDictionary);
        }
    }
}
