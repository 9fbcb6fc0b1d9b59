/*
 * Keeps key-value pairs in buckets, one per time window, and drops a whole bucket at once when
 * there are too many windows. Add files each pair under the window its timestamp maps to, and
 * TryGetValue scans the windows from newest to oldest. A newest-first list and a window-to-bucket
 * map are changed together under one lock. Expiry happens only when Add opens a new window, never
 * on reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.RelayCommunicationCommon;
public class AutoExpiringDictionary<TKey, TValue>
{
    /// <summary>
    /// Truncates to the hour and keeps the Kind, so 14:37:52 and 14:05:00 on the same day share the
    /// 14:00:00 window.
    /// </summary>
    public static DateTime PerHourTimeWindowDefiner(DateTime dt)
    {
        return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, dt.Kind);
    }

    private readonly Func<DateTime, DateTime> _timeWindowDefiner = PerHourTimeWindowDefiner;
    /// <summary>
    /// By default at most six hourly windows are kept, and those windows need not be consecutive
    /// hours.
    /// </summary>
    private readonly int _maxTimeWindowCount = 6;

    private readonly Dictionary<DateTime, Dictionary<TKey, TValue>> _itemsByTimeWindow = new();
    private readonly object _lock = new();
    private readonly List<DateTime> _orderedTimeWindowsLatestFirst = new();

    public AutoExpiringDictionary(Func<DateTime, DateTime> timeWindowDefiner, int maxTimeWindowCount)
    {
        _timeWindowDefiner = timeWindowDefiner;
        _maxTimeWindowCount = maxTimeWindowCount;
    }

    public AutoExpiringDictionary()
    {
    }

    public void Add(TKey key, TValue value, DateTime? at = null)
    {
        lock (_lock)
        {
            var dt = at ?? DateTime.UtcNow;
            var window = _timeWindowDefiner(dt);
            if (_itemsByTimeWindow.TryGetValue(window, out Dictionary<TKey, TValue> items))
            {
                // In an existing window this overwrites the key in that bucket only, so an older
                // window can still hold a different value for the same key.
                items[key] = value;
                return;
            }
            _orderedTimeWindowsLatestFirst.Add(window);
            _orderedTimeWindowsLatestFirst.Sort((a, b) => b.CompareTo(a));
            _itemsByTimeWindow.Add(window, new Dictionary<TKey, TValue>() { { key, value } });

            // has new element, check for items to be removed
            if (_itemsByTimeWindow.Count > _maxTimeWindowCount)
            {
                // last (= oldest) is sorted at the end
                var keyToRemove = _orderedTimeWindowsLatestFirst.Last();
                // With a limit of 6 and windows for hours 1 to 6, adding at hour 0 makes seven
                // windows, and the oldest one is the new hour-0 bucket itself, so it is removed at
                // once.
                _itemsByTimeWindow.Remove(keyToRemove);
                _orderedTimeWindowsLatestFirst.Remove(keyToRemove);
            }
        }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (_lock)
        {
            // Newest first, so a key present in several windows yields its most recent value.
            foreach (var dt in _orderedTimeWindowsLatestFirst)
            {
                if (_itemsByTimeWindow.TryGetValue(dt, out Dictionary<TKey, TValue> items)
                    && items.TryGetValue(key, out TValue match))
                {
                    value = match;
                    return true;
                }
            }
            value = default;
            return false;
        }
    }
}
