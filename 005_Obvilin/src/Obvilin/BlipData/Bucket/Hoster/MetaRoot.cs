using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.Bucket.Hoster
{
    ///<summary>Node holding meta data for higher level objects</summary>
    public class MetaRoot : IBlipDataGroup
    {
        ///<summary>Account id this bucket belongs to, null if datashard</summary>
        public BlipHostedValue<Guid?> AccountID { get; }
        IEnumerable<string> IBlipDataGroup.__n1dc3efbfa278faa09a73df68()
        {
            // Keep this name equal to nameof(MetaRoot.AccountID), which the dispatcher matches
            // against.
            yield return ("AccountID");
        }
        IEnumerable<string> IBlipDataGroup.__n6147b746d11eb4b2c5105366()
        {
            yield return ("AccountID");
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.__ne9715498a7b4160fc634457c()
        {
            // No child groups, consistent with the dispatcher's empty enumeration.
            return System.Array.Empty<IBlipDataGroup>();
        }
        IEnumerable<Type> IBlipDataGroup.__ncabbbc41b8cc056239026c1d()
        {
            // Unlike BlocksRoot, this lists no types, because the only property holds a plain
            // value and not a collection.
            return System.Array.Empty<Type>();
        }
        IBlipDataGroup IBlipDataGroup.__n05d4a86eda600564a100ec52()
        {
            // A fresh node with no value carried over; AccountID is read-only, so nothing is
            // copied.
            return new MetaRoot();
        }
        bool IBlipDataGroup.__n6b7886a3dc098abe103c1de2()
        {
            return false;
        }
        ///<summary>Provides dispatching methods for the visitor pattern</summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => MetaRootVisitorDispatcher.VisitorDispatcher;
    }
}
