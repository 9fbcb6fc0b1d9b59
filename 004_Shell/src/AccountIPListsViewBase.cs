/*
 * Abstract base that ties a ReactiveUI user control to the account IP list view model.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public abstract class AccountIPListsViewBase : ReactiveUserControl<ObvilinAccountIPListsViewModel>
{
    protected AccountIPListsViewBase()
    {
    }
}
