/*
 * Stands between clients and a replaceable event sink. Publish and PublishMany go to the current
 * provider, and each Subscribe call is recorded so it can be replayed when SetTarget installs a
 * new provider. Until SetTarget runs, a NoOpObservableService is the provider.
 */
using System;
using System.Collections.Generic;
using Obvilin.Client;

public sealed class ServiceEventDispatcher : IEventSink, IEventPublisher, IServiceEventSubscriber
{
    #region Constructors

    public ServiceEventDispatcher()
    {
        // Initialize the target to a no-op instance.
        // It's not null so that clients don't need to do null checks.
        Provider = new NoOpObservableService();
    }

    #endregion


    #region Fields

    /// <summary>
    /// SetTarget(null) makes publishing skip silently, though null is still handed to each recorded
    /// subscription.
    /// </summary>
    private IEventSink Provider = null;

    private readonly List<Subscription<IEventSink>> Observables = new List<Subscription<IEventSink>>();

    #endregion


    #region IEventPublisher interface

    public void SetTarget(IEventSink _provider)
    {
        this.Provider = _provider;

        // Every recorded subscription is handed the new provider, so existing handlers follow the
        // switch.
        foreach (Subscription<IEventSink> observable in this.Observables)
        {
            observable.ObserveProvider(_provider);
        }
    }

    public void Publish(ServiceEvent _evt, bool _synchronous = false)
    {
        if (this.Provider != null)
        {
            this.Provider.Publish(_evt, _synchronous);
        }
    }

    public void PublishMany(ServiceEvent[] _evts, bool _synchronous = false)
    {
        if (this.Provider != null)
        {
            this.Provider.PublishMany(_evts, _synchronous);
        }
    }

    public IDisposable Subscribe(Action<ServiceEvent[]> _handler, string _sessionId, params String[] _events)
    {
        // The lambda captures the handler, session id and event names so the same subscription can
        // be made against each new provider. RemoveObservable is passed as the callback that takes
        // it out of the list.
        var observable = new Subscription<IEventSink>(
            _provider => _provider.Subscribe(_handler, _sessionId, _events),
            RemoveObservable);

        // Added before observing, so a SetTarget that runs later still reaches it.
        this.Observables.Add(observable);

        if (this.Provider != null)
        {
            observable.ObserveProvider(this.Provider);
        }

        return observable;
    }

    private void RemoveObservable(Subscription<IEventSink> _observable)
    {
        this.Observables.Remove(_observable);
    }

    #endregion
}
