/*
 * Routes generic visitors over the client-side data tree to typed properties. Each dispatcher is a
 * stateless singleton that casts the visited group to one concrete root type. When the cast
 * succeeds, it hands the visitor a lens built on that group's value holder, so reads and writes go
 * through the holder by property name. None of the three dispatchers has child groups, so lookups
 * and enumerations of subgroups stop at them. Root ties the tree together: it names four subgroups
 * in a fixed order and points visitors to the root dispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// Exposes a single property, a collection of GlobalBlockListCandidate items keyed by Guid.
	/// </summary>
	internal class GlobalBlockListInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static GlobalBlockListInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GlobalBlockListInfoStatusRootVisitorDispatcher();

		/// <summary>
		/// The switch has only a default branch, so every name, null included, returns null;
		/// callers must read null as "no such subgroup".
		/// </summary>
		public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			switch (group)
			{
				default:
					return null;
			}
		}

		/// <summary>
		/// Yields nothing, so a walk over the tree ends at this group.
		/// </summary>
		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			// If the group is some other type, the cast gives null and the method visits nothing
			// without raising an error.
			var tCurrentGroup = currentGroup as GlobalBlockListInfoStatusRoot;
			if (tCurrentGroup != null)
			{
				// The property name is passed twice: as the lens label and as the key the value
				// holder uses to find the collection. Both must match the case label in
				// VisitSpecificProperty.
				propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(tCurrentGroup, "GlobalBlockListCandidates", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<GlobalBlockListCandidate, Guid>("GlobalBlockListCandidates")), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var tCurrentGroup = currentGroup as GlobalBlockListInfoStatusRoot;
			if (tCurrentGroup != null)
			{
				// A name that matches no case is ignored silently, and the visitor is never
				// called.
				switch (propertyName)
				{
					case "GlobalBlockListCandidates":
					{
						propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(tCurrentGroup, "GlobalBlockListCandidates", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<GlobalBlockListCandidate, Guid>("GlobalBlockListCandidates")), values);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Exposes two properties: a collection of RulesReloadInfo keyed by Guid, and a busy flag.
	/// </summary>
	internal class ReloadInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static ReloadInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ReloadInfoStatusRootVisitorDispatcher();

		public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			switch (group)
			{
				default:
					return null;
			}
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			// Same cast-and-skip rule as the other dispatchers: a group of the wrong type leads to
			// no visits.
			var tCurrentGroup = currentGroup as ReloadInfoStatusRoot;
			if (tCurrentGroup != null)
			{
				propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(tCurrentGroup, "RulesReloadInfos", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<RulesReloadInfo, Guid>("RulesReloadInfos")), values);
				// The getter reads the group property through .Value. The setter writes a bool?
				// into the value holder under the same name, so both sides must keep that name in
				// step. The visitor sees the collection first, then the flag.
				propertyVisitor.VisitBoolProperty(currentGroup, tCurrentGroup, LensPropBool<ReloadInfoStatusRoot>.Create(tCurrentGroup, "IsRuleMatchingOrIPActorBusy", () => tCurrentGroup.IsRuleMatchingOrIPActorBusy.Value, v => ((IHasValueHolder)tCurrentGroup).ValueHolder.GetMutableValue<bool?>("IsRuleMatchingOrIPActorBusy").Update(v)), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var tCurrentGroup = currentGroup as ReloadInfoStatusRoot;
			if (tCurrentGroup != null)
			{
				switch (propertyName)
				{
					case "RulesReloadInfos":
					{
						propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(tCurrentGroup, "RulesReloadInfos", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<RulesReloadInfo, Guid>("RulesReloadInfos")), values);
						break;
					}
					case "IsRuleMatchingOrIPActorBusy":
					{
						// Builds the same lens as VisitProperties, so a visit by name and a full
						// visit act alike for this flag.
						propertyVisitor.VisitBoolProperty(currentGroup, tCurrentGroup, LensPropBool<ReloadInfoStatusRoot>.Create(tCurrentGroup, "IsRuleMatchingOrIPActorBusy", () => tCurrentGroup.IsRuleMatchingOrIPActorBusy.Value, v => ((IHasValueHolder)tCurrentGroup).ValueHolder.GetMutableValue<bool?>("IsRuleMatchingOrIPActorBusy").Update(v)), values);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Its single property is a collection of TranslationString keyed by long, not Guid as in the
	/// two status dispatchers.
	/// </summary>
	internal class TextRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static TextRootVisitorDispatcher VisitorDispatcher { get; } = new TextRootVisitorDispatcher();

		public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			switch (group)
			{
				default:
					return null;
			}
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var tCurrentGroup = currentGroup as TextRoot;
			if (tCurrentGroup != null)
			{
				propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<TextRoot, TranslationString, long>.Create(tCurrentGroup, "TranslationStrings", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<TranslationString, long>("TranslationStrings")), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var tCurrentGroup = currentGroup as TextRoot;
			if (tCurrentGroup != null)
			{
				switch (propertyName)
				{
					case "TranslationStrings":
					{
						propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, tCurrentGroup, LensPropShapeKeyedCollectionIncrementalUpdates<TextRoot, TranslationString, long>.Create(tCurrentGroup, "TranslationStrings", ((IHasValueHolder)tCurrentGroup).ValueHolder.GetKeyedCollection<TranslationString, long>("TranslationStrings")), values);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Top of the group tree; it has no properties of its own, only the four subgroups.
	/// </summary>
	public class Root : IHasGroupPath
	{
		public Root()
		{
			// Called from the constructor, so each new Root, including those made by CreateClean,
			// goes through Populate before use.
			this.Populate();
		}

		public BasicRoot Basic { get; }

		public ConfigurationRoot Configuration { get; }

		public StatusRoot Status { get; }

		public TextRoot Text { get; }

		GroupPath IHasGroupPath.GroupPath { get; }

		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			// These names come out in the same order in which EnumerateSubGroups yields the
			// groups, so callers can pair the two sequences by position.
			yield return "Basic";
			yield return "Configuration";
			yield return "Status";
			yield return "Text";
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			// The root carries no properties, so it returns an empty array and no list is
			// allocated.
			return Array.Empty<string>();
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			// Yields the four subgroup properties as they stand; no null check is made here.
			var tRoot = this;
			yield return tRoot.Basic;
			yield return tRoot.Configuration;
			yield return tRoot.Status;
			yield return tRoot.Text;
		}

		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			return Array.Empty<Type>();
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			// A fresh instance, not a copy, so nothing from this tree carries over.
			return new Root();
		}

		/// <summary>
		/// Reports that the root is not allowed during setup.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup => false;

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				// Returns the shared RootVisitorDispatcher instance, so all roots use one
				// dispatcher.
				return RootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}
}
