/*
 * A keyed value computed on demand: GetValue runs the stored factory on every call and keeps no
 * cached result.
 */
using System;

public sealed class DeferredValue<T> : TrackedObject, IBaseQueryable, IDeferred<T>
{
  private readonly Func<T> factory;
  private readonly EntryKey key;

  public DeferredValue(EntryKey key, Func<T> factory)
  {
    this.factory = factory;
    this.key = key;
  }

  public T GetValue()
  {
    return factory();
  }

  public override EntryKey GetKey()
  {
    return key;
  }
}
