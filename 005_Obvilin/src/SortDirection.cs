/// <summary>
/// The order of a sorted query.
/// </summary>
public enum SortDirection
{
    Ascending,
    Descending
}
