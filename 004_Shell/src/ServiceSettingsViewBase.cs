using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Closes ReactiveUserControl over ServiceSettingsViewModel for the service settings view.
/// </summary>
public abstract class ServiceSettingsViewBase : ReactiveUserControl<ServiceSettingsViewModel>
{
}
