/*
 * Declares a resolver that maps a four-byte range to Guids, and a registry that takes async
 * handlers and exposes a pending access level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface IIdResolver
{
    IReadOnlyList<Guid> GetIdsForRange(Tuple<byte, byte, byte, byte> range);
    bool Contains(string value);
}

internal interface IHandlerRegistry
{
    void RegisterHandler(Func<BlipChannelBase, AuthChallenge, Task> handler);
    ObservableValue<AccessLevel?> GetPendingAsync();
}
