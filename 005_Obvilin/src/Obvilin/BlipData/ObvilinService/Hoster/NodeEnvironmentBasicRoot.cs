#pragma warning disable 612
#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Obvilin.Service.Shared;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;
namespace Obvilin.BlipData.ObvilinService.Hoster {
  /// <summary>
  /// Root group of node environment settings, with no sub-groups and not allowed during setup.
  /// </summary>
  public class NodeEnvironmentBasicRoot : IBlipDataGroup {
    public BlipHostedKeyedCollection<ConnectedTag, System.Guid> ConnectedTags { get; }
    public BlipHostedValue<System.Guid?> LicenseGroupID { get; }
    public BlipHostedValue<string?> EffectiveAccountWideName { get; }
    public BlipHostedValue<bool?> DisableLoopbackConnectionWhenAccountAssociated { get; }
    GroupPath IBlipDataGroup.GroupPath { get; }
    /// <summary>
    /// The order here sets the order in which names are listed; it must stay the same as
    /// EnumerateProperties.
    /// </summary>
    IEnumerable<string> IBlipDataGroup.EnumerateSubItems() {
      yield return "ConnectedTags";
      yield return "LicenseGroupID";
      yield return "EffectiveAccountWideName";
      yield return "DisableLoopbackConnectionWhenAccountAssociated";
    }
    IEnumerable<string> IBlipDataGroup.EnumerateProperties() {
      yield return "ConnectedTags";
      yield return "LicenseGroupID";
      yield return "EffectiveAccountWideName";
      yield return "DisableLoopbackConnectionWhenAccountAssociated";
    }
    IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups() => Array.Empty<IBlipDataGroup>();
    /// <summary>
    /// Lists the element type held in ConnectedTags, so it can be reached from this group.
    /// </summary>
    IEnumerable<Type> IBlipDataGroup.EnumerateRelatedShapes() {
      yield return typeof(ConnectedTag);
    }
    /// <summary>
    /// A new instance comes back, never this one.
    /// </summary>
    IBlipDataGroup IBlipDataGroup.CreateClean() => new NodeEnvironmentBasicRoot();
    bool IBlipDataGroup.AllowedDuringSetup => false;
    public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
  } // class NodeEnvironmentBasicRoot
} // namespace
#pragma warning restore 612
#pragma warning restore 618
