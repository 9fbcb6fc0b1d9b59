/*
 * Coalesces "needs to run" requests so that at most one timer is pending and at most one run of
 * the action is in progress. SetNeedsToRun sets a flag and arms a one-shot timer for the period.
 * When the timer fires, PeriodCallback disarms it, clears the flag and runs the action on the
 * thread pool or through the SerializedTaskQueue. Requests that arrive during a run only set the
 * flag. When the run ends, whether the action threw, returned null or its task completed, the flag
 * is checked again and the timer re-armed if needed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obvilin.ClientCommon.Core {
    internal class RepeatingTask {
        /// <summary>
        /// Minus one millisecond, which Timer treats as infinite; used both to disable the due time
        /// and as the period, so every firing is one-shot.
        /// </summary>
        private static readonly TimeSpan inf = TimeSpan.FromMilliseconds(-1);

        private readonly string _name;
        private readonly TimeSpan _period;
        private readonly Func<Task> _action;
        private readonly Action _firstNeedsToRun;
        private readonly SerializedTaskQueue _serializedTaskQueue;

        private Timer _periodTimer;
        private bool _needsToRun;
        private bool _timerScheduled;
        private bool _running;
        private bool _hasEverNeededToRun;
        /// <summary>
        /// Holds the task of the current run; it is enqueued when the action returns a task and
        /// dequeued by that task's continuation.
        /// </summary>
        private Queue<Task> _queuedActionTasks = new Queue<Task>();

        public RepeatingTask(string name, TimeSpan period, Func<Task> action, Action firstNeedsToRun = null, bool needsToRunInitially = false, SerializedTaskQueue serializedTaskQueue = null) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }

            // Zero and negative periods are both rejected.
            if (period.Ticks <= 0) {
                throw new ArgumentOutOfRangeException("period", "Millisecond-granularity period must be positive.");
            }

            this._name = name;
            this._period = period;
            this._action = action;
            this._firstNeedsToRun = firstNeedsToRun;
            this._serializedTaskQueue = serializedTaskQueue;
            // Created disarmed; nothing fires until ScheduleTimer.
            this._periodTimer = new Timer(PeriodCallback, null, inf, inf);

            // This path does not invoke firstNeedsToRun or set _hasEverNeededToRun, so the first
            // later call of SetNeedsToRun that arms the timer still triggers that callback.
            if (needsToRunInitially) {
                ScheduleTimer();
            }

            this._needsToRun = needsToRunInitially;
        }

        public void SetNeedsToRun() {
            this._needsToRun = true;
            // While running, the flag alone is enough: the end of the run sees it and re-arms the
            // timer.
            if (_running) {
                return;
            }

            // A timer that is already armed will serve this request too.
            if (_timerScheduled) {
                return;
            }

            ScheduleTimer();

            // The optional callback fires only on the first arming caused by this method.
            if (_firstNeedsToRun == null || _hasEverNeededToRun) {
                return;
            }

            _firstNeedsToRun();
            _hasEverNeededToRun = true;
        }

        internal string DebugState() {
            return $"running:{_running}, _needsToRun:{_needsToRun}, _timerScheduled:{_timerScheduled}, _hasEverNeededToRun:{_hasEverNeededToRun}";
        }

        private void ScheduleTimer() {
            _periodTimer.Change(_period, inf);
            _timerScheduled = true;
        }

        private void DescheduleTimer() {
            _periodTimer.Change(inf, inf);
            _timerScheduled = false;
        }

        private void PeriodCallback(object state) {
            // Disarms first and clears _timerScheduled, so later requests can re-arm the timer.
            DescheduleTimer();

            // If nothing was requested, the timer stays disarmed until the next SetNeedsToRun.
            if (_needsToRun) {
                // Cleared before the run, so a request that arrives while the action runs is seen
                // at the end of the run.
                _needsToRun = false;
                _running = true;
                Action run = () => {
                    Task task;
                    try {
                        task = _action();
                    } catch {
                        // A synchronous throw still ends the run and honours pending requests
                        // before the exception propagates into Task.Run or the queue.
                        _running = false;
                        if (_needsToRun) {
                            SetNeedsToRun();
                        }
                        throw;
                    }
                    if (task != null) {
                        _queuedActionTasks.Enqueue(task);
                        // The continuation also runs for faulted or cancelled tasks, so _running
                        // is always reset.
                        task.ContinueWith(_ => {
                            _queuedActionTasks.Dequeue();
                            _running = false;
                            if (_needsToRun) {
                                SetNeedsToRun();
                            }
                        });
                    } else {
                        // A null task counts as an immediately finished run.
                        _running = false;
                        if (_needsToRun) {
                            SetNeedsToRun();
                        }
                    }
                };
                if (_serializedTaskQueue == null) {
                    Task.Run(run);
                } else {
                    _serializedTaskQueue.RunBrief("RepeatingTask runner for " + _name, () => run());
                }
            }
        }
    }
}
