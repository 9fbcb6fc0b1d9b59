using System;
using System.Collections.Generic;

/// <summary>
/// A value that can be read now and observed for its later updates.
/// </summary>
public interface ObservableValue<T> : IObservable<T>, IAsyncEnumerable<T>
{
    T Value { get; }
}
