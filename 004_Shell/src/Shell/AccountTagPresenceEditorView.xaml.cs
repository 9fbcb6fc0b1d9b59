using System;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;

namespace Shell;

/// <summary>
/// One tag in a user's editor: whether the user is in it, at which level, and the services it
/// reaches.
/// </summary>
public sealed partial class AccountTagPresenceEditorView
{
    public AccountTagPresenceEditorView()
    {
        InitializeComponent();

        PermissionComboBox.ItemsSource = new[]
        {
            new PermissionChoice(AuthenticationTicketUserPermission.Admin, "Admin"),
            new PermissionChoice(AuthenticationTicketUserPermission.ReadOnly, "ReadOnly"),
            new PermissionChoice(AuthenticationTicketUserPermission.None, "None"),
        };

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.TagName, v => v.CheckBox_Include.Content, name => name ?? string.Empty);
            this.Bind(ViewModel, vm => vm.Included, v => v.CheckBox_Include.IsChecked);
            this.Bind(ViewModel, vm => vm.Included, v => v.PermissionComboBox.IsEnabled);
            this.Bind(ViewModel, vm => vm.Permission, v => v.PermissionComboBox.SelectedValue);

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
