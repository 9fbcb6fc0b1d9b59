using System.Windows.Controls;
using Obvilin.Console.Windows.Controls;
using ReactiveUI;

// Non-generic bases of the account admin views, so XAML can derive a ReactiveUserControl for each
// view model.

public abstract class AccountUsersViewBase : ReactiveUserControl<ObvilinAccountUsersViewModel>
{
}

public abstract class ReactiveViewBase : ReactiveUserControl<ObvilinAccountSharedBlockViewModel>
{
}

public abstract class ReactiveViewBase2 : ReactiveUserControl<ObvilinAccountTagsViewModel>
{
}

public abstract class DistributedBlockViewBase : ReactiveUserControl<ObvilinAccountDistributedBlockViewModel>
{
}

/// <summary>
/// The account admin view's content: the tabs, which the loading indicator covers until a view
/// model is set.
/// </summary>
public sealed class AccountAdminRoot : ContentControl
{
}

/// <summary>
/// The IP lists tab.
/// </summary>
public sealed class IPListsView : AccountIPListsViewBase
{
}

namespace Shell
{
    public abstract class ObvilinAccountTagNodesDialogBase : ReactiveUserControl<ObvilinAccountTagNodesViewModel>
    {
    }

    public abstract class AssociatedServicesViewBase : ReactiveUserControl<ShowAssociatedServicesViewModel>
    {
    }
}
