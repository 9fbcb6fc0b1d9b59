using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public static class ObservableExtensions3
{
	/// <summary>
	/// Transform any element from <paramref name="source"/> into an observable
	/// and merge the emitted observables into one.
	/// </summary>
	/// <param name="source">
	/// The source observable.
	/// </param>
	/// <param name="function">
	/// The transform function.
	/// </param>
	/// <typeparam name="TOriginal">
	/// The element type of the source observable.
	/// </typeparam>
	/// <typeparam name="TSub">
	/// The element type of the resulting observable.
	/// </typeparam>
	public static IObservable<TSub> MergeMap<TOriginal, TSub>(
		this IObservable<TOriginal> source,
		Func<TOriginal, IObservable<TSub>> function)
	{
		// Subscribes to source when the result is subscribed, and ends that subscription, and the
		// store's hold on the last element's observable, when the result's subscription is disposed.
		return Observable.Create<TSub>(observer =>
		{
			var resultStore = new SwitchingObservable<TSub>();
			IDisposable output = resultStore.GetMerged().Subscribe(observer);

			// Each element's observable goes into the store, whose merged output is passed on.
			return new CompositeDisposable(
				source.Subscribe(x => resultStore.Push(function(x))),
				Disposable.Create(() => resultStore.Push(Observable.Never<TSub>())),
				output);
		});
	}
}
