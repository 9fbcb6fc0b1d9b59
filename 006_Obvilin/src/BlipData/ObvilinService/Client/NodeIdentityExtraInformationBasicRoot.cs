using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Mirror of the node's own description (nickname, color, notes).
    /// </summary>
    public class NodeIdentityExtraInformationBasicRoot : IHasGroupPath, IHasValueHolder
    {
        public ICurrentValue<string> Nickname { get; }
        public ICurrentValue<string> Color { get; }
        public ICurrentValue<string> Notes { get; }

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
        IValueHolder IHasValueHolder.ValueHolder { get; }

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
            if (currentGroup is NodeIdentityExtraInformationBasicRoot g && ((IHasGroupPath)g).EnumerateProperties().Contains(propertyName))
            {
                var holder = ((IHasValueHolder)g).ValueHolder;
                propertyVisitor.VisitStringProperty(currentGroup, g, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(g, propertyName,
                    () => holder.GetValue<string>(propertyName).Value, v => holder.GetMutableValue<string>(propertyName).Update(v)), values);
            }
        }
    }
}
