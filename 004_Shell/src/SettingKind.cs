/// <summary>
/// The stored type of a simple setting.
/// </summary>
public enum SettingKind
{
    String,
    Boolean,
    StringSet,
    ByteArray,
    Timestamp,
}
