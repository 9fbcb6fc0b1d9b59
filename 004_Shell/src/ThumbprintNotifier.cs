/*
 * Thread-safe set of strings: writers swap in a new immutable set under a lock, readers check
 * membership without locking.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Immutable;
using System.Threading;

internal sealed class ThumbprintNotifier
{
	private ImmutableHashSet<string> sapStateValue = ImmutableHashSet<string>.Empty;

	private readonly object sapLockFree = new object();

	public void Add( string sapString )
	{
		lock ( sapLockFree )
			sapStateValue = sapStateValue.Add( sapString );
	}

	public bool Contains2( string sapString )
	{
		// Volatile.Read returns the latest published set.
		return Volatile.Read( ref sapStateValue ).Contains( sapString );
	}
}
