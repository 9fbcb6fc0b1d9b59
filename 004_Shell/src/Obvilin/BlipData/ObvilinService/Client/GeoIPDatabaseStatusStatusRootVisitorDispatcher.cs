using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client;

/// <summary>
/// Maps the root's property names to typed lenses so a generic visitor can read and write each
/// value without knowing the class.
/// </summary>
internal class GeoIPDatabaseStatusStatusRootVisitorDispatcher: IBlipDataGroupVisitorDispatcher
{
  /// <summary>
  /// One shared instance; it holds no per-group state, so every root can use it.
  /// </summary>
  public static GeoIPDatabaseStatusStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GeoIPDatabaseStatusStatusRootVisitorDispatcher();

  /// <summary>
  /// The root has no child groups, so a lookup by name always gives null.
  /// </summary>
  public (BlipDataGroup Group, IBlipDataGroupVisitorDispatcher Dispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group)
  {
    return null;
  }

  public IEnumerable<(BlipDataGroup Group, IBlipDataGroupVisitorDispatcher Dispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
  {
    yield break;
  }

  public void VisitProperties(BlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
  {
    // A group of any other type is silently skipped, with no property visited.
    if (currentGroup is GeoIPDatabaseStatusStatusRoot group)
    {
      // LatestUpdateCheck goes through the UTC date-time visitor, not a plain one; the setter
      // calls InternalValueChanged so a write from the visitor updates the observable value.
      propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(group, "LatestUpdateCheck", () => { return group.LatestUpdateCheck.Value; }, (value) => { group.LatestUpdateCheck.InternalValueChanged(value); }), values);
      propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(group, "DatabaseType", () => { return group.DatabaseType.Value; }, (value) => { group.DatabaseType.InternalValueChanged(value); }), values);
      propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(group, "DatabaseVersion", () => { return group.DatabaseVersion.Value; }, (value) => { group.DatabaseVersion.InternalValueChanged(value); }), values);
    }
  }

  /// <summary>
  /// Same lenses as VisitProperties, but only for the one named property; matching is
  /// case-sensitive.
  /// </summary>
  public void VisitSpecificProperty(BlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
  {
    if (currentGroup is GeoIPDatabaseStatusStatusRoot group)
    {
      switch (propertyName) {
        case "LatestUpdateCheck":
          propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(group, "LatestUpdateCheck", () => { return group.LatestUpdateCheck.Value; }, (value) => { group.LatestUpdateCheck.InternalValueChanged(value); }), values);
          return;
        case "DatabaseType":
          propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(group, "DatabaseType", () => { return group.DatabaseType.Value; }, (value) => { group.DatabaseType.InternalValueChanged(value); }), values);
          return;
        case "DatabaseVersion":
          propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(group, "DatabaseVersion", () => { return group.DatabaseVersion.Value; }, (value) => { group.DatabaseVersion.InternalValueChanged(value); }), values);
          return;
        // An unknown name is ignored rather than raising an error.
        default:
          break;
      }
    }
  }
}
