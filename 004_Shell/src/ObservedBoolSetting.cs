/*
 * Holds a boolean setting that starts at the given value and then mirrors an external observable,
 * publishing every value the source emits to this setting's Value.
 */
using System;

public sealed class ObservedBoolSetting : CommandHostBase, IBoolSetting, IBindable
{
    private readonly ISettingOwner owner;
    private readonly ObservableValue2<bool> value;

    public ObservedBoolSetting(ISettingOwner owner, bool value, IObservable<bool> source)
    {
        this.owner = owner;
        this.value = new ObservableValue2<bool>(value, null);
        // Subscribing last means a value the source emits during Subscribe already finds the value
        // field set.
        source.Subscribe(OnSourceChanged);
    }

    public override ISettingOwner Owner => owner;

    public ObservableValue<bool> Value => value;

    private void OnSourceChanged(bool value) => this.value.Publish(value);
}
