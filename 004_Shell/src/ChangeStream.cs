using System;
using System.Reactive.Subjects;

internal static partial class ChangeStream<T>
{
    private static readonly Stream stream = new Stream();

    public static Stream Get() => stream;

    /// <summary>
    /// Every property change any instance of T raises, as it is raised.
    /// </summary>
    internal sealed class Stream
    {
        private readonly Subject<Change> changes = new Subject<Change>();

        public IObservable<Change> Changes => changes;

        public void Publish(T item, string? propertyName) => changes.OnNext(new Change(item, propertyName));
    }

    internal sealed record Change(T Item, string? PropertyName)
    {
        public T GetItem() => Item;
    }
}
