/// <summary>
/// A message built from byte arrays that stands for a T.
/// </summary>
public interface IConstructible<out T>
{
}
