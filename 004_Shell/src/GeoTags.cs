/// <summary>
/// Declares drop positions relative to a target, and a bindable value holder.
/// </summary>
public enum DropPosition
{
    IsOriginal,
    Above,
    Below,
    IntoZone,
}

public interface IHolder<T> : IBindable
{
    T GetValue();
}
