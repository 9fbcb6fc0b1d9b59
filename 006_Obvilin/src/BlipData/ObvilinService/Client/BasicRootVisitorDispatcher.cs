/*
 * Routes navigation from a BasicRoot group to its seven child groups. Each child object is paired
 * with the shared dispatcher for that child's type, so a caller can keep walking down the tree.
 * FindSubGroup resolves one child by its full dotted path and EnumerateSubGroups yields all of
 * them. The two property visits do nothing, and any group that is not a BasicRoot gets null or an
 * empty sequence.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
  /// <summary>
  /// Dispatcher for a BasicRoot group. It has no properties of its own, only the seven fixed
  /// sub-groups, each paired with the dispatcher that knows its type.
  /// </summary>
  internal class BasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
  {
    /// <summary>
    /// One instance is shared by every BasicRoot, since the class has no fields and so carries no
    /// state from one call or caller to the next.
    /// </summary>
    public static BasicRootVisitorDispatcher VisitorDispatcher { get; } = new BasicRootVisitorDispatcher();

    /// <summary>
    /// Matches the full path with ordinal, case-sensitive string equality: "Root.Basic.Environment"
    /// resolves, but "Environment" or "root.basic.environment" fall through to null, as does any
    /// group that is not a BasicRoot.
    /// </summary>
    public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(
      IHasGroupPath currentGroup,
      string group)
    {
      if (currentGroup is BasicRoot g)
      {
          if (group == "Root.Basic.Environment")
          {
            return (g.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.Application")
          {
            return (g.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.Operations")
          {
            return (g.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.License")
          {
            return (g.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.NodeIdentity")
          {
            return (g.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.NodeEnvironment")
          {
            return (g.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
          }
          else if (group == "Root.Basic.NodeIdentityExtraInformation")
          {
            return (g.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);
          }
      }
      return null;
    }

    /// <summary>
    /// This is a lazy iterator, so each child property is read only when the caller advances to it.
    /// The order of these yields fixes the order in which children are visited, and a non-BasicRoot
    /// yields an empty sequence rather than null.
    /// </summary>
    public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(
      IHasGroupPath currentGroup)
    {
      if (currentGroup is BasicRoot g)
      {
          yield return (g.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
          yield return (g.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);
      }
    }

    /// <summary>
    /// Takes no action for any group, so the property visitor receives no calls at this level.
    /// </summary>
    public void VisitProperties(
      IHasGroupPath currentGroup,
      IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
      IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
    }

    /// <summary>
    /// Likewise ignores every property name, including names that match child groups.
    /// </summary>
    public void VisitSpecificProperty(
      IHasGroupPath currentGroup,
      string propertyName,
      IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
      IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
    }
  }
}
