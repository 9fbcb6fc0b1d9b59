/*
 * Keeps a DynamicData SourceCache of keyed shapes and exposes it read-only. Every mutation goes
 * through Dispatch, which hands it to the dispatcher captured from BlipClientDispatcher at
 * construction, or runs it inline when none was set. The key selector is read by reflection from a
 * public static Key property on TShape.
 */
using System.Reflection;
using DynamicData;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
    public class BlipClientKeyedCollection<TShape, TKey> where TShape : IKeyedShape<TShape, TKey>
    {
        private readonly SourceCache<TShape, TKey> _sourceCache;

        private Action<Action>? _dispatcher;

        public BlipClientKeyedCollection()
        {
            // Captured once, so a later SetDispatcher call does not affect collections that
            // already exist.
            _dispatcher = BlipClientDispatcher.Dispatcher;

            // If TShape lacks a public static Key property, GetProperty returns null and
            // construction throws; the property's value must be a Func<TShape, TKey>.
            var s = (Func<TShape, TKey>)typeof(TShape)
                .GetProperty(nameof(IKeyedShape<TShape, TKey>.Key), BindingFlags.Public | BindingFlags.Static)!.GetValue(null);

            _sourceCache = new SourceCache<TShape, TKey>(s);
        }

        private void Dispatch(Action act)
        {
            if (_dispatcher == null)
            {
                act.Invoke();
                return;
            }

            _dispatcher(act);
        }

        public IObservableCache<TShape, TKey> ObservableCache => _sourceCache.AsObservableCache();

        /// <summary>
        /// Makes the cache match the dictionary in one Edit, so subscribers get a single change
        /// set, and null empties it. Example: cache {a,b} and replacement {b,c} give removal {a}
        /// and add-or-update {b,c}.
        /// </summary>
        public void ReplaceContents(IReadOnlyDictionary<TKey, TShape> completeReplacement)
        {
            Dispatch(() =>
            {
                _sourceCache.Edit(u =>
                {
                    if (completeReplacement == null)
                    {
                        u.Load(Array.Empty<TShape>());
                        return;
                    }

                    var completeReplacementKeys = completeReplacement.Keys.ToArray();

                    var removeKeys = u.Keys.ToArray().Except(completeReplacementKeys)
                        .ToHashSet();

                    var addedOrUpdatedKeys = completeReplacementKeys
                        .Except(removeKeys).ToHashSet();

                    ((ICacheUpdater<TShape, TKey>)u).AddOrUpdate(completeReplacement.Where(kvp => addedOrUpdatedKeys.Contains(kvp.Key)));
                    ((ICacheUpdater<TShape, TKey>)u).Remove(removeKeys);
                });
            });
        }

        public void Clear()
        {
            Dispatch(() => _sourceCache.Clear());
        }

        public void AddOrReplace(IReadOnlyDictionary<TKey, TShape> additional)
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
