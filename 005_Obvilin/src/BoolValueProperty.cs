/// <summary>
/// Holds one boolean under a fixed key in a TrackedValue; SetValue and SetEnabled both publish the
/// given value, and GetAccountState returns that same tracked value as a StateObservable.
/// </summary>
public sealed class BoolValueProperty : TrackedObject, IAccountStateProvider, IBaseQueryable
{
  private readonly NamedEndpoint key;
  private readonly TrackedValue<bool> value;

  internal BoolValueProperty(NamedEndpoint key, bool initialValue)
  {
    this.key = key;
    value = new TrackedValue<bool>(initialValue, null);
  }

  public override EntryKey GetKey()
  {
    return key;
  }

  public void SetValue(bool newValue)
  {
    value.Publish(newValue);
  }

  public void SetEnabled(bool newValue)
  {
    SetValue(newValue);
  }

  public StateObservable<bool> GetAccountState()
  {
    return value;
  }
}
