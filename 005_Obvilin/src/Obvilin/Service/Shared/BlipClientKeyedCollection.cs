/*
 * Keeps a DynamicData SourceCache of keyed shapes and exposes it read-only as an observable cache.
 * Every mutation is wrapped in an action passed through Dispatch, so it runs on the dispatcher
 * captured at construction from BlipClientDispatcher, or inline when none was set. Callers can
 * replace the whole contents, merge in entries, remove by key or by item, or clear.
 */
using DynamicData;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.Service.Shared
{
    public class BlipClientKeyedCollection<TShape, TKey> where TShape : IShapeKeyed2<TShape, TKey>
    {
        private readonly SourceCache<TShape, TKey> _sourceCache;
        /// <summary>
        /// Captured once in the constructor, so a later SetDispatcher call does not reach
        /// collections that already exist.
        /// </summary>
        private Action<Action> _dispatcher;

        public BlipClientKeyedCollection()
        {
            _dispatcher = BlipClientDispatcher.Dispatcher;
            // Reads a public static property of TShape, whose name comes from StringTable, and
            // casts its value to the key selector; if TShape has no such property, GetProperty
            // returns null and construction throws.
            var keyExpr = (Func<TShape, TKey>)typeof(TShape).GetProperty(StringTable.GetPropertyName(-1584606181), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).GetValue(null);
            _sourceCache = new SourceCache<TShape, TKey>(keyExpr);
        }

        private void Dispatch(Action act)
        {
            if(_dispatcher == null)
            {
                act();
            }
            else
            {
                _dispatcher(act);
            }
        }

        public IObservableCache<TShape, TKey> ObservableCache
        {
            get { return _sourceCache.AsObservableCache(); }
        }

        public void ReplaceContents(System.Collections.Generic.IReadOnlyDictionary<TKey, TShape> completeReplacement)
        {
            Dispatch(() =>
            {
                _sourceCache.Edit(u =>
                {
                    // A null replacement empties the cache.
                    if (null == completeReplacement)
                    {
                        u.Load(Array.Empty<TShape>());
                        return;
                    }
                    var completeReplacementArr = completeReplacement.Keys.ToArray();
                    // Example: cache keys {1,2} and replacement keys {2,3} give key 1 removed and
                    // entries 2 and 3 added or updated, all inside one edit so subscribers see a
                    // single change set.
                    var keysToRemove = u.Keys.ToArray().Except(completeReplacementArr).ToHashSet();
                    var addedOrUpdatedKeys = completeReplacementArr.Except(keysToRemove).ToHashSet();
                    u.AddOrUpdate(completeReplacement.Where(kvp => addedOrUpdatedKeys.Contains(kvp.Key)));
                    u.Remove(keysToRemove);
                });
            });
        }

        public void Clear()
        {
            Dispatch(() =>
            {
                _sourceCache.Clear();
            });
        }

        public void AddOrReplace(System.Collections.Generic.IReadOnlyDictionary<TKey, TShape> additional)
        {
            Dispatch(() =>
            {
                _sourceCache.Edit(u =>
                {
                    u.AddOrUpdate(additional.Values);
                });
            });
        }

        public void Remove(IEnumerable<TKey> keys)
        {
            Dispatch(() =>
            {
                _sourceCache.Edit(u =>
                {
                    u.RemoveKeys(keys);
                });
            });
        }

        public void Remove(IEnumerable<TShape> items)
        {
            Dispatch(() =>
            {
                _sourceCache.Edit(u =>
                {
                    u.Remove(items);
                });
            });
        }
    }
}
