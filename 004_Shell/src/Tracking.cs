using System;
using System.Collections.Immutable;
using Obvilin.Service.Shared;

/// <summary>
/// The work in progress the busy panels show: each tracked item is a node until its handle is
/// disposed, and may have tracked children of its own.
/// </summary>
public sealed class TrackingSetting
{
    private readonly object syncRoot = new();
    private readonly MutableCurrentValue<ImmutableList<TrackingNode>> nodes = new(ImmutableList<TrackingNode>.Empty, Lifetime.AppLifetime);

    public ICurrentValue<ImmutableList<TrackingNode>> GetNodes() => nodes.CurrentValue;

    /// <summary>
    /// Tracks an item until the returned handle is disposed; the scope says which panel shows it.
    /// </summary>
    public TrackingHandle TrackItem(string name, TrackingKind kind, NodeAction? action, TrackingScope? scope)
    {
        var node = new TrackingNode(name, kind, action, scope);
        lock (syncRoot)
        {
            nodes.Update(nodes.Value.Add(node));
        }
        return new TrackingHandle(node, () =>
        {
            lock (syncRoot)
            {
                nodes.Update(nodes.Value.Remove(node));
            }
        });
    }
}

internal static class SchedulerHubFactory
{
    public static TrackingSetting Create() => new TrackingSetting();
}

/// <summary>
/// Tells apart the items of one panel.
/// </summary>
public sealed class TrackingScope
{
}

public sealed class TrackingNode
{
    private readonly TrackingSetting children = new();

    public TrackingNode(string description, TrackingKind kind, NodeAction? command, TrackingScope? scope)
    {
        Id = Guid.NewGuid();
        Description = description;
        Kind = kind;
        Command = command;
        Scope = scope;
    }

    public Guid Id { get; }

    public string Description { get; }

    public TrackingKind Kind { get; }

    public NodeAction? Command { get; }

    public TrackingScope? Scope { get; }

    public ICurrentValue<ImmutableList<TrackingNode>> GetChildren() => children.GetNodes();

    internal TrackingSetting GetTracker() => children;
}

/// <summary>
/// Disposing ends the tracked item.
/// </summary>
public sealed class TrackingHandle : IDisposable
{
    private readonly TrackingNode node;
    private Action? end;

    internal TrackingHandle(TrackingNode node, Action end)
    {
        this.node = node;
        this.end = end;
    }

    /// <summary>
    /// Tracks items under this one.
    /// </summary>
    public TrackingSetting GetTracker() => node.GetTracker();

    public TrackingNode GetNode() => node;

    public void Dispose()
    {
        end?.Invoke();
        end = null;
    }
}

/// <summary>
/// A button beside a tracked item: its caption and the queue whose callback it runs.
/// </summary>
public sealed class NodeAction
{
    private readonly string caption;
    private readonly TaskQueue queue;

    public NodeAction(string caption, TaskQueue queue)
    {
        this.caption = caption;
        this.queue = queue;
    }

    public string GetCaption() => caption;

    public TaskQueue GetQueue() => queue;
}

/// <summary>
/// Holds the callback a tracked item's button runs; the latest registration wins.
/// </summary>
public sealed class TaskQueue
{
    private readonly MutableCurrentValue<Action?> callback = new(null, Lifetime.AppLifetime);

    public ICurrentValue<Action?> Callback => callback.CurrentValue;

    public void Register(Action action) => callback.Update(action);
}

/// <summary>
/// A panel that tracks work of its own.
/// </summary>
public interface IPanelHost
{
    TrackingScope GetTrackingScope();

    TrackingHandle TrackItem(string name, TrackingKind kind = TrackingKind.Normal, NodeAction? action = null);
}
