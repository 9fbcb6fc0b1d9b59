/*
 * Finds an optional session and challenge pair by Guid, and removes entries.
 */
using System;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows;

internal interface IEntryStore
{
    ICurrentValue<(SessionContext, AuthChallenge)?> FindEntryAsync(Guid id);
    void RemoveEntry(Guid id);
}
