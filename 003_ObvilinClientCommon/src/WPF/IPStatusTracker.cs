/*
 * Tracks whether one IP range is blocked or banned, raising PropertyChanged only on real changes,
 * and on Dispose passes itself once to the callback given at construction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.WPF
{
    public class IPStatusTracker : INotifyPropertyChanged, IDisposable
    {
        public IPStatusTracker(IPRange ipRange, Action<IPStatusTracker> whenDisposed)
        {
            _ipRange = ipRange;
            _whenDisposed = whenDisposed;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the event to a local keeps a handler removed between the check and the call
            // from causing a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public IPRange IPRange
        {
            get { return _ipRange; }
        }

        public bool IsBlockedOrBanned
        {
            get { return _isBlockedOrBanned; }
            set
            {
                // Assigning the current value does nothing, so listeners hear only actual changes.
                if (value == _isBlockedOrBanned) return;

                _isBlockedOrBanned = value;
                OnPropertyChanged("IsBlockedOrBanned");
            }
        }

        public void Dispose()
        {
            var whenDisposed = _whenDisposed;
            if (whenDisposed == null) return;

            // Clearing the field before the call makes the callback run at most once, even when
            // Dispose is reentered from it.
            _whenDisposed = null;
            whenDisposed(this);
        }

        private IPRange _ipRange;
        private Action<IPStatusTracker> _whenDisposed;
        private bool _isBlockedOrBanned;
    }
}
