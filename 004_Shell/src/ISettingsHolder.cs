/// <summary>
/// Bindable object that supplies its settings as a combo item.
/// </summary>
public interface ISettingsHolder : IBindable
{
    ComboItem GetSettings();
}
