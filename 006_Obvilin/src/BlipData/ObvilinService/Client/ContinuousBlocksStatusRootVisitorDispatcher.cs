/*
 * Lets a visitor walk the ContinuousBlocksStatusRoot group of the client model, which
 * StatusRootVisitorDispatcher hands out for "Root.Status.ContinuousBlocks". The group reports no
 * subgroups, so navigation stops here. Its data is two keyed collections read from the group's
 * ValueHolder: ContinuousBlocks keyed by string and ContextObservationInfo keyed by long. Each
 * method first casts the incoming group and does nothing when it is not a
 * ContinuousBlocksStatusRoot. The dispatcher holds no state, so one shared instance serves every
 * call.
 */
using Obvilin.BlipData.ObvilinService;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// BLIP client-side visitor dispatcher for blip metadata model group ContinuousBlocksStatusRoot.
	/// </summary>
	internal class ContinuousBlocksStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Has no fields, so a single instance is shared, and parent dispatchers return this
		/// instance alongside the group they resolve.
		/// </summary>
		public static ContinuousBlocksStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ContinuousBlocksStatusRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			var castGroup = currentGroup as ContinuousBlocksStatusRoot;
			
			if (castGroup != null)
			{
			}
			// No subgroup names are matched here, so any group name, null included, yields null.
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			var castGroup = currentGroup as ContinuousBlocksStatusRoot;
			if (castGroup != null)
			{
			}
			// Yields an empty sequence whatever group is passed.
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var castGroup = currentGroup as ContinuousBlocksStatusRoot;
			if (castGroup != null)
			{
				// Visits both collections in a fixed order, ContinuousBlocks then
				// ContextObservationInfo. Each call builds a fresh lens from the group, the
				// property name and the collection fetched from ValueHolder under that same name,
				// so the two strings must stay identical.
				propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>.Create(castGroup, "ContinuousBlocks", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.ContinuousBlockInfo, string>("ContinuousBlocks")), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, long>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, long>.Create(castGroup, "ContextObservationInfo", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.ContextObservationInfo, long>("ContextObservationInfo")), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var castGroup = currentGroup as ContinuousBlocksStatusRoot;
			if (castGroup != null)
			{
				// Names are compared with ordinal, case-sensitive string equality.
				// "ContinuousBlocks" visits the string-keyed collection and returns.
				// "continuousBlocks", an unknown name or null falls through and visits nothing.
				if (propertyName == "ContinuousBlocks")
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContinuousBlockInfo, string>.Create(castGroup, "ContinuousBlocks", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.ContinuousBlockInfo, string>("ContinuousBlocks")), values);
					return;
				}
				if (propertyName == "ContextObservationInfo")
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, long>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<ContinuousBlocksStatusRoot, Obvilin.BlipData.Common.ContextObservationInfo, long>.Create(castGroup, "ContextObservationInfo", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.ContextObservationInfo, long>("ContextObservationInfo")), values);
					return;
				}
			}
		}
	}
}
