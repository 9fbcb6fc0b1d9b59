/*
 * Pairs a value with an int version, and hosts a single value whose version rises by one only when
 * an Update changes it under Equals. Writers replace the pair under a lock and publish the new
 * version after releasing it. Readers take the pair lock-free, or ask CheckIfNewer for it when
 * their version is behind.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;

namespace Obvilin.Service.Shared.BlipData
{
    public class BlipVersionedValue<T>
    {
        public BlipVersionedValue(int version, T value)
        {
            Version = version;
            Value = value;
        }

        public int Version { get; }
        public T Value { get; }

        public void Deconstruct(out int version, out T value)
        {
            version = Version;
            value = Value;
        }

        /// <summary>
        /// Lets (version, value) tuples be assigned wherever a BlipVersionedValue is expected, as
        /// the fields here do.
        /// </summary>
        public static implicit operator BlipVersionedValue<T>( (int version, T value) t )
        {
            return new BlipVersionedValue<T>( t.version, t.value );
        }
    }

    public class BlipHostedValue<T> : BlipHostedValueBase<T>, IPopulatableValue<T>
    {
        public BlipHostedValue( T item )
        {
            _currentValue = (0, item);
        }

        public override void Update( T item )
        {
            int version = -1;
            lock( _lock )
            {
                var (oldVersion, oldValue) = _currentValue;
                // Equal values, both null included, leave the version unchanged and publish
                // nothing: holding 5 at version 3, Update(5) does nothing, while Update(6) sets
                // version 4 and emits 4.
                if( (Equals( oldValue, null ) && Equals( item, null ))
                    || Equals( oldValue, item ) )
                    return;

                version = oldVersion + 1;
                _currentValue = (version, item);
            }
            _versionSubject.OnNext( version );
        }

        public T Value => _currentValue.Value;

        public override BlipVersionedValue<T> GetVersionedValue()
        {
            return Volatile.Read( ref _currentValue );
        }

        public (int, T)? CheckIfNewer(int version)
        {
            lock( _lock )
            {
                var (currentVersion,currentValue) = _currentValue;
                // Only a strictly newer version returns the pair: with version 4 stored, a caller
                // holding 3 gets (4, value), while one holding 4 gets null.
                if( currentVersion > version )
                {
                    return (currentVersion, currentValue);
                }
            }
            return null;
        }

        public override IObservable<int> VersionChanges => _versionSubject.AsObservable();

        BlipVersionedValue<T> _currentValue;

        readonly Subject< int > _versionSubject = new Subject< int >();

        readonly object _lock = new object();
    }
}
