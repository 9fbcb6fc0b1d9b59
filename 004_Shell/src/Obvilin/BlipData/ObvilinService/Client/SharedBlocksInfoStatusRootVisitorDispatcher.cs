/*
 * A shared, stateless dispatcher hands the two properties of a SharedBlocksInfoStatusRoot to a
 * property visitor as lenses: BucketID as a long and LicenseGroupIDScope as a Guid. Unlike the
 * settings root's lenses, which assign the wrapper's Value directly, these setters fetch a mutable
 * value from the group's value holder by property name and update it. VisitProperties visits both
 * in order, and VisitSpecificProperty visits only the one whose name matches exactly. The group
 * reports no subgroups, and a group of another type is ignored.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    class SharedBlocksInfoStatusRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        public static SharedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new SharedBlocksInfoStatusRootVisitorDispatcher();
        /// <summary>
        /// Always null, because the status group has no navigable subgroups.
        /// </summary>
        public (Obvilin.Service.Shared.IHasGroupPath group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(Obvilin.Service.Shared.IHasGroupPath currentGroup, string group)
        {
            return null;
        }
        /// <summary>
        /// A null group or any type other than SharedBlocksInfoStatusRoot matches no case and
        /// leaves the visitor untouched.
        /// </summary>
        public void VisitProperties(Obvilin.Service.Shared.IHasGroupPath currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            switch (currentGroup)
            {
                case SharedBlocksInfoStatusRoot g:
                    // The lens reads the current value and writes through the group's value
                    // holder, so null passes through in both directions and a set notifies observers.
                    propertyVisitor.VisitLongProperty<SharedBlocksInfoStatusRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropLong<SharedBlocksInfoStatusRoot>.Create(g, "BucketID", () => g.BucketID.Value, (v) => ((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder.GetMutableValue<long?>("BucketID").Update(v)), values);
                    // The setter uses the property name itself as the value-holder key, so it
                    // addresses the same entry the lens is named after. Renaming the property
                    // means changing both strings together.
                    propertyVisitor.VisitGuidProperty<SharedBlocksInfoStatusRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropGuid<SharedBlocksInfoStatusRoot>.Create(g, "LicenseGroupIDScope", () => g.LicenseGroupIDScope.Value, (v) => ((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder.GetMutableValue<Guid?>("LicenseGroupIDScope").Update(v)), values);
                    break;
            }
        }
        public IEnumerable<(Obvilin.Service.Shared.IHasGroupPath group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(Obvilin.Service.Shared.IHasGroupPath currentGroup)
        {
            yield break;
        }
        /// <summary>
        /// The check is an ordinal, case-sensitive match on the name. For example, "BucketID"
        /// visits only the long lens, while "bucketid", null or any other name visits nothing.
        /// </summary>
        public void VisitSpecificProperty(Obvilin.Service.Shared.IHasGroupPath currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            switch (currentGroup)
            {
                case SharedBlocksInfoStatusRoot g:
                    if (propertyName == "BucketID")
                    {
                        propertyVisitor.VisitLongProperty<SharedBlocksInfoStatusRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropLong<SharedBlocksInfoStatusRoot>.Create(g, "BucketID", () => g.BucketID.Value, (v) => ((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder.GetMutableValue<long?>("BucketID").Update(v)), values);
                        break;
                    }
                    if (propertyName == "LicenseGroupIDScope")
                    {
                        propertyVisitor.VisitGuidProperty<SharedBlocksInfoStatusRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropGuid<SharedBlocksInfoStatusRoot>.Create(g, "LicenseGroupIDScope", () => g.LicenseGroupIDScope.Value, (v) => ((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder.GetMutableValue<Guid?>("LicenseGroupIDScope").Update(v)), values);
                        break;
                    }
                    // Reached when neither name matched; nothing is visited and no error is
                    // raised.
                    break;
            }
        }
    }
}
