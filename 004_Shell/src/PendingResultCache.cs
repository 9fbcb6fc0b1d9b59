#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared;

/// <summary>
/// Buffers lookups and requests made before a real store is attached, then replays them on Attach.
/// </summary>
internal sealed class PendingResultCache : IEntryStore
{
  private IEntryStore? store;
  private readonly Dictionary<Guid, SerialCurrentValue<(EntryData, AuthChallenge)?>> pendingResults = new();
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
        subject.Follow (entryStore.FindEntryAsync (id));

      foreach (var id in pendingRequests)
        store.RequestEntry (id);
    }
  }

  public ICurrentValue<(EntryData, AuthChallenge)?> FindEntryAsync (Guid id)
  {
    lock (lockStore)
    {
      var current = store;

      if (current != null)
        return current.FindEntryAsync (id);

      var subject = new SerialCurrentValue<(EntryData, AuthChallenge)?> (default, (Lifetime?)null);
      // A second lookup for the same ID replaces the earlier subject, so only the latest one is
      // followed on Attach.
      pendingResults [id] = subject;
      return subject;
    }
  }

  public void RequestEntry (Guid id)
  {
    lock (lockStore)
    {
      var current = store;

      if (current != null)
      {
        current.RequestEntry (id);
        return;
      }

      // The set collapses repeated requests for one ID into a single replayed request.
      pendingRequests = pendingRequests.Add (id);
    }
  }
}
