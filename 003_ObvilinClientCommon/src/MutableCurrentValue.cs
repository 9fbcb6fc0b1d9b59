using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Obvilin.ClientCommon
{
    // This class's main purpose is to ensure scoped, weak value monitoring (by using the observable property) - removing subscriptions when the monitor goes out of scope.
    // This is necessary because the main subject is a BehaviorSubject that is going to stay referenced.
    public class MutableCurrentValue<T> : ICurrentValue<T>, IObservable<T>
    {
        private BehaviorSubject<T> _subject;
        private CurrentValue<T> _currentValue;

        /// <summary>
        /// The initial value is emitted at once to each new subscriber, so observers never wait for
        /// the first change.
        /// </summary>
        public MutableCurrentValue(T initialValue)
        {
            _subject = new BehaviorSubject<T>(initialValue);
            _currentValue = new CurrentValue<T>(_subject);
        }

        public T Value
        {
            get { return _subject.Value; }
            // Pushes through the subject, so every current subscriber sees the new value
            // synchronously before the setter returns.
            set { _subject.OnNext(value); }
        }

        public IObservable<T> Observable
        {
            get { return _currentValue.Observable; }
        }

        // Rule-breaking accessor for external observation
        public BehaviorSubject<T> Subject
        {
            get { return _subject; }
        }

        public CurrentValue<T> CurrentValue
        {
            get { return _currentValue; }
        }

        /// <summary>
        /// Routes through the scoped observable, not the subject, so subscriptions made via
        /// IObservable get the same scoping.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            return Observable.Subscribe(observer);
        }
    }
}
