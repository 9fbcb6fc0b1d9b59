/*
 * Closes ReactiveUserControl over the license-group presence editor view model for derived views.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public abstract class LicenseGroupPresenceEditorControlBase :
    ReactiveUserControl<
        ObvilinAccountLicenseGroupPresenceEditorViewModel
    >
{
}
