/*
 * Wires an editor view for one service node's access: it fills a permission combo with three
 * labeled choices, then on activation binds the view model's node ID, remove command and
 * permission to controls. A separate mapping class pairs a Type with a DataTemplate for use in
 * XAML.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;

namespace Shell;

public sealed partial class AccountServicePresenceEditorView
{
    public AccountServicePresenceEditorView()
    {
        InitializeComponent();
        // Items are set before activation so the two-way permission binding finds a matching
        // choice; SelectedValuePath makes SelectedValue the AuthenticationTicketUserPermission itself.
        PermissionCombo.ItemsSource = new[]
        {
            new PermissionChoice(AuthenticationTicketUserPermission.Admin, StringTable.Lookup(-274387584)),
            new PermissionChoice(AuthenticationTicketUserPermission.ReadOnly, StringTable.Lookup(-274420350)),
            new PermissionChoice(AuthenticationTicketUserPermission.None, StringTable.Lookup(-274419840)),
        };
        this.WhenActivated((Action<IDisposable> cd) =>
        {
            this.OneWayBind(ViewModel, x => x.ServiceNodeID, x => x.NodeEditor.NodeID);
            // The node ID doubles as the command parameter, so RemoveCommand receives the node it
            // is to act on.
            this.OneWayBind(ViewModel, x => x.ServiceNodeID, x => x.RemoveButton.CommandParameter);
            this.BindCommand(ViewModel, x => x.RemoveCommand, x => x.RemoveButton);
            // Two-way: picking a choice writes Permission back to the view model.
            this.Bind(ViewModel, x => x.Permission, x => x.PermissionCombo.SelectedValue);
        });
    }
}

[ContentProperty("DataTemplate")]
public sealed class TypeTemplateMapping
{
    public Type? Type { get; set; }
    public DataTemplate? DataTemplate { get; set; }
}
