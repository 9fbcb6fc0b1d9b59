#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows;

/// <summary>
/// Buffers lookups and requests made before a real store is attached, then replays them on Attach.
/// </summary>
internal sealed class PendingResultCache : IEntryStore
{
  private IEntryStore? store;
  private readonly Dictionary<Guid, SerialCurrentValue<(SessionContext, AuthChallenge)?>> pendingResults = new();
  private readonly object lockStore = new();

  private ImmutableHashSet<Guid> pendingRequests = ImmutableHashSet<Guid>.Empty;

  public void Attach (IEntryStore entryStore)
  {
    lock (lockStore)
    {
      store = entryStore;

      // Replay runs under the lock, so no call can slip between storing the store and replaying
      // the buffer.
      foreach ((var id, var subject) in pendingResults)
        subject.Succeed (entryStore.FindEntryAsync (id));

      foreach (var id in pendingRequests)
        store.RemoveEntry (id);
    }
  }

  public ICurrentValue<(SessionContext, AuthChallenge)?> FindEntryAsync (Guid id)
  {
    lock (lockStore)
    {
      var current = store;

      if (current != null)
        return current.FindEntryAsync (id);

      // A second lookup for the same ID gets the subject of the first, so every caller follows
      // the store on Attach.
      if (!pendingResults.TryGetValue (id, out var subject))
        pendingResults [id] = subject = new SerialCurrentValue<(SessionContext, AuthChallenge)?> (default, (Lifetime?)null);
      return subject;
    }
  }

  public void RemoveEntry (Guid id)
  {
    lock (lockStore)
    {
      var current = store;

      if (current != null)
      {
        current.RemoveEntry (id);
        return;
      }

      // The set collapses repeated requests for one ID into a single replayed request.
      pendingRequests = pendingRequests.Add (id);
    }
  }
}
