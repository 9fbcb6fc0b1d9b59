/*
 * Immutable MessagePack message that pairs an enabled flag with a permission kind, written at keys
 * 0 and 1 in constructor order.
 */
#nullable enable
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class FlagRecord : MessageBase2
{
    // Fields
    private readonly bool m_enabled;

    private readonly PermissionKind m_permission;

    // Constructors
    public FlagRecord(bool enabled, PermissionKind permission)
    {
        m_enabled = enabled;
        m_permission = permission;
    }

    [MessagePack.KeyAttribute(0)]
    public bool Enabled => m_enabled;

    [MessagePack.KeyAttribute(1)]
    public PermissionKind Permission => m_permission;
}
