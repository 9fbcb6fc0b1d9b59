using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Each lookup is a linear scan using key.Equals, so this suits small tables. The caller's array is
/// shared, not copied.
/// </summary>
internal sealed class TupleDictionary<T0, T1> : IReadOnlyDictionary<T0, T1> {
	private readonly (T0 Key, T1 Value)[] entries;

	public TupleDictionary((T0 Key, T1 Value)[] entries) {
		this.entries = entries;
	}

	public IEnumerator<KeyValuePair<T0, T1>> GetEnumerator() => this.entries.Select(entry => new KeyValuePair<T0, T1>(entry.Key, entry.Value)).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

	public int Count => this.entries.Length;

	/// <summary>
	/// A null key never matches. ContainsKey and TryGetValue return false, and the indexer throws.
	/// </summary>
	public bool ContainsKey(T0 key) {
		if (!(key is null))
			foreach (var entryKey in this.entries.Select(entry => entry.Key))
				if (key.Equals(entryKey))
					return true;
		return false;
	}

	public bool TryGetValue(T0 key, out T1 entryValue) {
		if (!(key is null))
			foreach (var (entryKey, entryValue0) in this.entries) {
				if (key.Equals(entryKey)) {
					entryValue = entryValue0;
					return true;
				}
			}
		entryValue = default!;
		return false;
	}

	public T1 this[T0 key] {
		get {
			if (!(key is null))
				foreach (var (entryKey, entryValue) in this.entries)
					if (key.Equals(entryKey))
						return entryValue;
			throw new ArgumentException("3PzQY6yoCtEWDcaxwTzrSNfZxYsbdGAb1cpmqscqxlYXfCggXUPUdVpaEGdjytOX");
		}
	}

	public IEnumerable<T0> Keys => this.entries.Select(entry => entry.Key);
	public IEnumerable<T1> Values => this.entries.Select(entry => entry.Value);
}
