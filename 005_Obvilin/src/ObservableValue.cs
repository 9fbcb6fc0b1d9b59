using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Obvilin.Service.Shared;

/// <summary>
/// This holds the latest value with its UTC timestamp, and it pushes each update to subscribers
/// through a BehaviorSubject.
/// </summary>
public sealed class ObservableValue<T> : ObservableBase<T>, StateObservable<T>, IObservable<T>, IAsyncEnumerable<T>, IPopulatableValue<T>, IContextDumpable
{
	private readonly BehaviorSubject<ValueSample<T>> subject;
	private IObservable<T> values;
	private readonly LifetimeScope scope;
	private ValueSample<T> current;
	private int version;
	private readonly object sync;

	public ObservableValue(T initialValue, LifetimeScope scope)
	{
		sync = new object();
		this.scope = scope;
		current = new ValueSample<T>(initialValue, DateTime.UtcNow);
		subject = new BehaviorSubject<ValueSample<T>>(current);
		values = subject.Select(sample => sample.Value());
		scope?.AddAction(subject.OnCompleted);
	}

	public override IDisposable Subscribe(IObserver<T> observer)
	{
		return values.Subscribe(observer);
	}

	internal BehaviorSubject<ValueSample<T>> Subject()
	{
		return subject;
	}

	public StateObservable<T> AsObservable()
	{
		return this;
	}

	public void Update(T value)
	{
		// The lock keeps current and the subject's emitted value in the same order, even when
		// callers update at the same time.
		lock (sync)
		{
			ValueSample<T> sample = new ValueSample<T>(value, DateTime.UtcNow);
			current = sample;
			// The barrier publishes the new sample before subscribers are notified, so readers of
			// Value() do not see a stale sample.
			Interlocked.MemoryBarrier();
			subject.OnNext(sample);
		}
	}

	public T Value()
	{
		// Reads take no lock. The barrier together with a single reference read gives a consistent
		// value and timestamp pair.
		Interlocked.MemoryBarrier();
		ValueSample<T> sample = current;
		return sample.Value();
	}

	public DateTime LastUpdated()
	{
		Interlocked.MemoryBarrier();
		ValueSample<T> sample = current;
		return sample.Timestamp();
	}

	public StateObservable<TProjected> Project<TProjected>(Func<T, TProjected> projector, LifetimeScope scope = null)
	{
		lock (sync)
		{
			// The projector runs once on the current value to seed the wrapper. Skip(1) then drops
			// the replayed value so it is not delivered twice.
			T value = subject.Value.Value();
			TProjected initial = projector(value);
			// When no scope is passed, the projection is tied to this instance's lifetime scope.
			return new ObservableWrapper<TProjected>(values.Skip(1).Select(projector), initial, scope ?? this.scope);
		}
	}

	public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
	{
		return System.Linq.AsyncEnumerableEx.ToAsyncEnumerable(values).GetAsyncEnumerator(cancellationToken);
	}

	public void Dump(StringBuilder builder, DumpContext context)
	{
		builder.Append(StringTable.GetPropertyName(-1584608726));
		context.AppendValue(subject.Value.Value(), null);
		builder.Append(StringTable.GetPropertyName(-1584590660));
	}
}
