/*
 * An in-memory stream that reads and writes at a cursor over a byte array, growing the array on
 * demand when it was created without a caller-supplied buffer. The fields origin, position, length
 * and capacity are all absolute indexes into buffer, while the public Position and Length are
 * measured from origin, so a stream over a slice of an array starts at 0. Writes past the end go
 * through EnsureCapacity and SetCapacity, which reallocate and copy, and any gap left by seeking
 * beyond length is zeroed before it becomes readable. Only the capacity constructor sets
 * expandable, so a stream over a caller's array cannot grow past that array. After Dispose, every
 * member that calls ThrowIfClosed throws.
 */
using System;
using System.IO;

/// <summary>
/// A stream over a byte buffer that can grow when written to.
/// </summary>
internal sealed class ByteBufferStream : StreamBase, IDisposable
{
    private byte[] buffer;
    /// <summary>
    /// Absolute index where the stream's data begins; it is nonzero only for the slice constructor.
    /// </summary>
    private int origin;
    private int position;
    /// <summary>
    /// Absolute index one past the last valid byte, not a count measured from origin.
    /// </summary>
    private int length;
    private int capacity;
    private bool expandable;
    private bool writable;
    private bool isOpen;
    private bool disposed;

    public ByteBufferStream() : this(0)
    {
    }

    public ByteBufferStream(int capacity)
    {
        if (capacity < 0)
        {
            throw new ArgumentOutOfRangeException();
        }

        // Starts with length and position at 0 and expandable set, so the array is replaced as
        // writes exceed it.
        this.buffer = new byte[capacity];
        this.capacity = capacity;
        this.expandable = true;
        this.writable = true;
        this.origin = 0;
        this.isOpen = true;
    }

    public ByteBufferStream(byte[] buffer) : this(buffer, true)
    {
    }

