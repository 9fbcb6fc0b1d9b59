/*
 * Base view type binding the account-user edit control to its view model.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public abstract class AccountUserEditViewBase : ReactiveUserControl<ObvilinAccountUserEditViewModel>
{
}
