/*
 * Reads length-prefixed messages from a memory-mapped channel on its own thread, which the
 * constructor starts. The thread passes each non-empty payload to the optional callback. Each pass
 * compares the writer's count at offset 0 with the reader's own count and reads one message if it
 * is behind. After a message, the loop runs up to 1000 more passes without waiting, then blocks on
 * Signal. A zero length moves the reader to the next numbered file. Disposal sets Signal so that a
 * waiting loop wakes and exits.
 */
#nullable enable
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

sealed class SharedMemoryReader : SharedMemoryChannelBase
{
	/// <summary>
	/// Number of messages consumed so far, including rollover markers.
	/// </summary>
	int m_last_read_gc_num;
	int m_file_number;
	readonly Action<byte[]>? MsgReceived;

	public SharedMemoryReader(
		string name,
		bool isDownReady,
		Action<byte[]>? msgReceived)
		: base(name, isDownReady)
	{
		MsgReceived = msgReceived;
		new Thread(ReadMessagesLoop).Start();
	}

	private void ReadMessagesLoop()
	{
		int delay = 0;
		while (true)
		{
			if (GetWrittenCount() is not int written)
				return;

			if (written > m_last_read_gc_num)
			{
				Thread.MemoryBarrier();
				if (ReadDynamicMsg() is not byte[] msg)
					return;

				if (msg.Length != 0 && MsgReceived is not null)
					MsgReceived(msg);
				delay = 1000;
			}

			if (delay == 0)
			{
				Signal.WaitOne();
				if (IsDisposed())
					return;
			}
			else
			{
				Thread.MemoryBarrier();
				--delay;
			}
		}
	}

	private unsafe int? GetWrittenCount()
	{
		lock (SyncRoot)
			lock (MappedView.SyncRoot)
				if (IsDisposed() || MappedView.IsDisposed())
					return null;
				else
					return *(int*)MappedView.Ptr;
	}

	private unsafe byte[]? ReadDynamicMsg()
	{
		// The count goes up before reading, so a zero-length rollover marker counts as one
		// message.
		++m_last_read_gc_num;
		lock (SyncRoot)
		{
			if (IsDisposed())
				return null;

			lock (MappedView.SyncRoot)
			{
				if (MappedView.IsDisposed())
					return null;

				byte* ptr = MappedView.Ptr + ReadIndex;
				int len = *(int*)ptr;
				// ReadIndex moves past the length field here and past the payload below.
				ReadIndex += ReadMarker;
				ptr += ReadMarker;

				if (len == 0)
				{
					MappedView.GetDownMemoryAccessor().Write(4L, true);
					MappedView.Dispose();

					string file_name = ChannelName + StringTable.Lookup(-274384676)
						+ (++m_file_number).ToString();
					MappedView = new MappedFileAccessor(MemoryMappedFile.OpenExisting(file_name));

					ReadIndex = WriteMarker;
					return new byte[0];
				}

				ReadIndex += len;

				byte[] ret = new byte[len];
				Marshal.Copy((IntPtr)ptr, ret, 0, ret.Length);
				return ret;
			}
		}
	}

	protected override void DisposeManaged()
	{
		Signal.Set();
		base.DisposeManaged();
	}
}
