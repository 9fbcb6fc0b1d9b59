/*
 * Splits a list or collection into consecutive chunks of at most chunkSize items, in source order,
 * lazily through iterators. Chunk indexes an IList directly, while ChunkEnumerable walks any
 * ICollection with a foreach and a running index. Both follow the same fill, emit and trim steps.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.ClientCommon.Core
{
    public static class EnumerableChunkExtensions
    {
        public static IEnumerable<IList<T>> Chunk<T>(this IList<T> list, int chunkSize)
        {
            if (list.Count == 0)
                yield break;
            // A list that fits in one chunk is returned as it is, without copying.
            if (list.Count <= chunkSize)
            { 
                yield return list;
                yield break;
            }
            T[] sublist = new T[chunkSize];
            int startIndex = 0;
            int latestIndex = -1;

            for (int i = 0; i < list.Count; i++)
            { 
                sublist[i - startIndex] = list[i];
                // Emits once the buffer holds chunkSize items. With 5 items and chunkSize 2 this
                // fires at i = 1 and i = 3, leaving startIndex at 4.
                if (i - startIndex + 1 == chunkSize)
                {
                    yield return sublist;
                    startIndex = i + 1;
                }
                latestIndex = i;
            }
            // Leftover items become a shorter final chunk. For 5 items, itemsToKeep = 4 - 4 + 1 =
            // 1. For 4 items startIndex ends at 4, so nothing more is emitted.
            if (startIndex != list.Count)
            {
                int itemsToKeep = latestIndex - startIndex + 1;
                System.Array.Resize(ref sublist, itemsToKeep);
                yield return sublist;
            }
        }

        public static IEnumerable<IList<T>> ChunkEnumerable<T>(this ICollection<T> list, int chunkSize)
        {
            if (list.Count == 0)
                yield break;
            if (list.Count <= chunkSize)
            {
                // Unlike Chunk, the small case copies the items into a new array.
                yield return list.ToArray();
                yield break;
            }
            T[] sublist = new T[chunkSize];
            int startIndex = 0;
            int latestIndex = -1;
            int idx = 0;
            foreach (T item in list)
            {
                sublist[idx - startIndex] = item;
                if (idx - startIndex + 1 == chunkSize)
                { 
                    yield return sublist;
                    startIndex = idx + 1;
                }
                latestIndex = idx;
                ++idx;
            }
            if (startIndex != list.Count)
            { 
                int itemsToKeep = latestIndex - startIndex + 1;
                System.Array.Resize(ref sublist, itemsToKeep);
                yield return sublist;
            }
        }
    }
}
