/*
 * Non-generic base giving the login account window a ReactiveWindow typed on
 * LoginAccountViewModel.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
namespace Shell
{
	public abstract class LoginAccountWindowBase : ReactiveWindow<LoginAccountViewModel>
	{
	}
}
