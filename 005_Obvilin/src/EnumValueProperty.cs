/*
 * Holds an enum value under a key in a TrackedValue; SetValue publishes changes, and Setting,
 * GetSnapshot and GetValueHolder all return the same tracked value.
 */
using System;

public sealed class EnumValueProperty<T> : TrackedObject, IEnumProp<T>, IBaseQueryable, IEnumMarker where T : Enum
{
  private readonly TrackedValue<T> value;
  private readonly NamedEndpoint key;

  internal EnumValueProperty(NamedEndpoint key, T initialValue)
  {
    this.key = key;
    value = new TrackedValue<T>(initialValue, null);
  }

  public void SetValue(T newValue)
  {
    value.Publish(newValue);
  }

  public override EntryKey GetKey()
  {
    return key;
  }

  public StateObservable<T> Setting()
  {
    return value;
  }

  public StateObservable<T> GetSnapshot()
  {
    return value;
  }

  public StateObservable<T> GetValueHolder()
  {
    return value;
  }

  /// <summary>
  /// Pairs the current member's name with its underlying number; for example, a member defined as 2
  /// yields its name and 2.
  /// </summary>
  public EntryValue2 ToNameValuePair()
  {
    T current = GetValueHolder().Value();
    // ToInt32 goes through IConvertible and throws OverflowException when the enum's underlying
    // value is outside the int range, such as a large long-based member.
    return new EntryValue2(current.ToString(), ((IConvertible)current).ToInt32(null));
  }
}
