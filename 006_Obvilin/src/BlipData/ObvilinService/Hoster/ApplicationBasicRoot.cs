/*
 * Exposes the application's basic details as one flat, root-level group: version, architecture,
 * application identifier, and a string-keyed collection of initialization errors. Through
 * IHasGroupPath the group names its members, reports no subgroups, lists one related shape type,
 * builds a blank copy through CreateClean, and is allowed during setup. Visitor dispatch goes to a
 * shared static dispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.ScheduleData;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Sys = System;
#pragma warning disable CS1591

namespace Obvilin.BlipData.ObvilinService.Hoster
{
	public class ApplicationBasicRoot : IHasGroupPath
	{
		public BlipHostedValue<string> Version { get; }
		public BlipHostedValue<string> Architecture { get; }
		public BlipHostedValue<string> ApplicationID { get; }
		public BlipHostedKeyedCollection<Obvilin.BlipData.Common.InitializationError, string> InitializationErrors { get; }

		GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Empty;

		/// <summary>
		/// Both name lists yield the same four strings in the same order, each equal to a public
		/// property name, so renaming or adding a property means editing both.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "Version";
			yield return "Architecture";
			yield return "ApplicationID";
			yield return "InitializationErrors";
		}
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "Version";
			yield return "Architecture";
			yield return "ApplicationID";
			yield return "InitializationErrors";
		}
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}
		IEnumerable<Sys.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(Obvilin.BlipData.Common.InitializationError);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new ApplicationBasicRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup => true;

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ApplicationBasicRootVisitorDispatcher.VisitorDispatcher;
	}
}
