using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;
using ReactiveUI;

namespace Shell;

/// <summary>
/// The base of the service presence editor, so XAML can derive a view for its view model.
/// </summary>
public abstract class AccountServicePresenceEditorViewBase : ReactiveUserControl<ObvilinAccountServicePresenceEditorViewModel>
{
}

/// <summary>
/// A permission as the permission box lists it.
/// </summary>
public sealed record PermissionChoice(AuthenticationTicketUserPermission Permission, string TranslatedName);
