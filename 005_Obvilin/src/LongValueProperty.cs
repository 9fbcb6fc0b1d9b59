/// <summary>
/// Holds a long under a key in a TrackedValue; SetValue and ObserveChange both publish the given
/// value, and GetValueHolder returns that tracked value for reading.
/// </summary>
public sealed class LongValueProperty : TrackedObject, ILongProp, IBaseQueryable
{
  private readonly EntryKey key;
  private readonly TrackedValue<long> value;

  public LongValueProperty(EntryKey key, long initialValue)
  {
    this.key = key;
    value = new TrackedValue<long>(initialValue, null);
  }

  public override EntryKey GetKey()
  {
    return key;
  }

  public void SetValue(long newValue)
  {
    value.Publish(newValue);
  }

  public void ObserveChange(long newValue)
  {
    SetValue(newValue);
  }

  public StateObservable<long> GetValueHolder()
  {
    return value;
  }
}
