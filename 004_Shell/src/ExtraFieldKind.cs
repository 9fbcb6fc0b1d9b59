/// <summary>
/// The value type of an extra field.
/// </summary>
public enum ExtraFieldKind
{
    String,
    Long,
    Boolean,
    TimestampUTC,
}
