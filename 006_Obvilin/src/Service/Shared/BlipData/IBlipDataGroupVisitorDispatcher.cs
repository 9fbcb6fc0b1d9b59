/*
 * Walks a tree of groups. Looking up or listing child groups yields each child paired with the
 * dispatcher for that child, and the lookup by name has a nullable result. A group's properties
 * can be routed, all together or one by name, to a property visitor along with a value provider.
 */
using System.Collections.Generic;

namespace Obvilin.Service.Shared.BlipData
{
	public interface IBlipDataGroupVisitorDispatcher
	{
		(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group);
		IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup);
		void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);
		void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);
	}
}
