// Stand-in helper for the tree controls (not the maker's code), written from the callers in this repo.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>Compares tree items by identity, so value-equal items (records) stay distinct rows.</summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);

        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
