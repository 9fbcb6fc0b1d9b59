using System;

/// <summary>
/// Dispose runs DisposeManaged at most once, guarded by SyncRoot.
/// </summary>
public class DisposableBase : IDisposable
{
    private bool disposed;

    /// <summary>
    /// Public so subclasses and callers can share this lock with disposal.
    /// </summary>
    public object SyncRoot = new object();

    public DisposableBase()
    {
    }

    public bool IsDisposed()
    {
        return disposed;
    }

    private void SetDisposed(bool a)
    {
        disposed = a;
    }

    public void Dispose()
    {
        lock (SyncRoot)
        {
            // A second Dispose call does nothing.
            if (!IsDisposed())
            {
                // Flag set before cleanup, so a throwing DisposeManaged still leaves the object
                // disposed.
                SetDisposed(true);
                DisposeManaged();
            }
        }
    }

    protected virtual void DisposeManaged()
    {
    }

    public void ThrowIfDisposed()
    {
        lock (SyncRoot)
        {
            if (IsDisposed())
            {
                throw new ObjectDisposedException(GetType().Name + " is already disposed.");
            }
        }
    }
}
