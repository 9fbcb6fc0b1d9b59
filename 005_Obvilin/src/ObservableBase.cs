using System;

/// <summary>
/// Base of the observable value holders: subscribers receive the values published after they
/// subscribe, the current one first.
/// </summary>
public abstract class ObservableBase<T> : IObservable<T>
{
    public abstract IDisposable Subscribe(IObserver<T> observer);
}
