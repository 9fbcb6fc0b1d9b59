/*
 * Window hosting a RegisterAccountViewModel; its constructor adds nothing to the base.
 */
namespace Shell
{
    using ReactiveUI;
    using Obvilin.Console.Windows.Controls;

    public class RegisterAccountWindow : ReactiveWindow<RegisterAccountViewModel>
    {
        public RegisterAccountWindow()
        {
        }
    }
}
