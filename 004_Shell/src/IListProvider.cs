using System.Collections.Immutable;

/// <summary>
/// Supplies the current validation messages as an observable immutable list.
/// </summary>
internal interface IListProvider
{
    ObservableValue<ImmutableList<ValidationMessage>> GetItemsAsync();
}
