using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster {
#pragma warning disable CS1591
	internal class IPInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		public static IPInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new IPInfoStatusRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) {
			switch (currentGroup) {
				case IPInfoStatusRoot g:
					break;
			}
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			switch (currentGroup) {
				case IPInfoStatusRoot g:
					break;
			}
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case IPInfoStatusRoot g:
					propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<IPInfoStatusRoot, LatestIPObservation, string>.Create(g, "LatestIPObservations", () => g.LatestIPObservations.Value, v => g.LatestIPObservations.Update(v)), values);
					propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<IPInfoStatusRoot, PardonInfo, string>.Create(g, "PardonInfo", () => g.PardonInfo.Value, v => g.PardonInfo.Update(v)), values);
					break;
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case IPInfoStatusRoot g:
					switch (propertyName) {
						case "LatestIPObservations":
							propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<IPInfoStatusRoot, LatestIPObservation, string>.Create(g, "LatestIPObservations", () => g.LatestIPObservations.Value, v => g.LatestIPObservations.Update(v)), values);
							return;
						case "PardonInfo":
							propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<IPInfoStatusRoot, PardonInfo, string>.Create(g, "PardonInfo", () => g.PardonInfo.Value, v => g.PardonInfo.Update(v)), values);
							return;
					}
					break;
			}
		}
	}

	internal class GlobalBlockListInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		public static GlobalBlockListInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GlobalBlockListInfoStatusRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) {
			switch (currentGroup) {
				case GlobalBlockListInfoStatusRoot g:
					break;
			}
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			switch (currentGroup) {
				case GlobalBlockListInfoStatusRoot g:
					break;
			}
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case GlobalBlockListInfoStatusRoot g:
					propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(g, "GlobalBlockListCandidates", () => g.GlobalBlockListCandidates.Value, v => g.GlobalBlockListCandidates.Update(v)), values);
					break;
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case GlobalBlockListInfoStatusRoot g:
					switch (propertyName) {
						case "GlobalBlockListCandidates":
							propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<GlobalBlockListInfoStatusRoot, GlobalBlockListCandidate, Guid>.Create(g, "GlobalBlockListCandidates", () => g.GlobalBlockListCandidates.Value, v => g.GlobalBlockListCandidates.Update(v)), values);
							return;
					}
					break;
			}
		}
	}

	internal class ReloadInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		public static ReloadInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ReloadInfoStatusRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) {
			switch (currentGroup) {
				case ReloadInfoStatusRoot g:
					break;
			}
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			switch (currentGroup) {
				case ReloadInfoStatusRoot g:
					break;
			}
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case ReloadInfoStatusRoot g:
					propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(g, "RulesReloadInfos", () => g.RulesReloadInfos.Value, v => g.RulesReloadInfos.Update(v)), values);
					propertyVisitor.VisitBoolProperty(currentGroup, g, LensPropBool<ReloadInfoStatusRoot>.Create(g, "IsRuleMatchingOrIPActorBusy", () => g.IsRuleMatchingOrIPActorBusy.Value, v => g.IsRuleMatchingOrIPActorBusy.Update(v)), values);
					break;
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			switch (currentGroup) {
				case ReloadInfoStatusRoot g:
					switch (propertyName) {
						case "RulesReloadInfos":
							propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, LensPropShapeKeyedCollection<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(g, "RulesReloadInfos", () => g.RulesReloadInfos.Value, v => g.RulesReloadInfos.Update(v)), values);
							return;
						case "IsRuleMatchingOrIPActorBusy":
							propertyVisitor.VisitBoolProperty(currentGroup, g, LensPropBool<ReloadInfoStatusRoot>.Create(g, "IsRuleMatchingOrIPActorBusy", () => g.IsRuleMatchingOrIPActorBusy.Value, v => g.IsRuleMatchingOrIPActorBusy.Update(v)), values);
							return;
					}
					break;
			}
		}
	}

}
