using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client;

/// <summary>
/// Dispatcher for the block-list root; it finds no named child groups and yields none to enumerate.
/// </summary>
internal class GlobalBlockListInfoStatusRootVisitorDispatcher: IBlipDataGroupVisitorDispatcher
{
  public static GlobalBlockListInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GlobalBlockListInfoStatusRootVisitorDispatcher();

  public (BlipDataGroup Group, IBlipDataGroupVisitorDispatcher Dispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group)
  {
    return null;
  }

  public IEnumerable<(BlipDataGroup Group, IBlipDataGroupVisitorDispatcher Dispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
  {
    yield break;
  }
}
