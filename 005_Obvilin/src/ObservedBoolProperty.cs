/*
 * Mirrors a boolean pushed by an external observable: each value the source emits is published
 * into a tracked value, which GetAccountState exposes under the fixed key.
 */
using System;

public sealed class ObservedBoolProperty : TrackedObject, IAccountStateProvider, IBaseQueryable
{
  private readonly EntryKey key;
  private readonly TrackedValue<bool> state;

  public ObservedBoolProperty(EntryKey key, bool initialValue, IObservable<bool> source)
  {
    this.key = key;
    // The state holds initialValue until the source first emits.
    state = new TrackedValue<bool>(initialValue, null);
    source.Subscribe(new Action<bool>(OnValueChanged));
  }

  public override EntryKey GetKey()
  {
    return key;
  }

  public StateObservable<bool> GetAccountState()
  {
    return state;
  }

  private void OnValueChanged(bool value)
  {
    state.Publish(value);
  }
}
