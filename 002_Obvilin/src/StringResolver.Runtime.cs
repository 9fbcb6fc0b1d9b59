// Stand-in pieces that StringResolver's decoding calls and no file declares. They decode nothing:
// the embedded resource the strings come from is absent, and no text is recovered here.
internal static partial class StringResolver
{
    [System.Flags]
    private enum CallerFlags
    {
        Reflection = 1,
        Trusted = 2,
        Untrusted = 4,
    }
}

internal static class TamperGuard
{
    /// <summary>
    /// Stand-in: no tamper value; 0.
    /// </summary>
    internal static long enz()
    {
        return 0L;
    }
}

namespace Iterators
{
    /// <summary>
    /// Stand-in: an empty sequence of ints.
    /// </summary>
    internal sealed class IntSequence : IItemCollection<int>
    {
        public IntSequence(int seed)
        {
        }

        public int Salt { get; set; }

        IItemEnumerator<int> IItemCollection<int>.GetEnumerator()
        {
            return new Enumerator();
        }

        public IIterator GetDataSource()
        {
            return new Enumerator();
        }

        private sealed class Enumerator : IItemEnumerator<int>
        {
            public bool MoveNext()
            {
                return false;
            }

            public int GetCurrent()
            {
                return 0;
            }

            object IIterator.GetCurrent()
            {
                return GetCurrent();
            }

            public void Reset()
            {
            }

            public void Refresh()
            {
            }
        }
    }
}
