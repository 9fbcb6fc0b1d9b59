/*
 * Buffers forwarded log items in an unbounded channel through Enqueue and exposes a subject to
 * subscribers as a read-only observable. The constructor starts SyncOfSubjectLog and keeps the
 * resulting task, so the background work runs for the stream's lifetime.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Obvilin.Service.Shared;

public sealed partial class BlipLogStream
{
	private readonly System.Threading.Channels.Channel<BlipForwardedLog> _item =
		System.Threading.Channels.Channel.CreateUnbounded<BlipForwardedLog>();

	private readonly Subject<BlipForwardedLog> _blipForwardedLogSubject =
		new Subject<BlipForwardedLog>();

	private readonly IObservable<BlipForwardedLog> _sharedBlipForwardedLog;
	private readonly Task _blipForwardedLogTask;

	public BlipLogStream()
	{
		// AsObservable hides the Subject, so subscribers cannot push values or complete it
		// themselves.
		this._sharedBlipForwardedLog = this._blipForwardedLogSubject.AsObservable();
		this._blipForwardedLogTask = this.SyncOfSubjectLog();
	}

	public void Enqueue(BlipForwardedLog value)
	{
		// TryWrite on an unbounded channel fails only once the writer is completed; the result is
		// ignored, so such a write is dropped silently.
		this._item.Writer.TryWrite(value);
	}

	public IObservable<BlipForwardedLog> GetObservable()
	{
		return this._sharedBlipForwardedLog;
	}
}
