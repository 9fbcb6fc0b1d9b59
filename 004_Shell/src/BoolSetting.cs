/// <summary>
/// Holds a boolean setting owned by the request envelope that created it; SetValue publishes each
/// new value through the observable exposed by Value to its subscribers.
/// </summary>
public sealed class BoolSetting : CommandHostBase, IBoolSetting, IBindable
{
    private readonly ISettingOwner owner;
    private readonly ObservableValue2<bool> value;

    internal BoolSetting(RequestEnvelope owner, bool value)
    {
        this.owner = owner;
        this.value = new ObservableValue2<bool>(value, null);
    }

    public override ISettingOwner Owner => owner;

    public void SetValue(bool value) => this.value.Publish(value);

    public ObservableValue<bool> Value => value;
}
