using System;

public sealed class Subscription<T0> : IDisposable where T0 : IEventSink
{
    private readonly Action<Subscription<T0>> onDispose;
    private readonly Func<T0, IDisposable> factory;
    private IDisposable current = null;

    public Subscription(Func<T0, IDisposable> a, Action<Subscription<T0>> b)
    {
        factory = a;
        onDispose = b;
    }

    /// <summary>
    /// The current subscription is disposed before a new one is created. A null or default argument
    /// only disposes.
    /// </summary>
    public void Replace(T0 a)
    {
        if (current != null)
        {
            current.Dispose();
        }

        if (a != null && !a.Equals(default(T0)))
        {
            current = factory(a);
        }
    }

    /// <summary>
    /// Releases the current subscription through Replace, then hands this instance to the onDispose
    /// callback.
    /// </summary>
    public void Dispose()
    {
        Replace(default(T0));
        onDispose(this);
    }
}
