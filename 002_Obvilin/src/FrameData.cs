/// <summary>
/// Holds four frame values behind getter and setter pairs, with no validation: SetSequence feeds
/// ReadCount, SetPayload feeds GetHashBytes, SetTimestamp feeds GetTotalLength and SetLength feeds
/// GetLength.
/// </summary>
internal sealed class FrameData : IPayloadInfo
{
    #region Constructors

    public FrameData()
    {
    }

    #endregion


    #region Fields

    private int count;

    private byte[] payload;

    private long totalLength;

    private int length;

    #endregion


    #region Methods

    public int ReadCount()
    {
        return this.count;
    }

    public void SetSequence(int value)
    {
        this.count = value;
    }

    /// <summary>
    /// Returns the very array given to SetPayload, not a copy, so writes through either reference
    /// are shared.
    /// </summary>
    public byte[] GetHashBytes()
    {
        return this.payload;
    }

    public void SetPayload(byte[] value)
    {
        this.payload = value;
    }

    public long GetTotalLength()
    {
        return this.totalLength;
    }

    public void SetTimestamp(long value)
    {
        this.totalLength = value;
    }

    public int GetLength()
    {
        return this.length;
    }

    public void SetLength(int value)
    {
        this.length = value;
    }

    #endregion
}
