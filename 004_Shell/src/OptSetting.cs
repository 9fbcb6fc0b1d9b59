/// <summary>
/// An account IP list's opt setting on this service: the account's default, opted in, or opted out
/// (IpListEditorPanel sends it as null, true or false).
/// </summary>
public enum OptSetting
{
    Default,
    OptIn,
    OptOut,
}
