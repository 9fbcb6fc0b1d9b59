using System.Collections.ObjectModel;

/// <summary>
/// Add goes through GetItems so bound views see the same collection raise its change.
/// </summary>
public sealed class ItemStore
{
	private readonly ObservableCollection<EndpointItemViewModel> items = new ObservableCollection<EndpointItemViewModel>();

	public void AddItem(EndpointItemViewModel item)
	{
		GetItems().Add(item);
	}

	public ObservableCollection<EndpointItemViewModel> GetItems()
	{
		return items;
	}
}
