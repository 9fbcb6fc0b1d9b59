using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Empty code-behind; the view is bound through the ReactiveUI generic base.
/// </summary>
public class RegisterAccountView : ReactiveUserControl<RegisterAccountViewModel>
{
    public RegisterAccountView()
    {
    }
}
