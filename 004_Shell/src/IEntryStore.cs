using System;

/// <summary>
/// Looks up and removes entries keyed by a Guid.
/// </summary>
internal interface IEntryStore
{
    ObservableValue<(bpp, AuthChallenge)?> FindEntryAsync(Guid id);
    void RemoveEntry(Guid id);
}
