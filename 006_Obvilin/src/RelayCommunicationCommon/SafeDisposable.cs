/*
 * Makes disposal run DisposeCore at most once under DisposeLock, and lets callers check for
 * disposal through AssertSafe, which throws ObjectDisposedException afterwards.
 */
namespace Obvilin.RelayCommunicationCommon
{
    using System;

    public class SafeDisposable : IDisposable
    {
        public object DisposeLock = new object();
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            lock (this.DisposeLock)
            {
                if (!this.IsDisposed)
                {
                    // Set before DisposeCore so that a reentrant Dispose from inside it, which the
                    // reentrant lock lets through, returns without running DisposeCore again.
                    this.IsDisposed = true;
                    this.DisposeCore();
                }
            }
        }

        protected virtual void DisposeCore()
        {
        }

        public void AssertSafe()
        {
            lock (this.DisposeLock)
            {
                if (IsDisposed == true)
                {
                    throw new ObjectDisposedException(GetType().Name + " has been disposed");
                }
            }
        }
    }
}
