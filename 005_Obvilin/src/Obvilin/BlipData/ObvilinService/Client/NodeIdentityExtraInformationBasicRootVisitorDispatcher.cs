/*
 * Lets generic visitor code read and write the three string fields of a
 * NodeIdentityExtraInformationBasicRoot group without knowing its concrete type. One shared
 * instance is exposed, and it reports no subgroups. For each property it builds a lens from a
 * getter closure and a setter closure over the group, then hands that lens to the caller's
 * property visitor together with the optional values object. Calls that pass a group of any other
 * type do nothing.
 */
using System.Collections.Generic;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client {
    internal class NodeIdentityExtraInformationBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
        /// <summary>
        /// This is the shared instance; the class keeps no fields, so one object can serve every
        /// group.
        /// </summary>
        public static NodeIdentityExtraInformationBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityExtraInformationBasicRootVisitorDispatcher();
        /// <summary>
        /// The group has no nested groups, so a lookup by any name returns null and the enumeration
        /// below yields nothing.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group) {
            return null;
        }

        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup) {
            yield break;
        }

        /// <summary>
        /// Visits Nickname, Color and Notes in that order. Each lens reads through GetValue on the
        /// current property and writes by assigning the new value back, so edits land on the same
        /// group instance.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
            if(currentGroup is NodeIdentityExtraInformationBasicRoot current) {
                propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Nickname", () => current.Nickname.GetValue(), v => current.Nickname = v), values);
                propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Color", () => current.Color.GetValue(), v => current.Color = v), values);
                propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Notes", () => current.Notes.GetValue(), v => current.Notes = v), values);
            }
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
            if(currentGroup is NodeIdentityExtraInformationBasicRoot current) {
                // Names are compared with ordinal, case-sensitive equality, so "nickname" or an
                // unknown name falls through and no visitor call is made.
                if(propertyName == "Nickname") {
                    propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Nickname", () => current.Nickname.GetValue(), v => current.Nickname = v), values);
                    return;
                }
                if(propertyName == "Color") {
                    propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Color", () => current.Color.GetValue(), v => current.Color = v), values);
                    return;
                }
                if(propertyName == "Notes") {
                    propertyVisitor.VisitStringProperty(currentGroup, current, LensPropString<NodeIdentityExtraInformationBasicRoot>.Create(current, "Notes", () => current.Notes.GetValue(), v => current.Notes = v), values);
                    return;
                }
            }
        }
    }
}
