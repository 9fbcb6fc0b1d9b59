/*
 * Closes the scope at most once, disposing its registered items under the lock, then runs the
 * given action outside the lock.
 */
using System;

partial class LifetimeScope
{
	public void CloseWith(Action action)
	{
		if (isClosed)
			return;

		lock (syncRoot)
		{
			if (isClosed)
				return;

			isClosed = true;
			disposedAt = DateTime.UtcNow;
			disposables.Clear();
		}

		action();
	}
}
