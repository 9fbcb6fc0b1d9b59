/*
 * Keeps a set of disposables that are disposed together when the scope closes, guarded by one lock
 * and an isClosed flag shared with CloseWith. The three static singletons have non-Object kinds
 * and never store items. For the Unobserver one, each external add runs the action set by
 * SetImmediateAction instead. Once a scope is closed, any item added to it is disposed at once.
 */
using System;
using System.Reactive.Disposables;

[Level(1)]
[ByteTag(0)]
public sealed partial class LifetimeScope : IDisposable
{
	public LifetimeScope()
		: this(kind: LifetimeKind.Object)
	{
		createdAt = DateTime.UtcNow;
	}

	private DateTime createdAt;

	protected LifetimeScope(LifetimeKind kind)
	{
		this.kind = kind;
	}

	/// <summary>
	/// Singletons keep createdAt at its default value, so GetCreatedAt returns null for them.
	/// </summary>
	private static readonly LifetimeScope immediate = new LifetimeScope(kind: LifetimeKind.Unobserver);
	private static readonly LifetimeScope deferred = new LifetimeScope(kind: LifetimeKind.Disposed);
	private static readonly LifetimeScope empty = new LifetimeScope(kind: LifetimeKind.Instant);

	private bool isClosed;
	private DateTime disposedAt = DateTime.MaxValue;

	private readonly LifetimeKind kind;

	[ByteTag(2)]
	private static Action immediateAction = null;

	private readonly object syncRoot = new object();
	private readonly CompositeDisposable disposables = new CompositeDisposable();

	protected enum LifetimeKind : byte
	{
		Object = 0,
		Unobserver = 1,
		Disposed = 2,
		Instant = 3
	}

	public static LifetimeScope GetImmediate()
		=> immediate;

	public static LifetimeScope GetDeferred()
		=> deferred;

	public static LifetimeScope GetEmpty()
		=> empty;

	internal static void SetImmediateAction(Action action)
		=> immediateAction = action;

	public void AddAction(Action action)
		=> AddDisposable(Disposable.Create(action));

	public LifetimeScope CreateChild()
	{
		var child = new LifetimeScope();
		// Passing isInternal means registering a child never fires the Unobserver callback.
		AddDisposable((IDisposable)child, isInternal: true);
		return child;
	}

	private void AddDisposable(IDisposable disposable, bool isInternal)
	{
		if (IsNotImmediate())
		{
			if (!isInternal && kind == LifetimeKind.Unobserver)
				immediateAction?.Invoke();

			return;
		}

		if (IsInstant())
			disposable.Dispose();

		// The isClosed check and the Add share the lock, so nothing can be stored after Dispose or
		// CloseWith has emptied the set. A late item falls through and is disposed outside the
		// lock.
		lock (syncRoot)
		{
			if (!isClosed)
			{
				disposables.Add(disposable);
				return;
			}
		}

		disposable.Dispose();
	}

	public void AddDisposable(IDisposable disposable)
		=> AddDisposable(disposable, isInternal: false);

	public DateTime? GetCreatedAt()
		=> IsNotImmediate() || IsInstant() ? (DateTime?)null : createdAt;

	/// <summary>
	/// A closed scope reports when it closed. An Instant scope reports MinValue as already
	/// finished, and an open scope returns null.
	/// </summary>
	public DateTime? GetDisposedAt()
	{
		if (isClosed)
			return disposedAt;

		if (IsInstant())
			return DateTime.MinValue;

		return null;
	}

	private bool IsInstant()
	// "Instant" disposables are regarded as finalized at creation time.
		=> kind == LifetimeKind.Instant;

	public bool IsClosed()
		=> IsInstant() || isClosed;

	public bool IsNotImmediate()
		=> kind != LifetimeKind.Object;

	public bool IsDeferred()
		=> kind == LifetimeKind.Disposed;

	public void Dispose()
	{
		if (kind == LifetimeKind.Instant)
			return;

		// Instant has already returned, so this rejects only the Unobserver and Disposed
		// singletons.
		if (kind != LifetimeKind.Object)
			throw new InvalidOperationException(StringTable.GetPropertyName(-1584608609)); // no sense in disposing singletons

		if (isClosed) // already disposed
			return;

		lock (syncRoot)
		{
			isClosed = true;
			disposedAt = DateTime.UtcNow;
			disposables.Dispose();
		}
	}
}
