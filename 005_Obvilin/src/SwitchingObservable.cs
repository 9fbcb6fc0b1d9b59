using System;

/// <summary>
/// Emits values from whichever source was pushed most recently; Switch unsubscribes from the
/// previous source whenever a new one arrives.
/// </summary>
internal sealed class SwitchingObservable<T> {
    private readonly System.Reactive.Subjects.Subject<IObservable<T>> _sources;
    private readonly IObservable<T> _published;
    private IDisposable _connection;
    private IDisposable _subscription;
    public SwitchingObservable(System.IObservable<T> source) {
        _sources = new System.Reactive.Subjects.Subject<IObservable<T>>();
        var published = System.Reactive.Linq.Observable.Publish<T>(System.Reactive.Linq.Observable.Switch<T>(System.Reactive.Linq.Observable.AsObservable<IObservable<T>>(_sources)));
        _published = published;
        // Connecting immediately, and keeping a permanent subscriber, keeps the Switch pipeline
        // running even while no outside observer is attached. Values emitted while nobody else is
        // subscribed are therefore lost, not replayed.
        _connection = published.Connect();
        _subscription = System.ObservableExtensions.Subscribe<T>(_published);
        // The initial source is pushed only after connecting, so Switch is already listening when
        // it arrives.
        _sources.OnNext(source);
    }
    /// <summary>
    /// Starts with a source that never emits, so nothing flows until Push supplies a real source.
    /// </summary>
    public SwitchingObservable() : this(System.Reactive.Linq.Observable.Never<T>()) {
    }
    public void Push(System.IObservable<T> source) {
        _sources.OnNext(source);
    }
    public IObservable<T> GetObservable() {
        return _published;
    }
}
