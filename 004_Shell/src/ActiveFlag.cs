/*
 * A message carrying one boolean, which MessagePack writes as a one-element array.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class ActiveFlag : MessageBase2
{
    public ActiveFlag(Boolean isActive)
    {
        IsActive = isActive;
    }

    [Key(0)]
    public Boolean IsActive
    {
        get;
    }
}
