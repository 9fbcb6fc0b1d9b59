/*
 * Registers each component supplied at construction, checking it for leaked queryables, and then
 * attaches the collected list to ServiceHooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class ComponentRegistry
{
    private readonly ComponentContext context;

    private readonly IEnumerable<IComponent> components;

    private readonly List<IComponent> items = new List<IComponent>();

    public ComponentRegistry(ComponentContext context, IEnumerable<IComponent> components)
    {
        this.context = context;
        this.components = components;

        foreach (var component in this.components)
        {
            this.Register(component);
        }

        // Attach runs once, after the constructor's components are registered; later Register
        // calls do not trigger it again.
        this.Attach();
    }

    private void Attach()
    {
        ServiceHooks.Attach(this.items);
    }

    /// <summary>
    /// Initializes the component inside a QueryTracker scope and tracks each of its queryables; if
    /// completing the tracker reports any leaked object, the process exits with code -1.
    /// </summary>
    public void Register<T>(T item) where T : IComponent
    {
        this.items.Add(item);

        var tracker = QueryTracker.Begin();
        item.Initialize();
        foreach (var query in item.GetQueryables())
        {
            QueryTracker.Track(query);
        }

        IReadOnlyList<TrackedObject> leaked = tracker.Complete();
        if (leaked.Any())
        {
            Environment.Exit(-1);
        }
    }

    public IEnumerable<IComponent> GetItems()
    {
        return this.items;
    }
}
