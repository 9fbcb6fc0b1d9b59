/*
 * Hosts a delegate call inside whichever AppDomain creates this object.
 */
using System;

namespace Obvilin.Client.Core
{
    public class RemoteSandbox<TIn, TOut> : MarshalByRefObject
    {
        /* This method runs in Obvilin's external AppDomain */
        public TOut Execute(TIn input, Func<TIn, TOut> method)
        {
            return method(input);
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting proxy an unlimited lease, so it is not collected
            // between calls.
            return null;
        }
    }
}
