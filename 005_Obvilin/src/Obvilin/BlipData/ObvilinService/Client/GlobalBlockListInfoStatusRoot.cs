/*
 * Describes a status group that holds a single collection of global block list candidates keyed by
 * Guid, and reports that collection both as a property name and as a list whose item type is
 * GlobalBlockListCandidate. It has no nested groups. Its shared static dispatcher, reached through
 * VisitorDispatcher, answers sub-group requests with null or an empty sequence.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class GlobalBlockListInfoStatusRoot : IBlipDataGroup, IBlipRootGroup
    {
        public BlipClientKeyedCollection<GlobalBlockListCandidate, Guid> GlobalBlockListCandidates { get; }
        
        IEnumerable<string> IBlipDataGroup.PropNames() => new []
        {
            "GlobalBlockListCandidates", 
        };
        
        IEnumerable<string> IBlipDataGroup.ListNames() => new []
        {
            "GlobalBlockListCandidates", 
        };
        
        IEnumerable<IBlipDataGroup> IBlipDataGroup.Groups() { return Array.Empty<IBlipDataGroup>(); }
        
        /// <summary>
        /// The single item type here pairs with the single list name above.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.ListItemTypes() => new []
        {
            typeof(GlobalBlockListCandidate), 
        };
        
        IBlipDataGroup IBlipDataGroup.CreateNullInstanceForCompare() => new GlobalBlockListInfoStatusRoot();
        
        bool IBlipDataGroup.SupportsCustomVisitorDispatcher => false;
        
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
    
    internal class GlobalBlockListInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public GlobalBlockListInfoStatusRootVisitorDispatcher() { }
        
        public static GlobalBlockListInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GlobalBlockListInfoStatusRootVisitorDispatcher();
        
        /// <summary>
        /// Every lookup returns null, whatever the group name.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }
        
        /// <summary>
        /// Yields an empty sequence.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }
    }
}
