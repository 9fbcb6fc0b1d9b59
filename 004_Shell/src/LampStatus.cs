/// <summary>
/// A lamp state with the text shown beside it.
/// </summary>
public interface LampStatus
{
    StatusDetails ToApi();

    string GetName();
}
