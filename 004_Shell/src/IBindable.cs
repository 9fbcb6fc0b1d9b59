/// <summary>
/// A settings item that can be bound to a view.
/// </summary>
public interface IBindable
{
}
