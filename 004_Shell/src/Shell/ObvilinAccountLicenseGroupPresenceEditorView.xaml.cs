/*
 * Fills a license-group editor's permission drop-down with three fixed choices and, while the view
 * is active, binds its check box and combo box to the view model. Ticking the group both sets
 * inclusion and enables the permission choice, and each non-null view model gets a fresh
 * associated-services child view model.
 */
using System;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;

namespace Shell;

/// <summary>
/// Interaction logic for <see cref="LicenseGroupPresenceEditorView"/>.
/// </summary>
public sealed partial class LicenseGroupPresenceEditorView
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public LicenseGroupPresenceEditorView()
    {
        InitializeComponent();

        // Set once in the constructor, so the choices do not depend on which view model is
        // attached.
        PermissionComboBox.ItemsSource = new[]
        {
            new PermissionChoice(AuthenticationTicketUserPermission.Admin, "Admin"),
            new PermissionChoice(AuthenticationTicketUserPermission.ReadOnly, "ReadOnly"),
            new PermissionChoice(AuthenticationTicketUserPermission.None, "None"),
        };

        this.WhenActivated(disposables =>
        {
            // A null group name shows as empty content.
            this.OneWayBind(ViewModel, vm => vm.LicenseGroupName, v => v.CheckBox_Include.Content, name => name ?? string.Empty);
            this.Bind(ViewModel, vm => vm.Included, v => v.CheckBox_Include.IsChecked);
            this.OneWayBind(ViewModel, vm => vm.Included, v => v.PermissionComboBox.IsEnabled);
            this.Bind(ViewModel, vm => vm.Permission, v => v.PermissionComboBox.SelectedValue);

            // Runs on every ViewModel change; a null ViewModel leaves the previous
            // associated-services child in place.
            this.WhenAnyValue(v => v.ViewModel)
                .Subscribe(vm =>
                {
                    if (vm is not null)
                    {
                        AssociatedServicesHost.ViewModel = new ShowAssociatedServicesViewModel(vm.AssociatedServices);
                    }
                });
        });
    }
}
