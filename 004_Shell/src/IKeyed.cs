/// <summary>
/// A value that is known by a key.
/// </summary>
public interface IKeyed
{
}
