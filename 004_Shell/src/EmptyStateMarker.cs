/// <summary>
/// Marker type with no members.
/// </summary>
internal sealed class EmptyStateMarker
{
}
