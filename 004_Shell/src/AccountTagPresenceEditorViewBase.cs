using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Serves as the base class for a Obvilin account tag's presense editor page.
/// </summary>
public abstract class AccountTagPresenceEditorViewBase
#pragma warning disable CS0612
    : ReactiveUserControl<ObvilinAccountTagPresenceEditorViewModel>
#pragma warning restore CS0612
{
}
