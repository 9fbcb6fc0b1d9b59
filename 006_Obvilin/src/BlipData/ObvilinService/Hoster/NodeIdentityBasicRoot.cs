/*
 * Describes a leaf group of hosted node-identity values: an optional node ID, identity
 * certificates, an optional environment ID and an update channel string. All four are reported as
 * both sub-items and properties, with no child groups or related shapes. Unlike the other two
 * roots, this group is marked as allowed during setup.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class NodeIdentityBasicRoot : IHasGroupPath
    	{
    		public BlipHostedValue<Guid?> NodeID { get; }
    		public BlipHostedValue<IdentityCertificates> IdentityCertificates { get; }
    		public BlipHostedValue<Guid?> EnvironmentID { get; }
    		public BlipHostedValue<string> UpdateChannel { get; }
    		GroupPath IHasGroupPath.GroupPath { get; }
    		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
    		{
    			yield return "NodeID"; //NodeID
    			yield return "IdentityCertificates"; //IdentityCertificates
    			yield return "EnvironmentID"; //EnvironmentID
    			yield return "UpdateChannel"; //UpdateChannel
    		}
    	
    		IEnumerable<string> IHasGroupPath.EnumerateProperties()
    		{
    			yield return "NodeID"; //NodeID
    			yield return "IdentityCertificates"; //IdentityCertificates
    			yield return "EnvironmentID"; //EnvironmentID
    			yield return "UpdateChannel"; //UpdateChannel
    		}
    	
    		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
    		{
    			return Array.Empty<IHasGroupPath>();
    		}
    	
    		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
    		{
    			return Array.Empty<Type>();
    		}
    	
    		IHasGroupPath IHasGroupPath.CreateClean()
    		{
    			return new NodeIdentityBasicRoot();
    		}
    	
    		/// <summary>
    		/// True here, so this group may be used during setup, while ConfigurationRoot and
    		/// NodeEnvironmentBasicRoot both return false.
    		/// </summary>
    		bool IHasGroupPath.AllowedDuringSetup => true;
    		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
