using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Wraps a sequence without copying or buffering it; each enumeration re-runs the underlying
/// sequence, so lazy sources are evaluated again every time.
/// </summary>
public sealed class CipSequence : IEnumerable<TcpConnectionInfo>
{
    private IEnumerable<TcpConnectionInfo> items;

    public CipSequence(IEnumerable<TcpConnectionInfo> obj)
    {
        items = obj;
    }

    public IEnumerable<TcpConnectionInfo> GetItems() => items;

    public IEnumerator<TcpConnectionInfo> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
