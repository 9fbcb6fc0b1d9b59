/*
 * Numbers and schedules actions through the exclusive scheduler of a
 * ConcurrentExclusiveSchedulerPair, logging queue, start, completion and failure of each one.
 * RunBrief's exclusive task only launches the action on the default pool and returns, so brief
 * actions can overlap. RunLongRunning's exclusive task waits for the action, so it holds the
 * exclusive scheduler until the action ends or is cancelled. Every submission claims a rising
 * number. IsLatestScheduledJob tells a running action whether a newer job was queued after it.
 * Both static log handlers are shared by all queues.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Obvilin.ClientCommon.Core {
  internal class SerializedTaskQueue {
    public SerializedTaskQueue()
    {
      // Keeps only the first GUID group, used solely to tell queues apart in log lines.
      _queueID = Guid.NewGuid().ToString().Split (new char[] {'-'}) [0];
      _concurrentExclusiveSchedulerPair = new ConcurrentExclusiveSchedulerPair();
      _taskFactory = new TaskFactory (_concurrentExclusiveSchedulerPair.ExclusiveScheduler);
    }

    /// <summary>
    /// Called without a null check, so they must be assigned before any action throws or a token is
    /// cancelled. Returning true from the exception handler swallows the exception.
    /// </summary>
    private static Func<string, Exception, bool> _logExceptionsHandler;
    private static Action<string, StackTrace> _logCancellationsHandler;

    private ConcurrentExclusiveSchedulerPair _concurrentExclusiveSchedulerPair;
    private TaskFactory _taskFactory;
    private String _queueID;

    public static Func<string, Exception, bool> LogExceptionsHandler {
      get { return _logExceptionsHandler; }
      set { _logExceptionsHandler = value; }
    }

    public static Action<string, StackTrace> LogCancellationsHandler {
      get { return _logCancellationsHandler; }
      set { _logCancellationsHandler = value; }
    }

    /// <summary>
    /// Per thread, -1 unless an action is running there, in which case it holds that action's
    /// number.
    /// </summary>
    private readonly ThreadLocal<int> _currentQueueNumber = new ThreadLocal<int> (() => -1);
    private int _queueNumber;

    /// <summary>
    /// For example, if job N-3 is running and N-4 gets queued, _queueNumber becomes 4 and job 3
    /// sees false. Outside an action the value is -1, and numbers start at 1, so the result is
    /// false.
    /// </summary>
    public bool IsLatestScheduledJob {
      get { return _currentQueueNumber.Value == _queueNumber; }
    }

    private int ClaimQueueNumber()
    {
      return Interlocked.Increment (ref _queueNumber);
    }

    /// <summary>
    /// If the exception handler returns false, the exception is rethrown and the task faults. On an
    /// exception, the reset to -1 is skipped.
    /// </summary>
    private Action RunActionKnowingQueueNumber (string context, Action action, int queueNumber)
    {
      return () => {
        try {
          wLog2.Log (String.Format ("Queue {0} {1} N-{2} started", _queueID, context, queueNumber), wLog2.INFO);
          _currentQueueNumber.Value = queueNumber;
          action();
          _currentQueueNumber.Value = -1;
          wLog2.Log (String.Format ("Queue {0} {1} N-{2} completed", _queueID, context, queueNumber), wLog2.INFO);
        } catch(Exception e) {
          wLog2.Log (String.Format ("Queue {0} {1} N-{2} exception:\n{3}", _queueID, context, queueNumber, e), wLog2.ERROR);
          bool handled = _logExceptionsHandler (context, e);
          if (!handled) throw;
        }
      };
    }

    public Task RunBrief (String context, Action action, CancellationToken cancellationToken = new CancellationToken())
    {
      var claimQueueNumber = ClaimQueueNumber();
      wLog2.Log (String.Format ("Queue {0} {1} N-{2} queued", _queueID, context, claimQueueNumber), wLog2.INFO);
      // The callback runs on the cancelling thread, or at once if the token is already cancelled,
      // so the stack trace shows where cancellation came from.
      cancellationToken.Register(() => _logCancellationsHandler (context, new StackTrace()));
      // Claims the number before scheduling, so numbers follow call order. The returned task is
      // the continuation below, so it completes once the launch finishes, not when the action
      // does.
      return _taskFactory.StartNew (
          () => {
            //because this task knows it's overwhelmingly likely to be CPU bound,
            //make it a Task.Factory, which brings in the current scheduler context
            // but want another step because the default scheduler might brush block:
            //outside: T-F (scheduler)
            //   inside: Task.Factory
   
            var inner = Task.Factory.StartNew (
                RunActionKnowingQueueNumber (context, action, claimQueueNumber),
                cancellationToken,
                TaskCreationOptions.None,
                TaskScheduler.Default);

            //and remember to mop up its exceptions
            inner.ContinueWith (t => {
              // Runs only on fault or cancel. Each inner exception goes to the handler, and any it
              // rejects are rethrown from this continuation.
              if(t.Exception != null)
                t.Exception.Handle (x => _logExceptionsHandler (context, x));
            }, TaskContinuationOptions.NotOnRanToCompletion);
          }, cancellationToken, TaskCreationOptions.None, _taskFactory.Scheduler)
        //... and its exceptions
        .ContinueWith (t => {
          // Runs whatever the outcome, and passes exceptions from the launching task to the same
          // handler.
          if(t.Exception != null)
            t.Exception.Handle (x => _logExceptionsHandler (context, x));
        });
    }

    /// <summary>
    /// Blocks the exclusive scheduler until the action finishes, so long-running jobs run one after
    /// another. Cancelling makes Wait throw, which frees the scheduler while the inner task may
    /// still be running. Errors surface through the returned task.
    /// </summary>
    public Task RunLongRunning (String context, Action action, CancellationToken cancellationToken = new CancellationToken())
    {
      var claimQueueNumber = ClaimQueueNumber();
      wLog2.Log (String.Format ("Queue {0} {1} N-{2} queued", _queueID, context, claimQueueNumber), wLog2.INFO);
      cancellationToken.Register(() => _logCancellationsHandler (context, new StackTrace()));
      return _taskFactory.StartNew (
          () => {
            //because this task knows it's overwhelmingly likely to be CPU bound,
            //make it a Task.Factory, which brings in the current scheduler context
            // but want another step because the default scheduler might brush block:
            //outside: T-F (scheduler)
            //   inside: Task.Factory
            Task.Factory.StartNew (
                RunActionKnowingQueueNumber (context, action, claimQueueNumber),
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default).Wait (cancellationToken);
          }, cancellationToken, TaskCreationOptions.LongRunning, _taskFactory.Scheduler);
    }

    /// <summary>
    /// Runs the action on the default scheduler and blocks the caller until it ends. Exceptions
    /// surface wrapped in an AggregateException from Wait.
    /// </summary>
    public static void RunFromInsideActionBlock (Action action, bool longRunning = false)
    {
      Task
         .Factory.StartNew (action, CancellationToken.None, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None, TaskScheduler.Default)
         .Wait();
    }

    /// <summary>
    /// Lets other code schedule work that is mutually exclusive with this queue's outer tasks.
    /// </summary>
    internal TaskScheduler ExclusiveScheduler {
      get {
        return _concurrentExclusiveSchedulerPair.ExclusiveScheduler;
      }
    }
  }
}