    public ByteBufferStream(byte[] buffer, bool writable)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }

        // Wraps the caller's array without copying, and expandable stays false, so writing past
        // its end throws from SetCapacity.
        this.buffer = buffer;
        this.length = this.capacity = buffer.Length;
        this.writable = writable;
        this.origin = 0;
        this.isOpen = true;
    }

    public ByteBufferStream(byte[] buffer, int index, int count) : this(buffer, index, count, true)
    {
    }

    public ByteBufferStream(byte[] buffer, int index, int count, bool writable)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        // Rejects slices that run off the array; for example, a 10-byte array with index 8 and
        // count 3 fails because only 2 bytes remain.
        if (buffer.Length - index < count)
        {
            throw new ArgumentException();
        }

        this.buffer = buffer;
        // Position and length are set as absolute indexes: index 4 and count 6 give origin 4,
        // position 4 and length 10, so the public Position is 0 and Length is 6.
        this.origin = this.position = index;
        this.length = this.capacity = index + count;
        this.writable = writable;
        this.expandable = false;
        this.isOpen = true;
    }

    public override bool CanRead
    {
        get { return isOpen; }
    }

    public override bool CanSeek
    {
        get { return isOpen; }
    }

    public override bool CanWrite
    {
        // Depends only on the writable flag; Dispose clears it, so a disposed stream reports
        // false.
        get { return writable; }
    }

    protected override void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // The buffer reference is kept, so GetBuffer and ToArray, which do not check isOpen,
            // can still reach the data after disposal.
            if (disposing)
            {
                isOpen = false;
                writable = false;
                expandable = false;
            }
            disposed = true;
        }
    }

    private void ThrowIfClosed()
    {
        if (!isOpen)
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Grows the buffer when the requested size exceeds the capacity.
    /// </summary>
    /// <returns>True if the buffer was reallocated.</returns>
    private bool EnsureCapacity(int value)
    {
        // A negative size here comes from int overflow in a caller's position arithmetic.
        if (value < 0)
        {
            throw new IOException();
        }

        // Growth is at least 256 bytes and at least double the old capacity. For example, capacity
        // 100 and value 150 give 256, while capacity 300 and value 310 give 600. The true result
        // tells callers the array is newly allocated and already zeroed.
        if (value > capacity)
        {
            int newCapacity = value;
            if (newCapacity < 256)
            {
                newCapacity = 256;
            }
            if (newCapacity < capacity * 2)
            {
                newCapacity = capacity * 2;
            }
            SetCapacity(newCapacity);
            return true;
        }

        return false;
    }

    public override void Flush()
    {
    }

    /// <summary>
    /// Returns the whole backing array, including any bytes before origin and any unused capacity
    /// past length.
    /// </summary>
    internal byte[] GetBuffer()
    {
        return buffer;
    }

    /// <summary>
    /// Both bounds are absolute indexes into GetBuffer's array, not offsets from origin.
    /// </summary>
    internal void GetBounds(out int start, out int end)
    {
        ThrowIfClosed();
        start = origin;
        end = length;
    }

    internal int GetPosition()
    {
        ThrowIfClosed();
        return position;
    }

    public int Skip(int count)
    {
        ThrowIfClosed();
        // The result is clamped to the range from zero to the bytes remaining. A negative count,
        // or a position already past length, skips nothing.
        int skipped = length - position;
        if (skipped > count)
        {
            skipped = count;
        }
        if (skipped < 0)
        {
            skipped = 0;
        }
        position += skipped;
        return skipped;
    }

    public int GetRemainingCapacity()
    {
        ThrowIfClosed();
        // Measures from origin to the end of the array, regardless of how many bytes are already
        // used.
        return capacity - origin;
    }

    public void SetCapacity(int value)
    {
        ThrowIfClosed();
        if (value == capacity)
        {
            return;
        }
        if (!expandable)
        {
            throw new Exception();
        }
        if (value < length)
        {
            throw new ArgumentOutOfRangeException();
        }

        // Copies from index 0 rather than from origin, so bytes before origin move with the data.
        // A capacity of 0 leaves buffer null.
        if (value > 0)
        {
            byte[] newBuffer = new byte[value];
            if (length > 0)
            {
                Buffer.BlockCopy(buffer, 0, newBuffer, 0, length);
            }
            buffer = newBuffer;
        }
        else
        {
            buffer = null;
        }
        capacity = value;
    }

    public override long Length
    {
        get
        {
            ThrowIfClosed();
            // Length is reported relative to origin, so a slice reports only its own bytes.
            return length - origin;
        }
    }

    public override long Position
    {
        get
        {
            ThrowIfClosed();
            return position - origin;
        }
        set
        {
            ThrowIfClosed();
            if (value < 0L || value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Position may be set past length; a later write zero-fills the gap, and reads return
            // nothing until then.
            position = origin + (int)value;
        }
    }

    public override int Read(byte[] destination, int offset, int count)
    {
        ThrowIfClosed();
        if (destination == null)
        {
            throw new ArgumentNullException();
        }
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (destination.Length - offset < count)
        {
            throw new ArgumentException();
        }

        // When position is at or beyond length, available is zero or negative and the read returns
        // 0 to signal end of stream.
        int available = length - position;
        if (available > count)
        {
            available = count;
        }
        if (available <= 0)
        {
            return 0;
        }

        // Copies of 8 bytes or fewer are done byte by byte. Larger copies use Buffer.BlockCopy.
        if (available <= 8)
        {
            for (int i = available - 1; i >= 0; i--)
            {
                destination[offset + i] = buffer[position + i];
            }
        }
        else
        {
            Buffer.BlockCopy(buffer, position, destination, offset, available);
        }

        position += available;
        return available;
    }

    public override int ReadByte()
    {
        ThrowIfClosed();
        if (position >= length)
        {
            return -1;
        }
        return buffer[position++];
    }

    public override long Seek(long offset, int seekOrigin)
    {
        ThrowIfClosed();
        if (offset > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException();
        }

        // The origin codes are 0 for the start of the data, 1 for the current position and 2 for
        // length. Each case refuses a target before origin.
        switch (seekOrigin)
        {
            case 0:
                if (offset < 0L)
                {
                    throw new IOException();
                }
                position = origin + (int)offset;
                break;
            case 1:
                if (offset + position < origin)
                {
                    throw new IOException();
                }
                position += (int)offset;
                break;
            case 2:
                if (length + offset < origin)
                {
                    throw new IOException();
                }
                position = length + (int)offset;
                break;
            default:
                throw new ArgumentException();
        }

        // Returns the absolute index, which includes origin, unlike the Position getter.
        return position;
    }

    public override void SetLength(long value)
    {
        if (!writable)
        {
            throw new Exception();
        }
        if (value > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException();
        }
        // The upper bound keeps origin + value from overflowing int.
        if (value < 0L || value > int.MaxValue - origin)
        {
            throw new ArgumentOutOfRangeException();
        }

        int newLength = origin + (int)value;
        // When the array was not reallocated, the bytes between the old and new length may hold
        // stale data from earlier writes, so they are zeroed. A fresh array is already zero.
        if (!EnsureCapacity(newLength) && newLength > length)
        {
            Array.Clear(buffer, length, newLength - length);
        }
        length = newLength;
        // Shrinking pulls the cursor back to the new end.
        if (position > newLength)
        {
            position = newLength;
        }
    }

    public byte[] ToArray()
    {
        // Copies only the bytes between origin and length.
        byte[] copy = new byte[length - origin];
        Buffer.BlockCopy(buffer, origin, copy, 0, length - origin);
        return copy;
    }

    public override void Write(byte[] source, int offset, int count)
    {
        ThrowIfClosed();
        if (!writable)
        {
            throw new Exception();
        }
        if (source == null)
        {
            throw new ArgumentNullException();
        }
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (source.Length - offset < count)
        {
            throw new ArgumentException();
        }

        int end = position + count;
        // A negative end means position + count overflowed int.
        if (end < 0)
        {
            throw new IOException();
        }

        if (end > length)
        {
            // A gap exists when position was moved past length. For example, length 10, position
            // 15 and count 3 give end 18, and bytes 10 to 17 are cleared before 15 to 17 are
            // overwritten. A new array from EnsureCapacity needs no clearing.
            bool mustClear = position > length;
            if (end > capacity && EnsureCapacity(end))
            {
                mustClear = false;
            }
            if (mustClear)
            {
                Array.Clear(buffer, length, end - length);
            }
            length = end;
        }

        if (count <= 8)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                buffer[position + i] = source[offset + i];
            }
        }
        else
        {
            Buffer.BlockCopy(source, offset, buffer, position, count);
        }

        position = end;
    }

    public override void WriteByte(byte value)
    {
        ThrowIfClosed();
        if (!writable)
        {
            throw new Exception();
        }

        if (position >= length)
        {
            // Same gap rule as Write. For example, length 5 and position 7 clear bytes 5 and 6
            // before byte 7 is stored.
            int newLength = position + 1;
            bool mustClear = position > length;
            if (newLength >= capacity && EnsureCapacity(newLength))
            {
                mustClear = false;
            }
            if (mustClear)
            {
                Array.Clear(buffer, length, position - length);
            }
            length = newLength;
        }

        buffer[position++] = value;
    }

    public void WriteTo(Stream stream)
    {
        ThrowIfClosed();
        if (stream == null)
        {
            throw new ArgumentNullException();
        }
        // Writes only the bytes from origin up to length, not the whole backing array.
        stream.Write(buffer, origin, length - origin);
    }

    internal int ReadBigEndianInt32()
    {
        ThrowIfClosed();
        // The position advances before the bounds check. If fewer than 4 bytes remain, it is left
        // at length, so the partial bytes are consumed when the exception is thrown.
        int end = position += 4;
        if (end > length)
        {
            position = length;
            throw new Exception();
        }
        // Plain big endian, high byte first: for bytes 01 02 03 04 the result is 0x01020304.
        return buffer[end - 4] << 24 | buffer[end - 3] << 16 | buffer[end - 2] << 8 | buffer[end - 1];
    }
}
