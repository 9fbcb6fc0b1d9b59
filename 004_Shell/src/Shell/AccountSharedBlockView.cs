/*
 * Shows a shared-blocks bucket scope as three radio buttons and saves it to the edited account. On
 * activation, two subscriptions keep the radios and the view model's scope in step, and a shared
 * isUpdating flag stops a scope pushed into the radios from being written straight back. The Apply
 * button runs SaveAsync and is usable only while the view model reports unsaved changes; a save
 * that returns true marks the current state as the new baseline.
 */
namespace Shell;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public sealed partial class AccountSharedBlockView : ReactiveViewBase
{
  public AccountSharedBlockView()
  {
    InitializeComponent();
    BlockHost.Attach(ContentGrid, null, false);
    // The subscriptions created in OnActivated are tied to d, so they are released when the view
    // deactivates.
    this.WhenActivated((Action<CompositeDisposable>) OnActivated);
  }

  private async Task SaveAsync()
  {
    using (BlockHost.TrackItem(StringTable.Lookup(-274425184), TrackingKind.Default, null))
    {
      // Only a result of exactly true resets the baseline; false or null leave the changes
      // unsaved, so Apply stays enabled.
      bool? saved = await ViewModel.CurrentEditedObvilinAccount.UpdateSharedBlocksBucketScopeAsync(ViewModel.SharedBlocksBucketScope);
      if (saved == true)
        ViewModel.MarkAsInitialState();
    }
  }

  private void OnActivated(CompositeDisposable d)
  {
    IObservable<bool> hasUnsavedChanges = this.WhenAnyValue(x => x.ViewModel.HasUnsavedChangesFromInitialState);
    // The command can run only while hasUnsavedChanges last emitted true.
    ReactiveCommand<Unit, Unit> saveCommand = ReactiveCommand.CreateFromTask(SaveAsync, hasUnsavedChanges);
    ApplyButton.CommandParameter = Unit.Default;
    ApplyButton.Command = saveCommand;

    // This local is captured by both subscriptions below and exists once per activation.
    bool isUpdating = false;

    this.WhenAnyValue(x => x.ViewModel.SharedBlocksBucketScope)
      .Subscribe(scope =>
      {
        // Raised while radios are set here so that the radio subscription ignores these changes; a
        // scope other than the three listed leaves the radios as they were.
        isUpdating = true;
        if (scope == BucketScope.PerLicenseGroup)
          LicenseGroupRadio.IsChecked = true;
        else if (scope == BucketScope.PerAccount)
          PerAccountRadio.IsChecked = true;
        else if (scope == BucketScope.Disabled)
          DisabledRadio.IsChecked = true;
        isUpdating = false;
      })
      .DisposeWith(d);

    this.WhenAnyValue(x => x.LicenseGroupRadio.IsChecked, x => x.PerAccountRadio.IsChecked, x => x.DisabledRadio.IsChecked)
      .Subscribe(selection =>
      {
        (bool? licenseGroup, bool? perAccount, bool? disabled) = selection;
        if (isUpdating)
          return;
        // The first checked radio in this order wins; if none is checked, the view model is left
        // unchanged.
        if (licenseGroup.GetValueOrDefault())
        {
          ViewModel.SharedBlocksBucketScope = BucketScope.PerLicenseGroup;
          return;
        }
        if (perAccount.GetValueOrDefault())
        {
          ViewModel.SharedBlocksBucketScope = BucketScope.PerAccount;
          return;
        }
        if (disabled.GetValueOrDefault())
          ViewModel.SharedBlocksBucketScope = BucketScope.Disabled;
      })
      .DisposeWith(d);

    this.OneWayBind(ViewModel, vm => vm.HasUnsavedChangesFromInitialState, view => view.ApplyButton.IsEnabled);
  }
}
