using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

internal sealed class SwitchingObservable<T> {
	readonly Subject<IObservable<T>> sources;
	readonly IObservable<T> merged;
	IDisposable connection;
	IDisposable subscription;

	public SwitchingObservable(IObservable<T> initial) {
		sources = new Subject<IObservable<T>>();
		// Switch drops the previous source as soon as a new one is pushed; Publish shares one
		// upstream subscription among all observers.
		IConnectableObservable<T> published = sources.AsObservable().Switch().Publish();
		merged = published;
		connection = published.Connect();
		// Connects and holds an empty subscription so the feed stays live before any caller
		// subscribes.
		subscription = merged.Subscribe();
		sources.OnNext(initial);
	}

	public SwitchingObservable() : this(Observable.Never<T>()) {}

	public void Push(IObservable<T> source) {
		sources.OnNext(source);
	}

	public IObservable<T> GetMerged() {
		return merged;
	}
}
