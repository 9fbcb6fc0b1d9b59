using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// The node's own description (nickname, color, notes), kept beside its identity.
    /// </summary>
    public class NodeIdentityExtraInformationBasicRoot : IHasGroupPath
    {
        public BlipHostedValue<string> Nickname { get; }
        public BlipHostedValue<string> Color { get; }
        public BlipHostedValue<string> Notes { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return nameof(Nickname);
            yield return nameof(Color);
            yield return nameof(Notes);
        }

        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return nameof(Nickname);
            yield return nameof(Color);
            yield return nameof(Notes);
        }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() => Array.Empty<IHasGroupPath>();
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() => Array.Empty<Type>();
        IHasGroupPath IHasGroupPath.CreateClean() => new NodeIdentityExtraInformationBasicRoot();
        bool IHasGroupPath.AllowedDuringSetup => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher;
    }

    internal class NodeIdentityExtraInformationBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static NodeIdentityExtraInformationBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityExtraInformationBasicRootVisitorDispatcher();

        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) => null;

        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            yield break;
        }

        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            foreach (var name in currentGroup.EnumerateProperties())
            {
                VisitSpecificProperty(currentGroup, name, propertyVisitor, values);
            }
        }

        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is NodeIdentityExtraInformationBasicRoot g)
            {
                var value = propertyName switch
                {
                    nameof(NodeIdentityExtraInformationBasicRoot.Nickname) => g.Nickname,
                    nameof(NodeIdentityExtraInformationBasicRoot.Color) => g.Color,
                    nameof(NodeIdentityExtraInformationBasicRoot.Notes) => g.Notes,
                    _ => null,
                };
                if (value != null)
                {
                    propertyVisitor.VisitStringProperty(currentGroup, g, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(g, propertyName, () => value.Value, v => value.Update(v)), values);
                }
            }
        }
    }
}
