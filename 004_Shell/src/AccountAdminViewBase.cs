/// <summary>
/// Non-generic base so the view can be declared in XAML.
/// </summary>
public abstract class AccountAdminViewBase : ReactiveUI.ReactiveUserControl<Obvilin.Console.Windows.Controls.ObvilinAccountAdminViewModel>
{
}
