/*
 * Describes a leaf group of hosted node-environment values: connected tags keyed by Guid, an
 * optional license group ID, a name string and an optional loopback flag. Each of the four members
 * is reported both as a sub-item and as a property. No child groups are exposed, and ConnectedTag
 * is reported as a related shape for the collection's items.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class NodeEnvironmentBasicRoot : IHasGroupPath
    	{
    		public BlipHostedKeyedCollection<ConnectedTag, Guid> ConnectedTags { get; }
    		public BlipHostedValue<Guid?> LicenseGroupID { get; }
    		public BlipHostedValue<string> EffectiveAccountWideName { get; }
    		public BlipHostedValue<bool?> DisableLoopbackConnectionWhenAccountAssociated { get; }
    		GroupPath IHasGroupPath.GroupPath { get; }
    		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
    		{
    			yield return "ConnectedTags"; //ConnectedTags
    			yield return "LicenseGroupID"; //LicenseGroupID
    			yield return "EffectiveAccountWideName"; //EffectiveAccountWideName
    			yield return "DisableLoopbackConnectionWhenAccountAssociated"; //DisableLoopbackConnectionWhenAccountAssociated
    		}
    	
    		/// <summary>
    		/// Matches EnumerateSubItems name for name and in the same order, since every member
    		/// here is a hosted value rather than a child group.
    		/// </summary>
    		IEnumerable<string> IHasGroupPath.EnumerateProperties()
    		{
    			yield return "ConnectedTags"; //ConnectedTags
    			yield return "LicenseGroupID"; //LicenseGroupID
    			yield return "EffectiveAccountWideName"; //EffectiveAccountWideName
    			yield return "DisableLoopbackConnectionWhenAccountAssociated"; //DisableLoopbackConnectionWhenAccountAssociated
    		}
    	
    		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
    		{
    			return Array.Empty<IHasGroupPath>();
    		}
    	
    		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
    		{
    			// Only the keyed collection has an item type, so ConnectedTag is the single
    			// related shape reported.
    			yield return typeof(ConnectedTag); //ConnectedTags
    		}
    	
    		IHasGroupPath IHasGroupPath.CreateClean()
    		{
    			return new NodeEnvironmentBasicRoot();
    		}
    	
    		bool IHasGroupPath.AllowedDuringSetup => false;
    		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
