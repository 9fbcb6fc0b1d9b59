/*
 * Three root groups each describe a block of client-side data: global block-list candidates, rule
 * reload status, and translation strings. Each class exposes its keyed entity collections (and,
 * for reload status, one current value) through IHasGroupPath. That interface reports member
 * names, entity types, a fresh empty instance and a setup flag to code that walks groups
 * generically. None of the roots has nested subgroups, and none may be used during setup.
 */
using System;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared;
using System.Collections.Generic;

#nullable enable
namespace Obvilin.BlipData.ObvilinService.Client
{
	public class GlobalBlockListInfoStatusRoot : IHasGroupPath, IHasValueHolder
	{
		/// <summary> Gets the <see cref = "BlipClientKeyedCollection{TItem, TKey}"/> containing the entities. </summary>
		public BlipClientKeyedCollection<GlobalBlockListCandidate, System.Guid> GlobalBlockListCandidates { get; }
		GroupPath IHasGroupPath.GroupPath { get; }

		/// <summary>
		/// Names come from nameof, so renaming the property keeps this list in step with it;
		/// EnumerateProperties yields the same single name.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(GlobalBlockListCandidates);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(GlobalBlockListCandidates);
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			// Array.Empty returns a shared empty array, so reporting no subgroups allocates
			// nothing.
			return Array.Empty<IHasGroupPath>();
		}

		IEnumerable<System.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			// The related shape is the item type of the keyed collection, keyed here by Guid.
			yield return typeof(GlobalBlockListCandidate);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			// A clean copy is a new instance built with the parameterless constructor, with no
			// state taken from this one.
			return new GlobalBlockListInfoStatusRoot();
		}

		/// <summary>
		/// False keeps this root out of use while setup runs.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup => false;

		IValueHolder IHasValueHolder.ValueHolder { get; }

		/// <summary>Visitor dispatcher instance used internally.</summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher;
	}

	public class ReloadInfoStatusRoot : IHasGroupPath, IHasValueHolder
	{
		/// <summary> Gets the <see cref = "BlipClientKeyedCollection{TItem, TKey}"/> containing the entities. </summary>
		public BlipClientKeyedCollection<RulesReloadInfo, System.Guid> RulesReloadInfos { get; }
		/// <summary>
		/// Nullable bool value, listed beside the collection in both enumerations below.
		/// </summary>
		public ICurrentValue<bool?> IsRuleMatchingOrIPActorBusy { get; }
		GroupPath IHasGroupPath.GroupPath { get; }

		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(RulesReloadInfos);
			yield return nameof(IsRuleMatchingOrIPActorBusy);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(RulesReloadInfos);
			yield return nameof(IsRuleMatchingOrIPActorBusy);
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}

		IEnumerable<System.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			// Only the entity type is listed; the bool value is not a shape.
			yield return typeof(RulesReloadInfo);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new ReloadInfoStatusRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup => false;

		IValueHolder IHasValueHolder.ValueHolder { get; }

		/// <summary>Visitor dispatcher instance used internally.</summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher;
	}

	public class TextRoot : IHasGroupPath, IHasValueHolder
	{
		/// <summary> Gets the <see cref = "BlipClientKeyedCollection{TItem, TKey}"/> containing the entities. </summary>
		public BlipClientKeyedCollection<TranslationString, long> TranslationStrings { get; }
		GroupPath IHasGroupPath.GroupPath { get; }

		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return nameof(TranslationStrings);
		}

		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return nameof(TranslationStrings);
		}

		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return Array.Empty<IHasGroupPath>();
		}

		IEnumerable<System.Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(TranslationString);
		}

		IHasGroupPath IHasGroupPath.CreateClean()
		{
			// Like the other roots, clean means a new empty TextRoot.
			return new TextRoot();
		}

		bool IHasGroupPath.AllowedDuringSetup => false;

		IValueHolder IHasValueHolder.ValueHolder { get; }

		/// <summary>Visitor dispatcher instance used internally.</summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => TextRootVisitorDispatcher.VisitorDispatcher;
	}
}
