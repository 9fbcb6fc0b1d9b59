/*
 * Exposes a current value that holds an immutable list of validation messages.
 */
using System.Collections.Immutable;
using Obvilin.Service.Shared;

public interface IListProvider
{
    ICurrentValue<ImmutableList<ValidationMessage>> GetItemsAsync();
}
