/*
 * Keeps pardons in an in-memory dictionary keyed by address and records new ones in the local
 * database. ProcessWithCancellation stores the host and registers for service events. Each event
 * batch reloads the dictionary through BansToMemory and passes the changed addresses to the change
 * callback. The registration is disposed when the token is cancelled, and the dictionary is loaded
 * once at the end. UpdateBan uses the stored host, so ProcessWithCancellation must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using Obvilin.Client;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Wpf;
using Obvilin.ClientCommon.WPF;

public sealed partial class PardonStore : IBanPardonStore
{
  /// <summary>
  /// IPAddress compares by value, so the dictionary holds one pardon per address, and a later
  /// UpdateBan for the same address replaces the earlier one.
  /// </summary>
  private readonly Dictionary<IPAddress, BanPardon> bans = new Dictionary<IPAddress, BanPardon>();

  private ClientServiceHost host;

  private Action<IPAddress[]> databaseChanged;

  #region public void ProcessWithCancellation(ClientServiceHost host, CancellationToken cancellationToken)
  public void ProcessWithCancellation(ClientServiceHost host, CancellationToken cancellationToken)
  {
    this.host = host;

    var registration = this.host.GetServiceEventSubscriber().RegisterEventClient(
      evts =>
      {
        // The reload happens before the callback, so the callback sees the refreshed dictionary.
        this.BansToMemory();

        var a = this.GetChangeCallback();
        if (a != null)
        {
          // Only DatabaseChangeServiceEventInfo<IPAddress> events contribute addresses, so a batch
          // with none of them passes an empty array.
          a(evts.OfType<DatabaseChangeServiceEventInfo<IPAddress>>().Select(c => c.Info).ToArray());
        }
      },
      StringResolver.GetString(2036259095),
      new[] { StringResolver.GetString(2036218890) });

    // Setting the registration to null makes a second run of this handler do nothing.
    cancellationToken.Register(
      () =>
      {
        if (registration != null)
        {
          registration.Dispose();
          registration = null;
        }
      });

    // Loading after registering means a change raised in between still triggers a reload instead
    // of being missed.
    this.BansToMemory();
  }
  #endregion

  public Action<IPAddress[]> GetChangeCallback()
  {
    return this.databaseChanged;
  }

  public void SetChangeCallback(Action<IPAddress[]> callback)
  {
    this.databaseChanged = callback;
  }

  #region public BanPardon GetPardon(IPAddress address)
  public BanPardon GetPardon(IPAddress address)
  {
    if (address == null)
    {
      throw new ArgumentNullException("address");
    }

    BanPardon bp;
    // An unknown address leaves bp at its default, so the method returns null.
    this.bans.TryGetValue(address, out bp);
    return bp;
  }
  #endregion

  #region public DateTime GetBanExpiry(IPAddress address)
  public DateTime GetBanExpiry(IPAddress address)
  {
    if (address == null)
    {
      throw new ArgumentNullException("address");
    }

    BanPardon bp;
    if (this.bans.TryGetValue(address, out bp))
    {
      return bp.Timestamp;
    }

    // DateTime.MinValue stands for an address with no pardon.
    return DateTime.MinValue;
  }
  #endregion

  #region public BanPardon[] GetBans()
  public BanPardon[] GetBans()
  {
    return this.bans.Values.ToArray();
  }
  #endregion

  #region public void UpdateBan(BanPardon banPardon, bool fast = false)
  public void UpdateBan(BanPardon banPardon, bool fast = false)
  {
    if (banPardon == null)
    {
      throw new ArgumentNullException("banPardon");
    }

    // The dictionary is updated before the database write, so if SaveChanges throws, the entry
    // stays in memory and no event is queued.
    this.bans[banPardon.IPAddress] = banPardon;

    using (var ctx = this.host.GetRepositoryFactory().Invoke())
    {
        // Each call inserts a new row with a fresh Guid, even for an address that already has a
        // row.
        ctx.Pardons.Add(new Pardon
                                   {
                                       PardonID = Guid.NewGuid(),
                                       IPAddress = banPardon.IPAddress.ToString(),
                                       Timestamp = banPardon.Timestamp
                                   });

        ctx.SaveChanges(); 
    }

    // The event uses the same key that ProcessWithCancellation subscribes with. It is queued
    // locally, passed to the host, and broadcast to the UI.
    var evt = new DatabaseChangeServiceEventInfo<IPAddress>(
      StringResolver.GetString(2036218890),
      banPardon.IPAddress);
    this.host.GetServiceEventQueue().QueueLocalServiceEvent(evt, fast);
    this.host.NewDataAvailable(banPardon);
    UILocalServiceEventCenter.BroadcastLocalServiceEvent(evt, null);
  }
  #endregion

  #region private static BanPardon DBToWPF(Pardon pardon)
  private static BanPardon DBToWPF(Pardon pardon)
  {
    return pardon.ToBanPardon();
  }
  #endregion

  private static IPAddress SelectIPAddress(BanPardon bp)
  {
    return bp.IPAddress;
  }

  private static BanPardon Identity(BanPardon bp)
  {
    return bp;
  }
}
