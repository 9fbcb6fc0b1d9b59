using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Field = Obvilin.Console.Windows.Controls.ObvilinAccountLicenseGroupEditViewModel.Field;

namespace Shell;

public sealed partial class AccountLicenseGroupEditView
{
    /// <summary>
    /// The group box picks the licence group to edit; the name box and the source box edit it.
    /// The status of the chosen group shows above the name, and the container rows only for a group
    /// that takes its licences from a container.
    /// </summary>
    private void OnActivated(CompositeDisposable disposables)
    {
        this.OneWayBind(ViewModel, vm => vm.LicenseGroups, v => v.ContainerComboBox.ItemsSource).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.LicenseGroup, v => v.ContainerComboBox.SelectedItem).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.AllLicenseSourceItems, v => v.SourceComboBox.ItemsSource).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.SourceLicenseGroupID, v => v.SourceComboBox.SelectedValue, id => (object?)id, value => value as Guid?).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Name, v => v.NameTextBox.Text).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.LicenseGroup, v => v.OptionCheckBox.IsChecked, group => group != null && group.Deactivated).DisposeWith(disposables);
        OptionCheckBox.IsEnabled = false;

        this.WhenAnyValue(v => v.ViewModel.LicenseGroup)
            .ObserveOnDispatcher()
            .Subscribe(group =>
            {
                UpdateContainerRows(group);
                SelfRow.LabelText = GetStatusText(group);
            })
            .DisposeWith(disposables);

        this.WhenAnyValue(v => v.ViewModel.ValidationResults)
            .ObserveOnDispatcher()
            .Subscribe(report =>
            {
                SelfRow.ValidationNoteInfo = ValidateName(NameTextBox.IsFocused, NameTextBox, ErrorOf(report, Field.Name));
                ContainerRow.ValidationNoteInfo = ValidateSource(SourceComboBox.IsFocused, SourceComboBox, ErrorOf(report, Field.Source));
                DetailRow.ValidationNoteInfo = ValidateContainer(ContainerComboBox.IsFocused, ContainerComboBox, null);
            })
            .DisposeWith(disposables);

        GetFocusEvents(NameTextBox).Subscribe(CauseValidation).DisposeWith(disposables);
        this.WhenAnyValue(v => v.ViewModel).Subscribe(MarkAsInitialState).DisposeWith(disposables);
    }

    private static ObvilinAccountLicenseGroupEditViewModel.FieldError? ErrorOf(ValidationReport<Field, ObvilinAccountLicenseGroupEditViewModel.FieldError>? report, Field field)
        => report != null && report.Errors.TryGetValue(field, out var error) ? error : null;
}
