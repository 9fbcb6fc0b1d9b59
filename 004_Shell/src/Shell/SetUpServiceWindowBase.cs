using ReactiveUI;
using Obvilin.Console.Windows.Windows;

namespace Shell
{
    /// <summary>
    /// Base window for setting up the service with an account.
    /// </summary>
    public abstract class SetUpServiceWindowBase : ReactiveWindow<SetUpServiceWithAccountViewModel>
    {
        /// <summary>
        /// Parameterless so XAML-defined windows can derive from this generic ReactiveWindow with a
        /// fixed view model type.
        /// </summary>
        protected SetUpServiceWindowBase()
        {
        }
    }
}
