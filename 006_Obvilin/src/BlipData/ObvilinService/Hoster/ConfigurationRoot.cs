/*
 * Describes a configuration group in a tree of hosted data. It holds no properties of its own and
 * exposes two child groups, Settings and Requirements, both by name and as objects. It reports
 * that it is not allowed during setup.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class ConfigurationRoot : IHasGroupPath
    	{
    		public SettingsConfigurationRoot Settings { get; }
    		public RequirementsConfigurationRoot Requirements { get; }
    		GroupPath IHasGroupPath.GroupPath { get; }
    		/// <summary>
    		/// Names are yielded in the same order as the objects in EnumerateSubGroups, so a name
    		/// and its group are paired by position.
    		/// </summary>
    		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
    		{
    			yield return "Settings"; //Settings
    			yield return "Requirements"; //Requirements
    		}
    	
    		IEnumerable<string> IHasGroupPath.EnumerateProperties()
    		{
    			return Array.Empty<string>();
    		}
    	
    		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
    		{
    			yield return Settings; //Settings
    			yield return Requirements; //Requirements
    		}
    	
    		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
    		{
    			return Array.Empty<Type>();
    		}
    	
    		IHasGroupPath IHasGroupPath.CreateClean()
    		{
    			return new ConfigurationRoot();
    		}
    	
    		bool IHasGroupPath.AllowedDuringSetup => false;
    		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ConfigurationRootVisitorDispatcher.VisitorDispatcher;
    }
}
