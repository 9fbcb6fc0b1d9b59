/// <summary>
/// Holds a string under a key in a TrackedValue. SetValue, Enqueue and HasChangesPersisted all
/// publish the given value, and Setting, GetSnapshot and GetValueHolder all return the same tracked
/// value.
/// </summary>
public sealed class StringValueProperty : TrackedObject, IStringProp, IBaseQueryable
{
  private readonly EntryKey key;
  private readonly TrackedValue<string> value;

  public StringValueProperty(EntryKey key, string initialValue)
  {
    this.key = key;
    value = new TrackedValue<string>(initialValue, null);
  }

  public override EntryKey GetKey()
  {
    return key;
  }

  public void SetValue(string newValue)
  {
    value.Publish(newValue);
  }

  public void Enqueue(string newValue)
  {
    SetValue(newValue);
  }

  public void HasChangesPersisted(string newValue)
  {
    SetValue(newValue);
  }

  public StateObservable<string> Setting()
  {
    return value;
  }

  public StateObservable<string> GetSnapshot()
  {
    return value;
  }

  public StateObservable<string> GetValueHolder()
  {
    return value;
  }
}
