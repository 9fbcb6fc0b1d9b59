/*
 * Mutable MessagePack struct describing a connection by label, enabled flag, timestamp and
 * one-byte code; each Key number fixes that field's position in the serialized array, so
 * renumbering breaks data written earlier.
 */
using MessagePack;

[MessagePackObject]
public struct ConnectionState
{
    [Key(0)]
    public string Label { readonly get => label; set => label = value; }
    [Key(1)]
    public bool IsEnabled { readonly get => isEnabled; set => isEnabled = value; }
    [Key(2)]
    public long Timestamp { readonly get => timestamp; set => timestamp = value; }
    [Key(3)]
    public byte Code { readonly get => code; set => code = value; }

    private string label;

    private bool isEnabled;

    private long timestamp;

    private byte code;

    /// <summary>
    /// The constructor assigns through the property setters; default(ConnectionState) leaves Label
    /// null and every other field zero or false.
    /// </summary>
    public ConnectionState(
        string label,
        bool isEnabled,
        long timestamp,
        byte code)
    {
        Label = label;
        IsEnabled = isEnabled;
        Timestamp = timestamp;
        Code = code;
    }
}
