using System;

/// <summary>
/// Base of the root set's byte streams (ByteBufferStream) and what FrameReader reads from; the
/// same members as System.IO.Stream, but Seek takes the origin as an int (0 begin, 1 current,
/// 2 end).
/// </summary>
internal abstract class StreamBase : IDisposable
{
    public abstract bool CanRead { get; }

    public abstract bool CanSeek { get; }

    public abstract bool CanWrite { get; }

    public abstract long Length { get; }

    public abstract long Position { get; set; }

    public abstract void Flush();

    public abstract int Read(byte[] buffer, int offset, int count);

    /// <summary>
    /// Returns -1 at the end of the stream.
    /// </summary>
    public virtual int ReadByte()
    {
        byte[] one = new byte[1];
        return Read(one, 0, 1) == 0 ? -1 : one[0];
    }

    public abstract long Seek(long offset, int seekOrigin);

    public abstract void SetLength(long value);

    public abstract void Write(byte[] buffer, int offset, int count);

    public virtual void WriteByte(byte value)
    {
        Write(new byte[] { value }, 0, 1);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
