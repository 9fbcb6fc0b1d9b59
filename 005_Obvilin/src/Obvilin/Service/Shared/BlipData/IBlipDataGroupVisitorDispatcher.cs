/*
 * Walks a tree of data groups. It finds one named subgroup or enumerates all subgroups, pairing
 * each with the dispatcher for that subgroup, and sends either all of a group's properties or a
 * single named one to a property visitor together with model values.
 */
using System.Collections.Generic;

namespace Obvilin.Service.Shared.BlipData
{
  public interface IBlipDataGroupVisitorDispatcher
  {
    (BlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group);
    /// <summary>
    /// Returning each child's dispatcher with it lets a caller recurse into subgroups without
    /// knowing their concrete types.
    /// </summary>
    IEnumerable<(BlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup);
    void VisitProperties(BlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);
    void VisitSpecificProperty(BlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);
  }
}
