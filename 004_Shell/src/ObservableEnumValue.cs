/*
 * Keeps an enum setting's current value in an ObservableValue2 and publishes each value pushed by
 * the updates stream into it. GetSettings turns the current value into a ComboItem of its name and
 * integer value.
 */
using System;

public sealed class ObservableEnumValue<T> : CommandHostBase, IEnumSetting<T>, IBindable, ISettingsHolder where T : Enum
{
    private readonly RequestEnvelope owner;
    private readonly ObservableValue2<T> current;

    internal ObservableEnumValue(RequestEnvelope owner, T initialValue, IObservable<T> updates)
    {
        this.owner = owner;
        current = new ObservableValue2<T>(initialValue, null);
        // Subscribing only after current is assigned means an update delivered at once still finds
        // a value holder to publish into.
        updates.Subscribe(OnUpdate);
    }

    public override ISettingOwner Owner => owner;

    public ComboItem GetSettings()
    {
        T selected = Value.Value;
        return new ComboItem(selected.ToString(), ((IConvertible)selected).ToInt32(null));
    }

    public ObservableValue<T> Value => current;

    private void OnUpdate(T newValue)
    {
        current.Publish(newValue);
    }
}
