/// <summary>
/// The base of a row of the grouped node list.
/// </summary>
public abstract class ViewModelBase
{
}
