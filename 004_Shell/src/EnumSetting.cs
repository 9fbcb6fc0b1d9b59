using System;

/// <summary>
/// Holds an enum-valued setting owned by the request envelope that created it; SetValue publishes
/// through Value, and GetSettings turns the current value into a combo item, e.g. member Red = 2
/// gives name "Red" and number 2.
/// </summary>
public sealed class EnumSetting<T> : CommandHostBase, IEnumSetting<T>, IBindable, ISettingsHolder where T : Enum
{
    private readonly ISettingOwner owner;
    private readonly ObservableValue2<T> value;

    internal EnumSetting(RequestEnvelope owner, T value)
    {
        this.owner = owner;
        this.value = new ObservableValue2<T>(value, null);
    }

    public void SetValue(T value) => this.value.Publish(value);

    public override ISettingOwner Owner => owner;

    public ObservableValue<T> Value => value;

    public ComboItem GetSettings()
    {
        T current = Value.Value;
        return new ComboItem(current.ToString(), ((IConvertible)current).ToInt32(null));
    }
}
