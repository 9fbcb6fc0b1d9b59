/*
 * Calls a supplied function on an argument; the null lifetime disables remoting lease expiry.
 */
using System;

public sealed class RemoteInvoker<T0, T1> : MarshalByRefObject
{
	public RemoteInvoker() { }
	public T1 Apply(T0 p, Func<T0, T1> action) { return action(p); }
	public override Object InitializeLifetimeService() { return null; }
}
