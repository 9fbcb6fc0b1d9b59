/*
 * Wraps a BehaviorSubject that starts with a given value, exposing it for publishing and as a
 * read-only observable that replays the latest value to new subscribers.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Obvilin.ClientCommon
{
  public class SubjectAndRememberedObservable<T>
  {
    private readonly BehaviorSubject<T> _subject;
    private readonly IObservable<T> _observable;


    public SubjectAndRememberedObservable(T initialValue)
    {
      _subject = new BehaviorSubject<T>(initialValue);
      _observable = _subject.AsObservable();
    }

    public BehaviorSubject<T> Subject
    {
      get { return _subject; }
    }

    public IObservable<T> Observable
    {
      get { return _observable; }
    }
  }
}
