using System.Reactive.Disposables;
using ReactiveUI;

namespace Shell
{
    public sealed partial class ServiceSettingsView
    {
        /// <summary>
        /// Binds the settings while the view is active: the provider box (the service's offered
        /// providers), the provider the service runs, the shared block settings (the maximum
        /// duration in minutes through the time span editor), read-only state and save.
        /// </summary>
        private void OnActivated(CompositeDisposable disposables)
        {
            var converters = Converters.Instance;
            this.OneWayBind(ViewModel, vm => vm.Providers, v => v.ModeComboBox.ItemsSource).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SelectedProvider, v => v.ModeComboBox.SelectedItem).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ActiveProvider, v => v.FooterLabel.Content, converters.FormatServiceLabel).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SharedBlocksEnabled, v => v.AutoRestartCheckBox.IsChecked).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.FollowMaxDuration, v => v.ExpiryCheckBox.IsChecked).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.FollowMaxDurationMinutes, v => v.TimeSpanEditor.Value, converters.MinutesToTimeSpan, converters.TimeSpanToMinutes).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.LocalNetworkID, v => v.MaskedEditor.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.IntervalGroup.IsEnabled, converters.InvertFirst).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, v => v.RestartGroup.IsEnabled, converters.InvertSecond).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SharedBlocksEnabled, v => v.TimeSpanPanel.Visibility, converters.CollapsedIfFalse).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposables);
        }
    }
}
