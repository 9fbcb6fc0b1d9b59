/*
 * Private static helpers for the controller: an identity function, and a lookup that probes two
 * read-only dictionaries with the same key.
 */
using System;
using System.Collections.Generic;

internal sealed partial class BlipHostController : ConfiguredService
{
  private static TKey Identity<TKey>(TKey key)
  {
    return key;
  }

  private static LookupResult<bool, TValue, bool, TValue> BuildLookupPair<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> first, IReadOnlyDictionary<TKey, TValue> second, TKey key)
    where TValue : IEquatable<TValue>
  {
    // Each dictionary supplies a found flag and its value; a missing key yields default(TValue),
    // so only the flag tells a missing key from a stored default.
    return new LookupResult<bool, TValue, bool, TValue>(first.ContainsKey(key), first.GetValueOrDefault(key), second.ContainsKey(key), second.GetValueOrDefault(key));
  }
}
