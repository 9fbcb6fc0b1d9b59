/*
 * Describes the kinds of change a keyed collection can log, each subclass reporting its kind
 * through Type, and pairs a value with a version number. BlipHostedKeyedCollection logs one of
 * these changes for each version alongside the dictionary that results from it. BlipVersionedValue
 * is what GetVersionedValue returns, so a reader gets a version and the value that belongs to it
 * in one object.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    public class BlipKeyChangeRemoveAll<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        /// <summary>
        /// The private constructor leaves Instance as the only object of this type for each
        /// TKey/TShape pair, since a remove-all carries no data.
        /// </summary>
        private BlipKeyChangeRemoveAll()
        {
        }

        public static BlipKeyChangeRemoveAll<TKey, TShape> Instance { get; } = new BlipKeyChangeRemoveAll<TKey, TShape>();

        public override BlipKeyChangeType Type => BlipKeyChangeType.RemoveAll;
    }

    public class BlipKeyChangeRemove<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeRemove(ImmutableHashSet<TKey> keys)
        {
            RemoveItems = keys;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Remove;

        public ImmutableHashSet<TKey> RemoveItems { get; }
    }

    public class BlipKeyChangeReplace<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeReplace(IReadOnlyDictionary<TKey, TShape> items)
        {
            ReplaceWithItems = items;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Replace;

        public IReadOnlyDictionary<TKey, TShape> ReplaceWithItems { get; }
    }

    public class BlipKeyChangeSet<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        public BlipKeyChangeSet(IReadOnlyDictionary<TKey, TShape> items)
        {
            SetItems = items;
        }

        public override BlipKeyChangeType Type => BlipKeyChangeType.Set;

        public IReadOnlyDictionary<TKey, TShape> SetItems { get; }
    }

    public abstract class BlipKeyChange<TKey, TShape>
    {
        public abstract BlipKeyChangeType Type { get; }
    }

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
        /// Lets a tuple such as (0, ImmutableDictionary.Empty) be assigned where a
        /// BlipVersionedValue is expected, building a new instance on each conversion.
        /// </summary>
        public static implicit operator BlipVersionedValue<T>((int Version, T Value) t)
        {
            return new BlipVersionedValue<T>(t.Version, t.Value);
        }
    }
}
