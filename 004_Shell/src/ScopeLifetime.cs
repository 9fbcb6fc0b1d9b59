using System;
using System.Reactive.Disposables;

/// <summary>
/// A disposal scope that collects disposables and disposes them together. Shared Global, Detached
/// and Terminated instances act as sentinels.
/// </summary>
public sealed class ScopeLifetime : IDisposable
{
    private enum ScopeKind : byte
    {
        Scoped = 0,
        Global = 1,
        Detached = 2,
        Terminated = 3,
    }

    private static readonly ScopeLifetime global = new(ScopeKind.Global);
    private static readonly ScopeLifetime detached = new(ScopeKind.Detached);
    private static readonly ScopeLifetime terminated = new(ScopeKind.Terminated);
    private static Action? globalDisposeHandler = null;

    private DateTime createdUtc;
    /// <summary>
    /// Stays at MaxValue until disposal is recorded.
    /// </summary>
    private DateTime disposedUtc = DateTime.MaxValue;
    private bool disposed;
    private readonly ScopeKind kind;
    private readonly object syncRoot = new();
    private readonly CompositeDisposable disposables = new();

    public ScopeLifetime() : this(ScopeKind.Scoped)
    {
        createdUtc = DateTime.UtcNow;
    }

    private ScopeLifetime(ScopeKind kind)
    {
        this.kind = kind;
    }

    public static ScopeLifetime GetGlobal()
        => global;

    public static ScopeLifetime GetDetached()
        => detached;

    public static ScopeLifetime GetTerminated()
        => terminated;

    internal static void SetGlobalDisposeHandler(Action handler)
        => globalDisposeHandler = handler;

    public void AddDisposeAction(Action action)
        => Track(Disposable.Create(action));

    public ScopeLifetime CreateChild()
    {
        var child = new ScopeLifetime();
        // The child is tracked, so disposing this scope also disposes the child.
        Track(child, true);
        return child;
    }

    private void Track(IDisposable disposable, bool isChild)
    {
        if (IsScoped() && !IsTerminated())
        {
            if (!isChild && kind == ScopeKind.Global)
                globalDisposeHandler?.Invoke();
            return;
        }
        // A terminated scope disposes the item immediately.
        if (IsTerminated())
        {
            disposable.Dispose();
            return;
        }
        lock (syncRoot)
        {
            disposables.Add(disposable);
        }
    }

    public void Track(IDisposable disposable)
        => Track(disposable, false);

    public DateTime? GetCreatedUtc()
    {
        if (!IsScoped() && !IsTerminated())
            return createdUtc;
        return null;
    }

    public DateTime? GetDisposedUtc()
    {
        // A terminated scope reports MinValue even though Dispose was never called on it.
        if (!disposed)
            return IsTerminated() ? DateTime.MinValue : null;
        return disposedUtc;
    }

    private bool IsTerminated()
        => kind == ScopeKind.Terminated;

    public bool IsClosed()
        => IsTerminated() || disposed;

    public bool IsScoped()
        => kind != ScopeKind.Scoped;

    public bool IsDetached()
        => kind == ScopeKind.Detached;

    public void Dispose()
    {
        // Disposing the terminated sentinel is a no-op. The other shared sentinels throw.
        if (kind == ScopeKind.Terminated)
            return;
        if (kind != ScopeKind.Scoped)
            throw new InvalidOperationException(StringTable.Lookup(-274449580));
        if (disposed)
            return;
        lock (syncRoot)
        {
            // The flag and time are set under the lock, together with disposal of the tracked
            // items.
            disposed = true;
            disposedUtc = DateTime.UtcNow;
            disposables.Dispose();
        }
    }

    public void DisposeWith(Action action)
    {
        if (disposed)
            return;
        lock (syncRoot)
        {
            // Re-checked under the lock so that only one caller runs the action.
            if (disposed)
                return;
            disposed = true;
            disposedUtc = DateTime.UtcNow;
            // Clear disposes the tracked items but leaves the container usable.
            disposables.Clear();
        }
        // The action runs outside the lock, so it may call back into this scope.
        action();
    }
}
