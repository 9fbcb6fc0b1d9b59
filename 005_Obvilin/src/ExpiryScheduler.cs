/*
 * Keeps objects strongly referenced for four hours by storing each one with its expiry. A single
 * one-shot timer is rescheduled for the earliest expiry after every add and every firing, and each
 * firing drops the entries that have expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public static class ExpiryScheduler
{
	private static readonly object _lockObj = new();

	private static readonly List<ValueTuple<object, DateTime>> _items = [];

	private static readonly TimeSpan KeepTime = TimeSpan.FromHours(4);

	private static System.Threading.Timer? _timer = null;

	public static void Keep(object key)
	{
		lock (_lockObj)
		{
			var now = DateTime.UtcNow;
			_items.Add(new(key, now + KeepTime));
		}
		GC.KeepAlive(key);
		ActivateTimerNoLock();
	}

	private static void ActivateTimerNoLock()
	{
		lock (_lockObj)
		{
			var now = DateTime.UtcNow;

			if (_items.Count == 0)
			{
				return;
			}

			var minWait = _items.Min(x => x.Item2);

			// An overdue entry fires after 0.2 s; an entry due in 1 h waits 1 h.
			var delay = minWait < now ? TimeSpan.FromSeconds(0.2) : minWait - now;

			var max = TimeSpan.FromHours(24);
			if (delay > max)
			{
				delay = max;
			}

			// Disposing the old timer first leaves one pending callback at a time.
			_timer?.Dispose();
			_timer = new System.Threading.Timer(OnTimer, null, delay, System.Threading.Timeout.InfiniteTimeSpan);
		}
	}

	private static void OnTimer(object? state)
	{
		lock (_lockObj)
		{
			var now = DateTime.UtcNow;
			_ = _items.RemoveAll(x => x.Item2 < now);
		}
		ActivateTimerNoLock();
	}
}
