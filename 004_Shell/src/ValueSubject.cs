/*
 * Wraps a replaceable observable value: an inner ObservableValue3 holds the current value and
 * serves subscriptions, async enumeration, projection and timestamps, while SetValue and SetSource
 * change what feeds it. Each change disposes the previous per-source child lifetime, creates a new
 * child of the overall lifetime and increments a version under a lock before attaching the new
 * source. Once the overall lifetime is closed, a change only tears down the last child. A nested
 * registrar lets internal code install callbacks fluently. A separate immutable license record is
 * laid out for MessagePack with integer keys.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using MessagePack;

public sealed partial class ValueSubject<T> : ObservableValue<T>, IObservable<T>, IAsyncEnumerable<T>, IDumpable
{
    /// <summary>
    /// Counts source attachments; the source constructor passes its starting value of 0 without
    /// incrementing, and each later change increments it atomically under _lock, so the first
    /// SetSource yields 1.
    /// </summary>
    private volatile int _version;

    /// <summary>
    /// Created once and readonly, so subscriptions, enumerators and projections all target the same
    /// object across source changes.
    /// </summary>
    private readonly ObservableValue3<T> _inner;

    private Action<(T value, int version)>? _changed;

    private Action<(ObservableValue<T> value, int version)>? _replacing;

    private Action<(ObservableValue<T> value, int version, long count)>? _appended;

    private Action<(ObservableValue<T> value, int version, long count)>? _prepended;

    /// <summary>
    /// Overall lifetime, defaulting to the global one; every per-source child is created from it,
    /// and once it is closed no new source is attached.
    /// </summary>
    private readonly ScopeLifetime _lifeBoundAll;

    /// <summary>
    /// Child lifetime of the most recently attached source; disposed on the next change and
    /// replaced by the terminated lifetime once the overall lifetime is closed.
    /// </summary>
    private ScopeLifetime _pointBoundLast;

    private bool _isStreaming;

    private readonly object _lock = new object();

    public ValueSubject(T value, ScopeLifetime? lifetime = null)
    {
        _lifeBoundAll = lifetime ?? ScopeLifetime.GetGlobal();
        _inner = new ObservableValue3<T>(value, _lifeBoundAll);
        ScopeLifetime child = _lifeBoundAll.CreateChild();
        _pointBoundLast = child;
        // The streaming flag depends only on the suffix of the type's name and is checked once
        // here; the source constructor leaves it false.
        if (typeof(T).Name.EndsWith(StringTable.Lookup(-274449766)))
        {
            _isStreaming = true;
        }
    }

    public ValueSubject(ObservableValue<T> source, ScopeLifetime? lifetime = null)
    {
        _lifeBoundAll = lifetime ?? ScopeLifetime.GetGlobal();
        _inner = new ObservableValue3<T>(source.Value, _lifeBoundAll);
        ScopeLifetime child = _lifeBoundAll.CreateChild();
        _pointBoundLast = child;
        // The initial source is attached with version 0, since nothing has incremented the counter
        // yet.
        AttachSource(source, child, _version);
    }

    /// <summary>
    /// Each access returns a new registrar over this instance; handlers it sets overwrite any set
    /// earlier.
    /// </summary>
    internal CallbackRegistrar Builder
    {
        get
        {
            return new CallbackRegistrar(this);
        }
    }

    public ObservableValue<T> AsObservable()
    {
        return this;
    }

    public void SetSource(ObservableValue<T> source)
    {
        ScopeLifetime child;
        // With the overall lifetime closed nothing is attached; the last child is disposed and
        // swapped for the terminated lifetime, so later calls dispose that instead of a live
        // scope.
        if (_lifeBoundAll.IsClosed())
        {
            lock (_lock)
            {
                _pointBoundLast.Dispose();
                _pointBoundLast = ScopeLifetime.GetTerminated();
            }
            return;
        }
        lock (_lock)
        {
            // The old child is disposed before the new one is created, ending the previous
            // source's binding before the replacement is attached.
            _pointBoundLast.Dispose();
            child = _lifeBoundAll.CreateChild();
            _pointBoundLast = child;
        }
        SetSource(source, child);
    }

    public void SetValue(T value)
    {
        ScopeLifetime child;
        if (_lifeBoundAll.IsClosed())
        {
            lock (_lock)
            {
                _pointBoundLast.Dispose();
                _pointBoundLast = ScopeLifetime.GetTerminated();
            }
            return;
        }
        lock (_lock)
        {
            _pointBoundLast.Dispose();
            child = _lifeBoundAll.CreateChild();
            _pointBoundLast = child;
        }
        // The plain value is wrapped in its own observable bound to the new child, so it goes
        // through the same attach and teardown path as an external source.
        SetSource(new ObservableValue3<T>(value, child), child);
    }

    public void ScheduleValue(ScopeLifetime lifetime, T value)
    {
        // The value is applied only when the given lifetime is disposed, not at call time.
        lifetime.AddDisposeAction(() =>
        {
            SetValue(value);
        });
    }

    public void TrackValue(CompositeDisposable disposables, T value)
    {
        // The value is applied when the collection disposes this entry, for example when the whole
        // CompositeDisposable is disposed.
        disposables.Add(Disposable.Create(() =>
        {
            SetValue(value);
        }));
    }

    private void SetSource(ObservableValue<T> source, ScopeLifetime lifetime)
    {
        // Checked again because either lifetime may have closed after the public method released
        // the lock; a closed child means a later change has already disposed it.
        if (_lifeBoundAll.IsClosed() || lifetime.IsClosed())
        {
            return;
        }
        lock (_lock)
        {
            // Incrementing inside the lock keeps version numbers in the same order as the
            // attachments.
            int version = Interlocked.Increment(ref _version);
            AttachSource(source, lifetime, version);
        }
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return _inner.Subscribe(observer);
    }

    public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default(CancellationToken))
    {
        return _inner.GetAsyncEnumerator(cancellationToken);
    }

    public T Value => _inner.Value;

    [SpecialName]
    public DateTime Timestamp()
    {
        return _inner.Timestamp();
    }

    public ObservableValue<TProjected> Project<TProjected>(Func<T, TProjected> projection, ScopeLifetime? lifetime = null)
    {
        // Without an explicit lifetime the projection lives as long as the whole subject.
        ScopeLifetime scope = lifetime ?? _lifeBoundAll;
        return _inner.Project<TProjected>(projection, scope);
    }

    public void Dump(StringBuilder builder, DumpContext context)
    {
        // Writes a prefix, the inner value through the dump context, then a closing '>'.
        builder.Append(StringTable.Lookup(-274449784));
        context.DumpValue(_inner.Value, null);
        builder.Append('>');
    }

    private static class ObserverReflector
    {
        private static FieldInfo? s_subjectField;

        private static FieldInfo? s_observersField;

        public static IReadOnlyList<IObserver<TimedValue<T>>>? GetObservers(BehaviorSubject<TimedValue<T>> subject)
        {
            // Reads a non-public field of the BehaviorSubject by reflection; the FieldInfo is
            // resolved on first use and cached per closed generic type, and a null field value
            // yields null.
            object? observers = LazyInitializer.EnsureInitialized(ref s_subjectField, () => typeof(BehaviorSubject<TimedValue<T>>).GetField(StringTable.Lookup(-274449793), BindingFlags.Instance | BindingFlags.NonPublic)!).GetValue(subject);
            if (observers == null)
            {
                return null;
            }
            Type observerType = observers.GetType();
            // Pulls the observer array out of the object found above; if that field does not hold
            // such an array, null is returned.
            IObserver<TimedValue<T>>[]? array = LazyInitializer.EnsureInitialized(ref s_observersField, () => observerType.GetField(StringTable.Lookup(-274449810), BindingFlags.Instance | BindingFlags.NonPublic)!).GetValue(observers) as IObserver<TimedValue<T>>[];
            if (array != null)
            {
                return array;
            }
            return null;
        }
    }

    internal sealed class CallbackRegistrar
    {
        private readonly ValueSubject<T> _owner;

        public CallbackRegistrar(ValueSubject<T> owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Each setter replaces one delegate field on the owner and returns the registrar so calls
        /// can be chained.
        /// </summary>
        internal CallbackRegistrar SetValueHandler(Action<(T value, int version)> handler)
        {
            _owner._changed = handler;
            return this;
        }

        internal CallbackRegistrar SetSourceHandler(Action<(ObservableValue<T> value, int version)> handler)
        {
            _owner._replacing = handler;
            return this;
        }

        internal CallbackRegistrar SetStartHandler(Action<(ObservableValue<T> value, int version, long count)> handler)
        {
            _owner._appended = handler;
            return this;
        }

        internal CallbackRegistrar SetEndHandler(Action<(ObservableValue<T> value, int version, long count)> handler)
        {
            _owner._prepended = handler;
            return this;
        }
    }
}

/// <summary>
/// Serialized by MessagePack as an array positioned by the Key attributes; changing or reusing an
/// index makes data written with the old layout read into the wrong properties.
/// </summary>
[MessagePackObject(false)]
public sealed class LicenseRecord3
{
    private readonly Guid _id;

    private readonly string _name;

    private readonly LicenseKind _kind;

    private readonly LicenseStatus2 _status;

    private readonly Guid? _licenseGroupId;

    private readonly DateTime _createdAt;

    private readonly DateTime _updatedAt;

    public LicenseRecord3(Guid id, string name, LicenseKind kind, LicenseStatus2 status, Guid? licenseGroupId, DateTime createdAt, DateTime updatedAt)
    {
        _id = id;
        _name = name;
        _kind = kind;
        _status = status;
        _licenseGroupId = licenseGroupId;
        _createdAt = createdAt;
        _updatedAt = updatedAt;
    }

    [Key(0)]
    public Guid Id
    {
        get
        {
            return _id;
        }
    }

    [Key(1)]
    public string Name
    {
        get
        {
            return _name;
        }
    }

    [Key(2)]
    public LicenseKind Kind
    {
        get
        {
            return _kind;
        }
    }

    [Key(3)]
    public LicenseStatus2 Status
    {
        get
        {
            return _status;
        }
    }

    [Key(4)]
    public Guid? LicenseGroupID
    {
        get
        {
            return _licenseGroupId;
        }
    }

    [Key(5)]
    public DateTime CreatedAt
    {
        get
        {
            return _createdAt;
        }
    }

    [Key(6)]
    public DateTime UpdatedAt
    {
        get
        {
            return _updatedAt;
        }
    }
}
