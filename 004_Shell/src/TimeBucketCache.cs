using System;
using System.Collections.Generic;
using System.Linq;

public sealed class TimeBucketCache<TKey, TValue> {
	readonly Func<DateTime, DateTime> truncate = TruncateToHour;
	readonly int maxBuckets = 6;
	readonly Dictionary<DateTime, Dictionary<TKey, TValue>> buckets = new Dictionary<DateTime, Dictionary<TKey, TValue>>();
	readonly object sync = new object();
	readonly List<DateTime> bucketTimes = new List<DateTime>();

	public TimeBucketCache(Func<DateTime, DateTime> truncate, int maxBuckets) {
		this.truncate = truncate;
		this.maxBuckets = maxBuckets;
	}

	public TimeBucketCache() {}

	public static DateTime TruncateToHour(DateTime time) {
		return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
	}

	public void Store(TKey key, TValue value, DateTime? time) {
		lock (sync) {
			// A null time means now in UTC; a passed local time keeps its Kind, so mixing kinds
			// yields separate buckets.
			DateTime timestamp = time ?? DateTime.UtcNow;
			DateTime bucket = truncate(timestamp);
			if (buckets.TryGetValue(bucket, out Dictionary<TKey, TValue> entries)) {
				entries[key] = value;
				return;
			}
			bucketTimes.Add(bucket);
			// Kept newest first, so the oldest bucket is always last and lookups check recent
			// hours first.
			bucketTimes.Sort((x, y) => y.CompareTo(x));
			buckets.Add(bucket, new Dictionary<TKey, TValue> { { key, value } });
			// Eviction only happens when a new hour is added; with maxBuckets 6, storing into a
			// seventh hour drops the earliest one.
			if (buckets.Count > maxBuckets) {
				DateTime oldest = bucketTimes.Last();
				buckets.Remove(oldest);
				bucketTimes.Remove(oldest);
			}
		}
	}

	public bool TryGet(TKey key, out TValue value) {
		lock (sync) {
			// Returns the newest hour holding the key, so a later Store shadows older values.
			foreach (DateTime bucket in bucketTimes) {
				if (buckets.TryGetValue(bucket, out Dictionary<TKey, TValue> entries) && entries.TryGetValue(key, out TValue found)) {
					value = found;
					return true;
				}
			}
			value = default(TValue);
			return false;
		}
	}
}
