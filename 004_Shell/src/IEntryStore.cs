using System;
using Obvilin.Service.Shared;

/// <summary>
/// Looks up and removes entries keyed by a Guid.
/// </summary>
internal interface IEntryStore
{
    ICurrentValue<(bpp, AuthChallenge)?> FindEntryAsync(Guid id);
    void RemoveEntry(Guid id);
}
