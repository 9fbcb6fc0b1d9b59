/*
 * Status group holding a single collection of GlobalBlockListCandidate entries keyed by Guid. It
 * has no subgroups and uses that candidate type as its only shape, and property traversal goes
 * through the shared visitor dispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class GlobalBlockListInfoStatusRoot : IBlipDataGroup
    {
        public BlipHostedKeyedCollection<GlobalBlockListCandidate, Guid> GlobalBlockListCandidates { get; }

        /// <summary>
        /// Both name lists report the same single name, which must match the nameof string the
        /// dispatcher compares against.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetSpecificPropertyNames()
        {
            yield return "GlobalBlockListCandidates";
        }

        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return "GlobalBlockListCandidates";
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }

        IEnumerable<Type> IBlipDataGroup.GetShapeTypes()
        {
            yield return typeof(GlobalBlockListCandidate);
        }

        /// <summary>
        /// Returns a new instance, not a copy of this one.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateInstance2()
        {
            return new GlobalBlockListInfoStatusRoot();
        }

        bool IBlipDataGroup.IsHidden()
        {
            return false;
        }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
