using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Empty code-behind; the view is bound through the ReactiveUI generic base.
/// </summary>
public class RegisterAccountViewBase : ReactiveUserControl<RegisterAccountViewModel>
{
    public RegisterAccountViewBase()
    {
    }
}
