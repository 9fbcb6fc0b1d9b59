using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

/// <summary>
/// A background part of the service that runs while everything it depends on is there: each
/// dependency type is either a watched value, present when it is not null, or
/// MessageSubscription&lt;TService&gt;, present while that other service runs. Once launched it starts
/// as soon as all dependencies are present and stops, with a reason, when one goes away or the
/// launch token is cancelled. The derived classes name their hooks in several ways; each group
/// below is called together.
/// </summary>
public abstract class ServiceBase
{
    private static readonly ObservableValue<ImmutableHashSet<Type>> runningServices = new ObservableValue<ImmutableHashSet<Type>>(ImmutableHashSet<Type>.Empty, null);

    private readonly object gate = new object();
    private readonly Dictionary<Type, bool> present = new Dictionary<Type, bool>();
    private CancellationToken stoppingToken;
    private bool launched;
    private CancellationTokenSource running;

    protected ServiceBase() : this(Type.EmptyTypes)
    {
    }

    protected ServiceBase(Type[] dependencies)
    {
        foreach (var dependency in dependencies)
        {
            present[dependency] = false;
            if (dependency.IsGenericType && dependency.GetGenericTypeDefinition() == typeof(MessageSubscription<>))
            {
                var serviceType = dependency.GetGenericArguments()[0];
                runningServices.Subscribe(services => SetPresent(dependency, services.Contains(serviceType)));
            }
        }
    }

    public bool IsRunning() => running != null;

    /// <summary>
    /// Lets the service run from now on, until the token is cancelled.
    /// </summary>
    public void Start(CancellationToken stoppingToken)
    {
        lock (gate)
        {
            this.stoppingToken = stoppingToken;
            launched = true;
        }
        stoppingToken.Register(() => Evaluate("stopping"));
        Evaluate("started");
    }

    protected void Watch<T>(StateObservable<T> source)
    {
        source.Subscribe(value => SetPresent(typeof(T), value != null));
    }

    protected void SetDependencyOn<T>(StateObservable<T> source) => Watch(source);

    protected void RegisterDependency<T>(StateObservable<T> source) => Watch(source);

    private void SetPresent(Type dependency, bool isPresent)
    {
        lock (gate)
        {
            present[dependency] = isPresent;
        }
        Evaluate(isPresent ? "dependency available" : dependency.Name + " is gone");
    }

    private void Evaluate(string reason)
    {
        lock (gate)
        {
            bool ready = launched && !stoppingToken.IsCancellationRequested && present.Values.All(isPresent => isPresent);
            if (ready && running == null)
            {
                running = new CancellationTokenSource();
                var token = running.Token;
                OnStart(in token);
                OnExecute(in token);
                RunStartup(in token);
                OnStart();
                runningServices.Update(runningServices.Value().Add(GetType()));
            }
            else if (!ready && running != null)
            {
                OnMessage(reason);
                OnNotified(reason);
                LogMessage(reason);
                LogEvent(reason);
                runningServices.Update(runningServices.Value().Remove(GetType()));
                running.Cancel();
                running = null;
                OnStop();
                LogStartup();
                ShutdownLinks();
            }
        }
    }

    // Starting, with the token that is cancelled when the service stops.
    protected virtual void OnStart(in CancellationToken cancellationToken) { }

    protected virtual void OnExecute(in CancellationToken cancellationToken) { }

    protected virtual void RunStartup(in CancellationToken cancellationToken) { }

    // Started.
    protected virtual void OnStart() { }

    // Stopping, with the reason.
    protected virtual void OnMessage(string reason) { }

    protected virtual void OnNotified(string reason) { }

    protected virtual void LogMessage(string reason) { }

    protected virtual void LogEvent(string reason) { }

    // Stopped.
    protected virtual void OnStop() { }

    protected virtual void LogStartup() { }

    protected virtual void ShutdownLinks() { }
}

/// <summary>
/// Names, as a dependency of a ServiceBase, another service that must be running.
/// </summary>
public sealed class MessageSubscription<TService> where TService : ServiceBase
{
}
