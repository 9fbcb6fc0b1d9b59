using System.Collections.Generic;

/// <summary>
/// Every bindable registers here when it is constructed (CommandHostBase), in creation order.
/// </summary>
public static class BindableTracker
{
    private static readonly List<IBindable> created = new List<IBindable>();

    public static void Register(IBindable bindable)
    {
        lock (created)
        {
            created.Add(bindable);
        }
    }
}
