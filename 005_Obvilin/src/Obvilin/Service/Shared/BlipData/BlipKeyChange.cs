/*
 * Describes one recorded edit to a keyed collection: remove everything, remove some keys, replace
 * all contents, or add and overwrite items. Type lets a consumer switch on the kind of edit
 * without type tests, and then cast to read the payload. Remove, Replace and Set keep the
 * collection reference they are given.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    public class BlipKeyChangeRemoveAll<TKey, TShape> : BlipKeyChange<TKey, TShape>
    {
        private BlipKeyChangeRemoveAll()
        {
        }

        /// <summary>
        /// The private constructor makes this property the only instance for each TKey and TShape
        /// pairing.
        /// </summary>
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
            // For a Replace, the dictionary is the complete new contents rather than a difference.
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

    // No-shape due to singleton instance. No generics will produce a singleton for ALL instantiations.
    public abstract class BlipKeyChange<TKey, TShape>
    {
      public abstract BlipKeyChangeType Type { get; }
    }
}
