using ReactiveUI;

using Obvilin.Console.Windows.Controls;

using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using Field = Obvilin.Console.Windows.Controls.ObvilinAccountLicenseGroupEditViewModel.Field;
using FieldError = Obvilin.Console.Windows.Controls.ObvilinAccountLicenseGroupEditViewModel.FieldError;

namespace Shell;

public sealed partial class AccountLicenseGroupEditView : ViewBase2, IValidatingView<Field, FieldError>
{
    public AccountLicenseGroupEditView()
    {
        InitializeComponent();

        // The combo box selects by apcj and shows authd, so SelectedValue holds the apcj of the
        // chosen item.
        SourceComboBox.SelectedValuePath = nameof(LicenseSourceItem.LicenseGroupID);
        SourceComboBox.DisplayMemberPath = nameof(LicenseSourceItem.Name);

        ContainerComboBox.DisplayMemberPath = nameof(LicenseSourceItem.Name);

        this.WhenActivated(OnActivated);
    }

    private void UpdateContainerRows(LicenseGroupViewModel? group)
    {
        // A null group takes the collapsed branch, so the container rows show only for a group
        // whose status is Container.
        if (group?.GetStatus() == LicenseGroupStatus.Container)
        {
            RowSeparator.Visibility = Visibility.Visible;
            ContainerRow.Visibility = Visibility.Visible;
            DetailRow.Visibility = Visibility.Visible;
            return;
        }

        RowSeparator.Visibility = Visibility.Collapsed;
        ContainerRow.Visibility = Visibility.Collapsed;
        DetailRow.Visibility = Visibility.Collapsed;
    }

    private ValidationStatus? ValidateSource(bool focused, ComboBox comboBox, FieldError? error)
    {
        if (error is null) return null;

        (string, bool) status = default;
        switch (error.Value)
        {
            case FieldError.SourceMustBeItself:
                status = (StringTable.Lookup(-274427291), false);
                break;
            case FieldError.SourceMustBeContainer:
                // The message for a missing container depends on whether any source item carries a
                // LicenseGroupID, telling apart having no container to pick from having one that
                // is not chosen.
                status = (ViewModel.AllLicenseSourceItems.Any(i => i.LicenseGroupID.HasValue)
                    ? StringTable.Lookup(-274427170)
                    : StringTable.Lookup(-274427215), false);
                break;
            default:
                // Any other error value falls through with a default tuple, so the cast below
                // receives a null text.
                AssertionHelper.Unexpected(error.Value);
                break;
        }
        return (ValidationStatus)status;
    }

    private void CauseValidation(RoutedEventArgs e) => ViewModel.CauseValidation();

    private void MarkAsInitialState(ObvilinAccountLicenseGroupEditViewModel? baseVm)
    {
        if (baseVm is null) return;
        ViewModel.MarkAsInitialState();
    }

    private static string GetStatusText(LicenseGroupViewModel? group) =>
        group?.GetStatus() switch
        {
            LicenseGroupStatus.None => StringTable.Lookup(-274427703),
            LicenseGroupStatus.ThisItself => StringTable.Lookup(-274427086),
            LicenseGroupStatus.Container => StringTable.Lookup(-274427008),
            _ => string.Empty
        };

    private static ValidationStatus? ValidateName(bool focused, TextBox textBox, FieldError? error)
    {
        if (error is null) return null;

        (string, bool) status;
        var value = error.Value;
        // The default FieldError value is the only case built with true as the second element;
        // every other error passes false.
        if (value == default(FieldError))
        {
            status = (StringTable.Lookup(-274404507), true);
        }
        else if (value == FieldError.LongerThanMax)
        {
            status = (StringTable.Lookup(-274404513), false);
        }
        else
        {
            // Errors without their own text show a generic message followed by the enum name.
            status = (StringTable.Lookup(-274358661) + error.Value.ToString(), false);
        }
        return (ValidationStatus)status;
    }

    /// <summary>
    /// The container field never reports a status here, whatever error it is given.
    /// </summary>
    private static ValidationStatus? ValidateContainer(bool focused, ComboBox comboBox, FieldError? error) => null;

    /// <summary>
    /// Concat subscribes to LostFocus only after GotFocus completes, so this sequence yields
    /// focus-gained events alone while the control lives.
    /// </summary>
    private static IObservable<RoutedEventArgs> GetFocusEvents(Control control) =>
        control.Events().GotFocus.Concat(control.Events().LostFocus);
}
