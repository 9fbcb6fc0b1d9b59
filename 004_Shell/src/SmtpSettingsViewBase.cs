/*
 * Abstract ReactiveUserControl base typed to SMTPSettingsViewModel, adding no members.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public abstract class SmtpSettingsViewBase : ReactiveUserControl<SMTPSettingsViewModel> {
    protected SmtpSettingsViewBase() {}
}
