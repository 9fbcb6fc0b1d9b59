using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client;

/// <summary>
/// Root group that holds the global block-list candidates as a collection keyed by Guid; the root
/// itself is not indexed.
/// </summary>
public class GlobalBlockListInfoStatusRoot: BlipDataGroup, ICollectionProvider
{
  /* Property: GlobalBlockListCandidates */
  public BlipClientKeyedCollection<GlobalBlockListCandidate, Guid> GlobalBlockListCandidates { get; }

  /* BlipDataGroup implementation */
  IEnumerable<string> BlipDataGroup.NonIndexedUntypedProperties()
  {
    yield return "GlobalBlockListCandidates";
  }

  IEnumerable<string> BlipDataGroup.IndexedUntypedProperties()
  {
    yield return "GlobalBlockListCandidates";
  }

  IEnumerable<BlipDataGroup> BlipDataGroup.SubGroups()
  {
    return Array.Empty<BlipDataGroup>();
  }

  /// <summary>
  /// Declares GlobalBlockListCandidate as the indexed child type, even though SubGroups returns
  /// none: the candidates live in the keyed collection, not as fixed child groups.
  /// </summary>
  IEnumerable<Type> BlipDataGroup.IndexedSubGroupTypes()
  {
    yield return typeof(GlobalBlockListCandidate);
  }

  /// <summary>Create a new instance of a data provider group.</summary>
  /// <returns>A new data provider group</returns>
  BlipDataGroup BlipDataGroup.CreateSubGroup()
  {
    return new GlobalBlockListInfoStatusRoot();
  }
  bool BlipDataGroup.IsIndexed => false;

  public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GlobalBlockListInfoStatusRootVisitorDispatcher.VisitorDispatcher;
}
