using System;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;
using ReactiveUI;

namespace Obvilin.Console.Windows.Controls;

/// <summary>
/// One service a user is given on its own: the node, its name, the user's permission on it, and
/// its removal from the user's list (the command gets the node's ID).
/// </summary>
public sealed class ObvilinAccountServicePresenceEditorViewModel : ReactiveObject, IActivatableViewModel, IPresenceEditorViewModel
{
    private AuthenticationTicketUserPermission permission;

    internal ObvilinAccountServicePresenceEditorViewModel(Guid serviceNodeID, string serviceNodeName, AuthTicket presence, Action<Guid> remove)
    {
        ServiceNodeID = serviceNodeID;
        ServiceNodeName = serviceNodeName;
        this.permission = presence.GetCredential();
        RemoveCommand = ReactiveCommand.Create(remove);
    }

    public ViewModelActivator Activator { get; } = new();

    public Guid ServiceNodeID { get; }

    public string ServiceNodeName { get; }

    public AuthenticationTicketUserPermission Permission
    {
        get => permission;
        set
        {
            this.RaiseAndSetIfChanged(ref permission, value);
            this.RaisePropertyChanged(nameof(CurrentEqualityToken));
        }
    }

    public ReactiveCommand<Guid, Unit> RemoveCommand { get; }

    public EqualityToken CurrentEqualityToken => EqualityToken.Of(ServiceNodeID, Permission);
}
