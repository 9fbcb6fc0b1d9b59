/*
 * Describes a root data group that holds no values of its own and only joins four sub-groups:
 * Basic, Configuration, Status and Text. Root reports their names and instances through
 * IBlipDataGroup. A shared RootVisitorDispatcher lets callers find or walk those sub-groups,
 * pairing each with its own dispatcher so traversal can continue one level down.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared.BlipData.Structures;
using Obvilin.Service.Shared.BlipData.Structures.Basic;
using Obvilin.Service.Shared.BlipData.Structures.Configuration;
using Obvilin.Service.Shared.BlipData.Structures.Status;
using Obvilin.Service.Shared.BlipData.Structures.Text;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
	public class Root : IBlipDataGroup
	{
		#region Groups

		public BasicRoot Basic { get; }

		public ConfigurationRoot Configuration { get; }

		public StatusRoot Status { get; }

		public TextRoot Text { get; }

		#endregion

		/// <summary>
		/// Names come out in the same order as GetSubGroups and EnumerateSubGroups yield their
		/// groups; keep all three in step when adding a group.
		/// </summary>
		IEnumerable<string> IBlipDataGroup.GetOwnProperties()
		{
			yield return "Basic";
			yield return "Configuration";
			yield return "Status";
			yield return "Text";
		}

		/// <summary>
		/// Root's data lives entirely in its sub-groups, so it yields no values of its own.
		/// </summary>
		IEnumerable<string> IBlipDataGroup.GetOwnPropertyValues()
		{
			yield break;
		}

		IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
		{
			yield return Basic;
			yield return Configuration;
			yield return Status;
			yield return Text;
		}

		IEnumerable<Type> IBlipDataGroup.GetOwnChangeTypes()
		{
			yield break;
		}

		IBlipDataGroup IBlipDataGroup.CreateEmpty() => new Root();

		/// <summary>
		/// False marks Root as a group of named members rather than a list of values.
		/// </summary>
		bool IBlipDataGroup.IsValueList => false;
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RootVisitorDispatcher.VisitorDispatcher;
	}

	internal class RootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// A single stateless instance, shared by every Root through its VisitorDispatcher
		/// property.
		/// </summary>
		public static RootVisitorDispatcher VisitorDispatcher { get; } = new RootVisitorDispatcher();

		/// <summary>
		/// Names match exactly and case-sensitively: "Status" returns the Status group with
		/// StatusRootVisitorDispatcher, while "status", an unknown name, or a group that is not a
		/// Root returns null.
		/// </summary>
		public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			if (currentGroup is Root groupAsRoot) {
				if (group == "Basic") {
					return (groupAsRoot.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Configuration") {
					return (groupAsRoot.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Status") {
					return (groupAsRoot.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
				}
				if (group == "Text") {
					return (groupAsRoot.Text, TextRootVisitorDispatcher.VisitorDispatcher);
				}
			}
			return null;
		}

		/// <summary>
		/// A group that is not a Root yields an empty sequence.
		/// </summary>
		public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			if (currentGroup is Root groupAsRoot) {
				yield return (groupAsRoot.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
				yield return (groupAsRoot.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
				yield return (groupAsRoot.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
				yield return (groupAsRoot.Text, TextRootVisitorDispatcher.VisitorDispatcher);
			}
		}

		/// <summary>
		/// Root has no properties of its own, so there is nothing to visit here.
		/// </summary>
		public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
		}

		public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
		}
	}
}
