/*
 * Models a group of two string-keyed client collections, required and additional capabilities. Its
 * explicit IHasGroupPath members expose its layout so that generic code can list its item and
 * property names, nested groups and collection element types.
 */
#pragma warning disable CS0169, CS0649, IDE1006, IDE0008
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
public class RequirementsConfigurationRoot: IHasGroupPath, IHasValueHolder
{
	public BlipClientKeyedCollection<RequiredCapability, string> RequiredCapabilities {get;}
	public BlipClientKeyedCollection<AdditionalCapability, string> AdditionalCapabilities {get;}
		GroupPath IHasGroupPath.GroupPath {get;}
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "RequiredCapabilities";
			yield return "AdditionalCapabilities";
		}
		
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "RequiredCapabilities";
			yield return "AdditionalCapabilities";
		}
		
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}
		
		/// <summary>
		/// Yields the element type of each collection, in the same order as the names listed above.
		/// </summary>
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(RequiredCapability);
			yield return typeof(AdditionalCapability);
		}
		/// <summary>
		/// Builds a new instance through the parameterless constructor, and the next line marks the
		/// group as not allowed during setup.
		/// </summary>
		IHasGroupPath IHasGroupPath.CreateClean() => new RequirementsConfigurationRoot();
		bool IHasGroupPath.AllowedDuringSetup => false;
		public IValueHolder ValueHolder {get;}
			public IBlipDataGroupVisitorDispatcher VisitorDispatcher
			=>RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher;
		}
}
