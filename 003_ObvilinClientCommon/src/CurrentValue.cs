using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.ClientCommon
{
    /// <summary>
    /// A value and its changes; subscribing to it subscribes to Observable.
    /// </summary>
    public interface ICurrentValue<out T> : IObservable<T>
    {
        T Value { get; }
        IObservable<T> Observable { get; }
    }

    /// <summary>
    /// A read-only view of a value source, such as the BehaviorSubject of a MutableCurrentValue:
    /// Value is the latest value the source gave, and Observable is the source itself, so each
    /// subscriber gets the current value first when the source replays it.
    /// </summary>
    public class CurrentValue<T> : ICurrentValue<T>
    {
        private readonly IObservable<T> _source;
        private T _latest;

        public CurrentValue(IObservable<T> source)
        {
            _source = source;
            _source.Subscribe(v => _latest = v);
        }

        /// <summary>
        /// A value that stays as given.
        /// </summary>
        public CurrentValue(T value)
            : this(System.Reactive.Linq.Observable.Return(value))
        {
        }

        public T Value
        {
            get { return _latest; }
        }

        public IObservable<T> Observable
        {
            get { return _source; }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _source.Subscribe(observer);
        }
    }

    /// <summary>
    /// A current value that starts at the given value and follows the observable after that.
    /// </summary>
    public class FromObservableCurrentValue<T> : ICurrentValue<T>
    {
        private readonly BehaviorSubject<T> _subject;

        public FromObservableCurrentValue(IObservable<T> source, T initialValue)
        {
            _subject = new BehaviorSubject<T>(initialValue);
            source.Subscribe(_subject);
        }

        public T Value
        {
            get { return _subject.Value; }
        }

        public IObservable<T> Observable
        {
            get { return _subject.AsObservable(); }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
