/*
 * An immutable pairing of a version number with a value. Readers swap or read it as a single
 * reference, so version and value always match.
 */
using DiffLib;
using System;
using System.Collections.Immutable;
using System.Reactive.Subjects;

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
        /// Lets the hosts assign a (version, value) tuple directly to a field of this type.
        /// </summary>
        public static implicit operator BlipVersionedValue<T>((int Version, T Value) t)
        {
            return new BlipVersionedValue<T>(t.Version, t.Value);
        }
    }
}
