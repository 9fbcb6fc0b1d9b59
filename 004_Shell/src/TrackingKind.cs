/// <summary>
/// The kind of a tracked busy operation.
/// </summary>
public enum TrackingKind
{
    Default,
    Normal,
    Secondary,
}
