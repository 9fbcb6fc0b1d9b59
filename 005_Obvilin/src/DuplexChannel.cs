using System;

internal sealed class DuplexChannel : DisposableBase
{
	private readonly SendChannel sender;
	private readonly ReceiveChannel receiver;
	private int receivedCount;
	private readonly Action<byte[], DuplexChannel> receiveFunc;

	public DuplexChannel(string name, bool isPrimary, Action<byte[], DuplexChannel> receiveFunc)
	{
		this.receiveFunc = receiveFunc;

		// The send and receive suffixes swap with isPrimary, so one primary and one non-primary
		// peer connect each sender to the other's receiver.
		this.sender = new SendChannel(name + (isPrimary ? StringTable.GetPropertyName(-1584559113) : StringTable.GetPropertyName(-1584559108)), isPrimary);
		this.receiver = new ReceiveChannel(name + (isPrimary ? StringTable.GetPropertyName(-1584559108) : StringTable.GetPropertyName(-1584559113)), isPrimary, this.OnReceived);
	}

	public int GetReceivedCount()
	{
		return this.receivedCount;
	}

	protected override void DisposeManaged()
	{
		base.DisposeManaged();

		// The receiver is disposed before the sender so no new incoming data is handled while
		// sending shuts down.
		this.receiver.Dispose();
		this.sender.Dispose();
	}

	public void Send(byte[] packetsToSendSerialized)
	{
		lock (this.SyncRoot)
		{
			// Sends after disposal are dropped without error.
			if (this.IsDisposed())
				return;

			this.sender.QueuePacket(packetsToSendSerialized);
		}
	}

	private void OnReceived(byte[] packetsReceivedSerialized)
	{
		// Counted before the disposal check, so packets arriving after disposal are still counted.
		_ = System.Threading.Interlocked.Increment(ref this.receivedCount);

		lock (this.SyncRoot)
		{
			if (this.IsDisposed())
				return;
		}

		// The callback runs outside the lock so a handler that calls Send does not hold syncRoot
		// across user code.
		this.receiveFunc(packetsReceivedSerialized, this);
	}
}
