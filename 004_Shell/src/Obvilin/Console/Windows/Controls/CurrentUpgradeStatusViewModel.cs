/*
 * Holds an upgrade's status ID, reconstructed status and base status as change-notifying
 * properties for binding, and supplies a ViewModelActivator so a view can activate it.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Obvilin.Console.Windows.Controls
{
    public class CurrentUpgradeStatusViewModel : ReactiveUI.ReactiveObject,
        ReactiveUI.IActivatableViewModel
    {
        private string? _updateStatusID;

        public string? UpdateStatusID
        {
            get => _updateStatusID;
            set => this.RaiseAndSetIfChanged(ref _updateStatusID, value);
        }

        private ConnectionConfig _reconstructedUpgradeStatus;

        public ConnectionConfig ReconstructedUpgradeStatus
        {
            get => _reconstructedUpgradeStatus;
            set => this.RaiseAndSetIfChanged(ref _reconstructedUpgradeStatus, value);
        }
        private readonly ReactiveUI.ViewModelActivator _activator;
        [ReactiveUI.Fody.Helpers.Reactive]
        public UpgradeBaseStatus BaseStatus { get; set; }

        public
            ReactiveUI.ViewModelActivator Activator
        {
            get { return this._activator; }
        }

        public CurrentUpgradeStatusViewModel()
        {

            this._activator = new ReactiveUI.ViewModelActivator();
            // The activation block registers nothing, so activation adds no subscriptions and
            // deactivation has nothing to dispose.
            this.WhenActivated((CompositeDisposable disposables) =>
            {

            });
        }
    }
}
