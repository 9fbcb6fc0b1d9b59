/*
 * Persists batches of ban instructions and tells listeners about them. ApplyBans pushes each batch
 * and its optional callback into a synchronized subject. The subscriber set up in the constructor
 * writes the batch through the repository, runs the callback, then invokes the ban-changed
 * delegate with that same batch. The read methods go straight to the repository. Handlers are
 * added and removed with a compare-exchange loop rather than a lock, and NotifyInstructionsApplied
 * raises the delegate with the latest stored generation without writing anything.
 */
#region Using Directives

using System;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;

using Obvilin.Client;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;

#endregion

public sealed class BanInstructionPublisher : IBanEventSource, IBanApplier, IBanStore
{
  private readonly FirewallBanInstructionRepository dbBanInst;

  /// <summary>
  /// Subject.Synchronize serializes OnNext calls from different threads, so the write, callback and
  /// notify steps for one batch never interleave with those of another.
  /// </summary>
  private readonly ISubject<Tuple<BanInstruction[], Action>, Tuple<BanInstruction[], Action>> instructionSubject
    = Subject.Synchronize(new Subject<Tuple<BanInstruction[], Action>>());

  private BanInstructionsHandler banInstructionChangedEvent;

  public BanInstructionPublisher(FirewallBanInstructionRepository r)
  {
    this.dbBanInst = r;

    this.instructionSubject.Subscribe(
      t =>
        {
          var instr = t.Item1;
          var cb = t.Item2;

          wLog2.Log("FirewallBanInstructionService: Starting to write instructions to DB", LogLevel.DEBUG);
          this.dbBanInst.InsertCompactGenerationOfInstructions(instr);
          wLog2.Log("FirewallBanInstructionService: Done writing instructions to DB", LogLevel.DEBUG);

          // The callback runs only after the database write returns, and before the listeners are
          // notified, so a caller can use it to learn that the batch is stored.
          if (cb != null)
          {
            cb();
          }

          // Copying the delegate to a local means a concurrent removal between the null check and
          // the call cannot cause a call through null.
          var del = this.banInstructionChangedEvent;
          if (del != null)
          {
            del(instr);
          }
        });
  }

  #region public void ApplyBans(BanInstruction[] instructions, Action callback = null)
  public void ApplyBans(BanInstruction[] instructions, Action callback = null)
  {
    // The subscriber runs inside this call on the caller's thread, after any batch already being
    // processed has finished.
    this.instructionSubject.OnNext(new Tuple<BanInstruction[], Action>(instructions, callback));
  }
  #endregion
  
  #region public BanInstruction[] GetLatestBans()
  public BanInstruction[] GetLatestBans()
  {
    return this.dbBanInst.GetLatestGenerationOfInstructions();
  }
  #endregion

  public Tuple<BanInstruction, DateTime>[] GetBanTimestamps()
  {
    return this.dbBanInst.GetLatestGenerationOfInstructionsNewWithLastUpdate();
  }

  public IPAddress[] GetReportableInstructions()
  {
    return this.dbBanInst.GetReportableAddresses();
  }

  #region ban changed handlers
  public void AddBanChangedHandler(BanInstructionsHandler value)
  {
    var oldHandler = this.banInstructionChangedEvent;
    BanInstructionsHandler newHandler;

    do
    {
      // Combine builds a new delegate. CompareExchange installs it only if the field still holds
      // oldHandler; otherwise oldHandler is refreshed to the current value and the loop retries,
      // so a concurrent add or remove is not lost.
      newHandler = (BanInstructionsHandler)Delegate.Combine(oldHandler, value);
    }
    while (!ReferenceEquals(
      oldHandler,
      (oldHandler = Interlocked.CompareExchange(ref this.banInstructionChangedEvent, newHandler, oldHandler))));
  }

  public void RemoveBanChangedHandler(BanInstructionsHandler value)
  {
    var oldHandler = this.banInstructionChangedEvent;
    BanInstructionsHandler newHandler;

    do
    {
      // Same retry loop as AddBanChangedHandler, but built with Delegate.Remove.
      newHandler = (BanInstructionsHandler)Delegate.Remove(oldHandler, value);
    }
    while (!ReferenceEquals(
      oldHandler,
      (oldHandler = Interlocked.CompareExchange(ref this.banInstructionChangedEvent, newHandler, oldHandler))));
  }

  public void NotifyInstructionsApplied()
  {
    var del = this.banInstructionChangedEvent;
    if (del != null)
    {
      del(this.GetLatestBans());
    }
  }
  #endregion
}
