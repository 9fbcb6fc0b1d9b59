using System;
using System.Reactive.Disposables;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Collects disposables and disposes them together when it ends; the static Forever,
    /// AppLifetime and AlreadyEnded instances have fixed behaviour and cannot be disposed.
    /// </summary>
    public class Lifetime : IDisposable
    {
        public Lifetime() : this(LifetimeType.Normal)
        {
            _startedAt = DateTime.UtcNow;
        }
        /// <summary>
        /// The root lifetime that never ends and never disposes children.
        /// </summary>
        public static Lifetime Forever { get; } = new Lifetime(LifetimeType.Forever);
        /// <summary>
        /// The app lifetime, the main lifetime that is used until the app exits.
        /// </summary>
        public static Lifetime AppLifetime { get; } = new Lifetime(LifetimeType.AppLifetime);
        /// <summary>
        /// A lifetime that has already ended.
        /// </summary>
        public static Lifetime AlreadyEnded { get; } = new Lifetime(LifetimeType.AlreadyEnded);
        /// <summary>
        /// Creates a lifetime that disposes when a cancellation token cancels.
        /// </summary>
        public static Lifetime FromCancellationToken(System.Threading.CancellationToken ct)
        {
            Lifetime lt = new Lifetime();
            // The registration is itself tied to the lifetime, so disposing early also unregisters
            // from the token.
            ct.Register(() => lt.Dispose()).DisposeWith(lifetime: lt);
            return lt;
        }

        /// <summary>
        /// Disposing
        /// </summary>
        DateTime _endedAt = DateTime.MaxValue;

        /// <summary>
        /// Disposables
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _compositeDisposable = new CompositeDisposable();
        private DateTime _startedAt;
        private readonly object _lock = new object();
        private bool _hasBeenDisposed;
        private readonly LifetimeType _lifetimeType;

        /// <summary>
        /// Protected
        /// </summary>
        protected enum LifetimeType : byte
        {
            Normal,
            Forever,
            AppLifetime,
            AlreadyEnded
        }
        /// <summary>
        /// The special kinds leave _startedAt at its default, which is why StartDate returns null
        /// for them.
        /// </summary>
        protected Lifetime(LifetimeType lifetimeType)
        {
            _lifetimeType = lifetimeType;
        }

        /// <summary>
        /// Subordinates
        /// </summary>
        public Lifetime SubLifetime()
        {
            Lifetime lt = new Lifetime();
            // Passing true keeps a Forever parent from firing the leak hook, since a sub-lifetime
            // is ended by its own Dispose.
            DisposeAtEnd(lt, true);
            return lt;
        }

        /// <summary>
        /// Disposing
        /// </summary>
        void DisposeAtEnd(IDisposable disposable, bool fromForeverIsNotLeak = false)
        {
            // Anything handed to Forever or AppLifetime is never disposed; only Forever reports it
            // to the leak hook.
            if (IsForever && !IsAlreadyEnded)
            {
                if (!fromForeverIsNotLeak && _lifetimeType == LifetimeType.Forever)
                {
                    _leakHook?.Invoke();
                }
                return;
            }
            if (IsAlreadyEnded)
            {
                disposable.Dispose();
                return;
            }
            // Once disposed, or ended by DisposeOnce, newly added items are disposed immediately,
            // so late additions are still cleaned up.
            lock (_lock)
            {
                if (!_hasBeenDisposed)
                {
                    _compositeDisposable.Add(disposable);
                    return;
                }
            }
            disposable.Dispose();
        }
        public void DisposeAtEnd(IDisposable disposable)
        {
            DisposeAtEnd(disposable, false);
        }
        internal static void SetLeakHook(Action a)
        {
            _leakHook = a;
        }
        public void AtEnd(Action act)
        {
            DisposeAtEnd(Disposable.Create(act));
        }

        /// <summary>
        /// Properties
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                if (IsForever || IsAlreadyEnded)
                {
                    return null;
                }
                return _startedAt;
            }
        }
        public DateTime? EndedDate
        {
            get
            {
                if (_hasBeenDisposed)
                {
                    return _endedAt;
                }
                if (IsAlreadyEnded)
                {
                    // Backdates.
                    return DateTime.MinValue;
                }
                return null;
            }
        }
        bool IsAlreadyEnded
        {
            get
            {
                return _lifetimeType == LifetimeType.AlreadyEnded;
            }
        }
        public bool HasEnded
        {
            get
            {
                return IsAlreadyEnded || _hasBeenDisposed;
            }
        }
        public bool IsForever
        {
            get
            {
                // True for Forever, AppLifetime and AlreadyEnded alike, not just Forever.
                return _lifetimeType != LifetimeType.Normal;
            }
        }
        public bool IsAppLifetime
        {
            get
            {
                return _lifetimeType == LifetimeType.AppLifetime;
            }
        }

        /// <summary>
        /// Static
        /// </summary>
        static Action _leakHook = null;

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            if (_lifetimeType == LifetimeType.AlreadyEnded)
            {
                return;
            }
            if (_lifetimeType != LifetimeType.Normal)
            {
                // AppLifetime also throws here, not only Forever.
                throw new InvalidOperationException("A forever lifetime can't be disposed.");
            }
            // This check is outside the lock, so two concurrent calls can both enter;
            // CompositeDisposable.Dispose is idempotent.
            if (_hasBeenDisposed)
            {
                return;
            }
            lock (_lock)
            {
                _hasBeenDisposed = true;
                _endedAt = DateTime.UtcNow;
                _compositeDisposable.Dispose();
            }
        }
        /// <summary>
        /// Only disposes (and executes the action) once. Doesn't call any callbacks on dispose.
        /// </summary>
        public void DisposeOnce(Action when)
        {
            // The second check inside the lock makes sure only one caller runs the action.
            if (_hasBeenDisposed)
            {
                return;
            }
            lock (_lock)
            {
                if (_hasBeenDisposed)
                {
                    return;
                }
                _hasBeenDisposed = true;
                _endedAt = DateTime.UtcNow;
                // Clear disposes the children and leaves the composite usable, unlike Dispose;
                // DisposeAtEnd disposes later additions at once.
                _compositeDisposable.Clear();
            }
            // Runs outside the lock so the action cannot deadlock against other calls on this
            // lifetime.
            when();
        }
    }
}
