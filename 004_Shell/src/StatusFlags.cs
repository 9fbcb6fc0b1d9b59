/*
 * MessagePack message deriving from MessageBase2 that carries two booleans and a StatusMode under
 * keys 0 to 2, all set once by the constructor.
 */
using MessagePack;

[MessagePackObject]
public sealed class StatusFlags
    :
        MessageBase2
{
    public StatusFlags(bool isActive, StatusMode mode, bool isVerified)
    {
        IsActive = isActive;
        Mode = mode;
        IsVerified = isVerified;
    }

    [Key(0)]
    public bool IsActive { get; }

    [Key(1)]
    public StatusMode Mode { get; }

    [Key(2)]
    public bool IsVerified { get; }
} // class StatusFlags
