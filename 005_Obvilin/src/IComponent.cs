using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A part of the service that initializes itself and reports the values it tracks.
/// </summary>
public interface IComponent
{
    void Initialize();

    IEnumerable<TrackedObject> GetQueryables();
}

/// <summary>
/// What the components of a registry share.
/// </summary>
public sealed class ComponentContext
{
}

/// <summary>
/// Holds the registered components once all of them are initialized.
/// </summary>
internal static class ServiceHooks
{
    private static IReadOnlyList<IComponent> components = new IComponent[0];

    public static void Attach(IEnumerable<IComponent> registered)
    {
        components = registered.ToArray();
    }

    public static IReadOnlyList<IComponent> GetComponents() => components;
}

/// <summary>
/// Collects the tracked values a component reports while it initializes; a value whose key is
/// reported a second time is one too many.
/// </summary>
internal sealed class QueryTracker
{
    [System.ThreadStatic]
    private static QueryTracker current;

    private readonly List<TrackedObject> tracked = new List<TrackedObject>();

    public static QueryTracker Begin()
    {
        current = new QueryTracker();
        return current;
    }

    public static void Track(TrackedObject query)
    {
        current?.tracked.Add(query);
    }

    public IReadOnlyList<TrackedObject> Complete()
    {
        if (current == this)
        {
            current = null;
        }
        return tracked.GroupBy(query => query.GetKey()).Where(group => group.Count() > 1).SelectMany(group => group.Skip(1)).ToArray();
    }
}
