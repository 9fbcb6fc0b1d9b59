using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client;

/// <summary>
/// Root data group with three flat values and no child groups; it is not indexed, so it has no key
/// of its own.
/// </summary>
public class GeoIPDatabaseStatusStatusRoot: BlipDataGroup, ICollectionProvider
{
  /* Property: LatestUpdateCheck */
  public ObservableValue<DateTime?> LatestUpdateCheck { get; }

  /* Property: DatabaseType */
  public ObservableValue<string?> DatabaseType { get; }

  /* Property: DatabaseVersion */
  public ObservableValue<string?> DatabaseVersion { get; }

  /* BlipDataGroup implementation */
  IEnumerable<string> BlipDataGroup.NonIndexedUntypedProperties()
  {
    // These names must match the property names the dispatcher's lenses use, or a visitor looking
    // one up by name finds nothing.
    yield return "LatestUpdateCheck";
    yield return "DatabaseType";
    yield return "DatabaseVersion";
  }

  IEnumerable<string> BlipDataGroup.IndexedUntypedProperties()
  {
    yield return "LatestUpdateCheck";
    yield return "DatabaseType";
    yield return "DatabaseVersion";
  }

  /// <summary>
  /// No child groups, so a walk of the group tree stops here.
  /// </summary>
  IEnumerable<BlipDataGroup> BlipDataGroup.SubGroups()
  {
    return Array.Empty<BlipDataGroup>();
  }

  IEnumerable<Type> BlipDataGroup.IndexedSubGroupTypes()
  {
    return Array.Empty<Type>();
  }

  /// <summary>Create a new instance of a data provider group.</summary>
  /// <returns>A new data provider group</returns>
  BlipDataGroup BlipDataGroup.CreateSubGroup()
  {
    // Returns a fresh root rather than a child type, since this group has no sub-group type to
    // build.
    return new GeoIPDatabaseStatusStatusRoot();
  }
  bool BlipDataGroup.IsIndexed => false;

  public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher;
}
