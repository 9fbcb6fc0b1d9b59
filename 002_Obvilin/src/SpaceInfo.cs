/*
 * A message carrying one integer, Space, which MsgPack serializes as member key 0.
 */
using MsgPack.Serialization;

public sealed class SpaceInfo : MessageBase
{
    private int space;

    public SpaceInfo()
    {
    }

    [MessagePackMember(0)]
    public int Space
    {
        get { return space; }
        set { space = value; }
    }
}
