using Obvilin.ClientCommon.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// A repeating task that runs about at the specified time interval THE SPECIFIED ACTION RETURNS.
    /// Takes care to never start a new task until a previously started task has finished.
    /// </summary>
    internal class RepeatingTask
    {
        /// <summary>
        /// Timeout.Infinite is -1, so this is the -1 ms span that Timer.Change treats as never
        /// firing and never repeating.
        /// </summary>
        private static readonly TimeSpan inf = TimeSpan.FromMilliseconds(Timeout.Infinite);

        private readonly string _name;
        private readonly TimeSpan _period;
        private readonly Func<Task> _action;
        private Timer _periodTimer;
        private readonly Action _firstNeedsToRun;
        private readonly SerializedTaskQueue _serializedTaskQueue;

        private bool _needsToRun;
        private bool _timerScheduled = false;
        private bool _running = false;
        private bool _hasEverNeededToRun = false;

        private Queue<Task> _queuedActionTasks = new Queue<Task>();

        /// <summary>
        /// Creates a repeating task that runs about at the specified time interval THE SPECIFIED ACTION RETURNS.
        /// Takes care to never start a new task until a previously started task has finished.
        /// </summary>
        /// <param name="firstNeedsToRun">If not null, this action will be invoked the first time SetNeedsToRun is called (ever).</param>
        /// <param name="needsToRunInitially">Defaults to false. Set to true if the task needs to run initially.</param>
        public RepeatingTask(string name, TimeSpan period, Func<Task> action, Action firstNeedsToRun = null, bool needsToRunInitially = false, SerializedTaskQueue serializedTaskQueue = null)
        {
            if (action == null) throw new ArgumentNullException("action");
            // A zero period would fire the timer with no delay, and Timer.Change rejects negative
            // spans other than -1 ms.
            if (period.Ticks <= 0) throw new ArgumentOutOfRangeException("period", "Period must not be zero or negative");

            _name = name;
            _period = period;
            _action = action;
            _firstNeedsToRun = firstNeedsToRun;
            _serializedTaskQueue = serializedTaskQueue;

            // Will use the thread pool to run the callback
            _periodTimer = new Timer(PeriodCallback, null, inf, inf);

            // Both times are infinite above, so the timer stays idle until ScheduleTimer. The
            // first run then starts one period after construction, not at once.
            if (needsToRunInitially)
            {
                ScheduleTimer();
            }

            _needsToRun = needsToRunInitially;
        }

        /// <summary>
        /// Asks the task to run at its next opportunity, even if it hasn't reached its next period yet.
        /// </summary>
        public void SetNeedsToRun()
        {
            // If it goes to needs-to-run, we are guaranteed to not go to not-runnig (until the action is called)
            // so no need to lock anything

            _needsToRun = true;

            // If it's running, it will check _needsToRun before descheduling
            // so we don't need to schedule the timer at all
            if (_running) return;

            // If the timer has been scheduled, the timertask is either waiting to run synchronously 
            // at its scheduled time, or is already running on another thread
            // and will check _needsToRun before descheduling.
            if (_timerScheduled) return;

            // We know that the timer isn't running so we can safely schedule it to run asynchronously
            ScheduleTimer();

            // If wanted, invoke the first needstorun action
            if ((_firstNeedsToRun != null) && (!_hasEverNeededToRun))
            {
                // This is reached only when this call scheduled the timer, so a timer scheduled by
                // the constructor never triggers it. The flag is set after the invoke, so if the
                // invoke throws it is tried again on the next scheduling call.
                _firstNeedsToRun.Invoke();
                _hasEverNeededToRun = true;
            }
        }

        internal string DebugState()
        {
            return string.Format("Running: {0}, NeedsToRun: {1}, TimerScheduled: {2}, HasEverNeededToRun: {3}",
                _running, _needsToRun, _timerScheduled, _hasEverNeededToRun);
        }

        #region Private stuff

        private void ScheduleTimer()
        {
            // The timer fires once after a full period and never repeats, so each run has to be
            // requested again.
            _periodTimer.Change(_period, inf);
            _timerScheduled = true;
        }

        private void DescheduleTimer()
        {
            // Schedule the timer to never run (infinite delay) and never repeat (infinite interval)
            _periodTimer.Change(inf, inf);
            _timerScheduled = false;
        }

        private void PeriodCallback(object state)
        {
            // This clears _timerScheduled, so a SetNeedsToRun arriving from here on can schedule
            // the next firing.
            DescheduleTimer();

            // Without a pending request this firing does nothing and the timer stays idle.
            if (_needsToRun)
            {
                // This is cleared before the run, so requests made during the run survive and
                // cause one more run afterwards.
                _needsToRun = false;
                // This is set before queuing, so a SetNeedsToRun during the run returns early
                // instead of scheduling an overlapping run.
                _running = true;

                Action run = () =>
                    {
                        var task = _action();
                        if (task != null)
                        {
                            _queuedActionTasks.Enqueue(task);
                            // With no continuation options this runs whether the task completed,
                            // faulted or was canceled, so _running is always reset.
                            task.ContinueWith(_ =>
                            {
                                // New stuff might have arrived from the server, needing to restart the current run immediately.
                                // We don't need to take the lock because PeriodCallback() is the only caller of this code
                                // and we know that it's no longer running here, so it has finished writing _needsToRun=true
                                // if that was necessary.
                                _queuedActionTasks.Dequeue();
                                _running = false;
                                if (_needsToRun)
                                {
                                    // This reschedules the timer, so the follow-up run starts one
                                    // period later.
                                    SetNeedsToRun();
                                }
                            });
                        }
                        else
                        {
                            // New stuff might have arrived from the server, needing to restart the current run immediately.
                            // We don't need to take the lock because PeriodCallback() is the only caller of this code
                            // and we know that it's no longer running here, so it has finished writing _needsToRun=true
                            // if that was necessary.
                            _running = false;
                            // A null task is treated as an action that has already finished.
                            if (_needsToRun)
                            {
                                SetNeedsToRun();
                            }
                        }  
                    };
                if (_serializedTaskQueue != null) _serializedTaskQueue.RunBrief("RepeatingTask: " + _name, run);
                else run();
            }
        }

        #endregion
    }
}
