/*
 * Wraps a DynamicData SourceCache of shapes and sends every edit through Dispatch. Dispatch passes
 * the edit to a captured Action<Action>, or runs it inline when none was captured. Each shape's
 * key comes from the shape type itself, and readers follow changes through ObservableCache. The
 * name-based constructor shares another instance's cache instead of creating a new one.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Obvilin.Service.Shared.BlipData
{
    public class BlipClientKeyedCollection< TShape, TKey >
        where TShape : IBlipDataKeyShape<TShape,TKey>
    {
        readonly SourceCache< TShape, TKey > _sourceCache;
        private Action<Action> _dispatcher;

        public BlipClientKeyedCollection()
        {
            // The static dispatcher is read only once, here, so SetDispatcher must run before
            // construction for this instance to use it.
            _dispatcher = BlipClientDispatcher.Dispatcher;
            // TShape must expose a public static ShapeKeySelector property holding a Func<TShape,
            // TKey>; if the property is missing, GetProperty returns null and construction throws.
            var func = (Func<TShape, TKey>)typeof( TShape ).GetProperty(
                    "ShapeKeySelector",
                    BindingFlags.Static | BindingFlags.Public )
                .GetValue( null );
            _sourceCache = new SourceCache<TShape, TKey>( func );
        }

        /// <summary>
        /// A view on the collection that the value holder keeps under this name.
        /// </summary>
        public BlipClientKeyedCollection( string name, IValueHolder valueHolder )
        {
            var held = valueHolder.GetKeyedCollection< TShape, TKey >( name );
            // Shares the held instance's cache and dispatcher, so edits made through either object
            // reach the same subscribers.
            _dispatcher = held._dispatcher;
            _sourceCache = held._sourceCache;
        }

        private void Dispatch( Action act )
        {
            // With no dispatcher, the edit runs synchronously on the calling thread.
            if( _dispatcher == null )
                act();
            else
                _dispatcher( act );
        }

        public IObservableCache< TShape, TKey > ObservableCache => _sourceCache.AsObservableCache();

        public void ReplaceContents( IReadOnlyDictionary< TKey, TShape > completeReplacement )
        {
            // The edit may run later on the dispatcher, so the dictionary is read at that time,
            // not when this method is called.
            Dispatch( () => _sourceCache.Edit( u =>
                {
                    // A null replacement empties the cache; Load clears the cache before adding.
                    if( completeReplacement == null )
                    {
                        u.Load( Array.Empty< TShape >() );
                    }
                    else
                    {
                        u.Load( completeReplacement.Values );
                    }
                } ) );
        }

        public void Clear()
        {
            Dispatch( () => _sourceCache.Clear() );
        }


        public void AddOrReplace( IReadOnlyDictionary< TKey, TShape > additional )
        {
            Dispatch( () => _sourceCache.Edit( u =>
                {
                    // Only Values are used: each item's key comes from ShapeKeySelector, so the
                    // dictionary's own keys play no part.
                    u.AddOrUpdate( additional.Values );
                } ) );
        }

        public void Remove( IEnumerable< TKey > keys )
        {
            Dispatch( () => _sourceCache.Edit( u =>
                {
                    u.RemoveKeys( keys );
                } ) );
        }

        public void Remove( IEnumerable< TShape > items )
        {
            Dispatch( () => _sourceCache.Edit( u =>
                {
                    // Each item is removed by the key the selector gives it.
                    u.Remove( items );
                } ) );
        }
    }
}
