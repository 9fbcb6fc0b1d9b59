using System;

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
		// Subscribes to source right away, when MergeMap is called, not when the result is
		// subscribed.
		var resultStore = new SwitchingObservable<TSub>();

		// Each element's observable goes into the store, whose merged output is returned.
		source.Subscribe(x => resultStore.Push(function(x)));

		return resultStore.GetMerged();
	}
}
