using System;
using System.IO.MemoryMappedFiles;

/// <summary>
/// A view over a whole memory-mapped file.
/// </summary>
internal sealed class MappedBuffer : IDisposable
{
    private readonly MemoryMappedFile file;
    private readonly MemoryMappedViewAccessor accessor;

    public MappedBuffer(MemoryMappedFile file)
    {
        this.file = file;
        accessor = file.CreateViewAccessor();
    }

    public int GetCapacity() => (int)accessor.Capacity;

    public MemoryMappedViewAccessor GetAccessor() => accessor;

    public void Dispose()
    {
        accessor.Dispose();
        file.Dispose();
    }
}

/// <summary>
/// The sending end of a shared-memory channel: each packet is written with its length in front,
/// then the other end is signalled.
/// </summary>
internal sealed class SendChannel : SharedMemoryChannel
{
    public SendChannel(string name, bool create) : base(name, create)
    {
    }

    public void QueuePacket(byte[] packet)
    {
        lock (SyncRoot)
        {
            if (IsDisposed() || packet.Length + sizeof(int) > Capacity)
            {
                return;
            }
            Mapping.GetAccessor().Write(0, packet.Length);
            Mapping.GetAccessor().WriteArray(sizeof(int), packet, 0, packet.Length);
            State = PendingState;
            Signal.Set();
        }
    }
}

/// <summary>
/// The receiving end of a shared-memory channel: a background thread waits for the signal and
/// hands each packet on.
/// </summary>
internal sealed class ReceiveChannel : SharedMemoryChannel
{
    private readonly Action<byte[]> onReceived;

    public ReceiveChannel(string name, bool create, Action<byte[]> onReceived) : base(name, create)
    {
        this.onReceived = onReceived;
        new System.Threading.Thread(Receive) { IsBackground = true }.Start();
    }

    private void Receive()
    {
        while (!IsDisposed())
        {
            if (!Signal.WaitOne(TimeSpan.FromSeconds(1)))
            {
                continue;
            }
            byte[] packet;
            lock (SyncRoot)
            {
                if (IsDisposed())
                {
                    return;
                }
                int length = Mapping.GetAccessor().ReadInt32(0);
                packet = new byte[length];
                Mapping.GetAccessor().ReadArray(sizeof(int), packet, 0, length);
                State = InitialState;
            }
            onReceived(packet);
        }
    }
}
