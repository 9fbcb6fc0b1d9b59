/*
 * Immutable MessagePack record holding eight byte arrays. Each array is written under the integer
 * key that matches its position, 0 through 7. The class only stores and returns them and never
 * checks their lengths or contents.
 */
using System.Security.Cryptography;
using MessagePack;

[MessagePackObject(false)]
public sealed class KeyBundle2
{
    private readonly byte[] segment0;
    private readonly byte[] segment1;
    private readonly byte[] segment2;
    private readonly byte[] segment3;
    private readonly byte[] segment4;
    private readonly byte[] segment5;
    private readonly byte[] segment6;
    private readonly byte[] segment7;

    /// <summary>
    /// Arguments are kept by reference in the same order as the keys, so a caller that changes an
    /// array after construction also changes what is serialized; null arrays are accepted as they
    /// are.
    /// </summary>
    public KeyBundle2(byte[] segment0, byte[] segment1, byte[] segment2, byte[] segment3, byte[] segment4, byte[] segment5, byte[] segment6, byte[] segment7)
    {
        this.segment0 = segment0;
        this.segment1 = segment1;
        this.segment2 = segment2;
        this.segment3 = segment3;
        this.segment4 = segment4;
        this.segment5 = segment5;
        this.segment6 = segment6;
        this.segment7 = segment7;
    }

    /// <summary>
    /// Keys are positions in the array-based format, so renumbering or reordering these properties
    /// changes the wire layout that data already written depends on.
    /// </summary>
    [MessagePack.Key((byte)0)]
    public byte[] Segment0
    {
        get
        {
            return this.segment0;
        }
    }

    [MessagePack.Key((byte)1)]
    public byte[] Segment1
    {
        get
        {
            return this.segment1;
        }
    }

    [MessagePack.Key((byte)2)]
    public byte[] Segment2
    {
        get
        {
            return this.segment2;
        }
    }

    [MessagePack.Key((byte)3)]
    public byte[] Segment3
    {
        get
        {
            return this.segment3;
        }
    }

    [MessagePack.Key((byte)4)]
    public byte[] Segment4
    {
        get
        {
            return this.segment4;
        }
    }

    [MessagePack.Key((byte)5)]
    public byte[] Segment5
    {
        get
        {
            return this.segment5;
        }
    }

    [MessagePack.Key((byte)6)]
    public byte[] Segment6
    {
        get
        {
            return this.segment6;
        }
    }

    [MessagePack.Key((byte)7)]
    public byte[] Segment7
    {
        get
        {
            return this.segment7;
        }
    }
}
