using System.Collections.ObjectModel;

/// <summary>
/// Add goes through GetItems so bound views see the same collection raise its change.
/// </summary>
public sealed class ItemStore
{
	private readonly ObservableCollection<ConnectionViewModel> items = new ObservableCollection<ConnectionViewModel>();

	public void AddItem(ConnectionViewModel item)
	{
		GetItems().Add(item);
	}

	public ObservableCollection<ConnectionViewModel> GetItems()
	{
		return items;
	}
}
