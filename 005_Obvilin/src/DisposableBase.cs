using System;

/// <summary>
/// Disposes once: the first Dispose marks the object disposed and runs DisposeManaged under the
/// lock.
/// </summary>
public class DisposableBase : IDisposable
{
    private bool disposed;

    public object SyncRoot = new object();

    public bool IsDisposed() => disposed;

    public void Dispose()
    {
        lock (SyncRoot)
        {
            if (!disposed)
            {
                disposed = true;
                DisposeManaged();
            }
        }
    }

    protected virtual void DisposeManaged()
    {
    }
}
