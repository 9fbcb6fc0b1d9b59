/// <summary>
/// An object that stands for another value; a dump shows the value instead.
/// </summary>
public interface IProxy
{
    object GetProxiedValue();
}
