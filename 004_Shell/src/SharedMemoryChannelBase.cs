#nullable enable
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;

/// <summary>
/// Base of a shared-memory channel's reading end. The channel is a series of numbered mapped files
/// (the channel name, the separator, the file number); each holds at offset 0 the writer's message
/// count, at offset 4 the flag the reader sets when it leaves the file, and from WriteMarker on the
/// messages, each with its length in front (ReadMarker bytes); a zero length ends the file. The
/// writer sets the auto-reset event after each message.
/// </summary>
internal abstract class SharedMemoryChannelBase : DisposableBase
{
	protected readonly string ChannelName;
	/// <summary>
	/// The length in front of each message.
	/// </summary>
	protected readonly int ReadMarker = sizeof(int);
	/// <summary>
	/// Where the first message of a file starts: after the count and the flag.
	/// </summary>
	protected readonly int WriteMarker = 2 * sizeof(int);
	protected readonly EventWaitHandle Signal;
	protected MappedFileAccessor MappedView;
	protected int ReadIndex;

	/// <summary>
	/// With isDownReady the writer has made the first file already and it is opened; otherwise it is
	/// created here for the writer to open.
	/// </summary>
	protected SharedMemoryChannelBase(string name, bool isDownReady)
	{
		ChannelName = name;
		string fileName = name + StringTable.Lookup(-274384676) + 0.ToString();
		MappedView = new MappedFileAccessor(isDownReady
			? MemoryMappedFile.OpenExisting(fileName)
			: MemoryMappedFile.CreateNew(fileName, 65536L, MemoryMappedFileAccess.ReadWrite));
		Signal = new EventWaitHandle(false, EventResetMode.AutoReset, name + StringTable.Lookup(-274384676));
		ReadIndex = WriteMarker;
	}

	/// <summary>
	/// Releases the current file and the event after the base cleanup.
	/// </summary>
	protected override void DisposeManaged()
	{
		base.DisposeManaged();
		MappedView.Dispose();
		Signal.Dispose();
	}
}

/// <summary>
/// One mapped file of a channel: a pointer to its view for reading, and an accessor for writing the
/// reader's flag.
/// </summary>
internal sealed unsafe class MappedFileAccessor : DisposableBase
{
	private readonly MemoryMappedFile file;
	private readonly MemoryMappedViewAccessor accessor;

	public MappedFileAccessor(MemoryMappedFile file)
	{
		this.file = file;
		accessor = file.CreateViewAccessor();
		byte* pointer = null;
		accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
		Ptr = pointer + accessor.PointerOffset;
	}

	public byte* Ptr { get; }

	public MemoryMappedViewAccessor GetDownMemoryAccessor() => accessor;

	protected override void DisposeManaged()
	{
		accessor.SafeMemoryMappedViewHandle.ReleasePointer();
		accessor.Dispose();
		file.Dispose();
	}
}
