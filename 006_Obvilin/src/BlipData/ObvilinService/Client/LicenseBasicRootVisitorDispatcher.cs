/*
 * Exposes the properties of a LicenseBasicRoot group to a generic property visitor, so that
 * callers can read or write its license fields without knowing the concrete type. Each visit wraps
 * one field in a lens. The lens pairs the field's name with a getter over the group's typed
 * property and a setter that writes through the group's value holder. VisitProperties covers all
 * five fields in a fixed order, and VisitSpecificProperty picks one field by name. The group has
 * no child groups, so both sub-group lookups come back empty.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using System.IO;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of groups and calls. Every method
    /// first checks that the group really is a LicenseBasicRoot and does nothing for any other type
    /// or for null.
    /// </summary>
    internal class LicenseBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared instance handed out by the group itself or by a parent dispatcher; since the
        /// class is stateless, sharing it is harmless.
        /// </summary>
        public static LicenseBasicRootVisitorDispatcher VisitorDispatcher { get; } = new LicenseBasicRootVisitorDispatcher();

        /// <summary>
        /// The type check matches but no sub-group name is recognised, so the result is null for
        /// every group and name.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (currentGroup as LicenseBasicRoot is LicenseBasicRoot g)
            {
            }

            return null;
        }

        /// <summary>
        /// Being an iterator, this runs lazily and yields an empty sequence whether or not the type
        /// check matches.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup as LicenseBasicRoot is LicenseBasicRoot g)
            {
                yield break;
            }
        }

        /// <summary>
        /// The visitor receives the group twice, once as IHasGroupPath and once typed. The values
        /// argument is passed through untouched.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup as LicenseBasicRoot is LicenseBasicRoot g)
            {
                // The setter reaches the holder through two casts. It needs the group's holder to
                // be the concrete ValueHolder, and the key passed to GetMutableValue must equal
                // the lens name. The type argument, string here, must match the stored value's
                // type.
                propertyVisitor.VisitStringProperty<LicenseBasicRoot>(currentGroup, g, LensPropString<LicenseBasicRoot>.Create(g, "CurrentLicenseToken", () => g.CurrentLicenseToken.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<string>("CurrentLicenseToken").Update(v); }), values);
                propertyVisitor.VisitGuidProperty<LicenseBasicRoot>(currentGroup, g, LensPropGuid<LicenseBasicRoot>.Create(g, "AccountID", () => g.AccountID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("AccountID").Update(v); }), values);
                // Shape properties take a third delegate, a factory that returns a blank
                // LicenseStatus through CreateBlankSlate, in addition to the getter and setter.
                propertyVisitor.VisitShapeProperty<LicenseBasicRoot, global::Obvilin.BlipData.Common.LicenseStatus>(currentGroup, g, LensPropShape<LicenseBasicRoot, global::Obvilin.BlipData.Common.LicenseStatus>.Create(g, "LicenseStatus", () => g.LicenseStatus.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<global::Obvilin.BlipData.Common.LicenseStatus>("LicenseStatus").Update(v); }, () => global::Obvilin.BlipData.Common.LicenseStatus.CreateBlankSlate()), values);
                propertyVisitor.VisitBoolProperty<LicenseBasicRoot>(currentGroup, g, LensPropBool<LicenseBasicRoot>.Create(g, "ProblemReachingLicenseServer", () => g.ProblemReachingLicenseServer.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<bool?>("ProblemReachingLicenseServer").Update(v); }), values);
                // Value-type fields are stored as nullable entries (bool?, DateTime?, Guid?), so a
                // setter can also write null.
                propertyVisitor.VisitDateTimeUTCProperty<LicenseBasicRoot>(currentGroup, g, LensPropDateTimeUTC<LicenseBasicRoot>.Create(g, "AllowRunningUntil", () => g.AllowRunningUntil.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<DateTime?>("AllowRunningUntil").Update(v); }), values);
            }
        }

        /// <summary>
        /// Each branch must build the same lens as its twin in VisitProperties, so that visiting
        /// one property and visiting all of them behave alike.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup as LicenseBasicRoot is LicenseBasicRoot g)
            {
                // The string == comparison is ordinal and case-sensitive, so "currentlicensetoken"
                // matches nothing. An unknown name falls through every branch and returns without
                // doing anything.
                if (propertyName == "CurrentLicenseToken")
                {
                    propertyVisitor.VisitStringProperty<LicenseBasicRoot>(currentGroup, g, LensPropString<LicenseBasicRoot>.Create(g, "CurrentLicenseToken", () => g.CurrentLicenseToken.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<string>("CurrentLicenseToken").Update(v); }), values);
                    return;
                }

                if (propertyName == "AccountID")
                {
                    propertyVisitor.VisitGuidProperty<LicenseBasicRoot>(currentGroup, g, LensPropGuid<LicenseBasicRoot>.Create(g, "AccountID", () => g.AccountID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("AccountID").Update(v); }), values);
                    return;
                }

                if (propertyName == "LicenseStatus")
                {
                    propertyVisitor.VisitShapeProperty<LicenseBasicRoot, global::Obvilin.BlipData.Common.LicenseStatus>(currentGroup, g, LensPropShape<LicenseBasicRoot, global::Obvilin.BlipData.Common.LicenseStatus>.Create(g, "LicenseStatus", () => g.LicenseStatus.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<global::Obvilin.BlipData.Common.LicenseStatus>("LicenseStatus").Update(v); }, () => global::Obvilin.BlipData.Common.LicenseStatus.CreateBlankSlate()), values);
                    return;
                }

                if (propertyName == "ProblemReachingLicenseServer")
                {
                    propertyVisitor.VisitBoolProperty<LicenseBasicRoot>(currentGroup, g, LensPropBool<LicenseBasicRoot>.Create(g, "ProblemReachingLicenseServer", () => g.ProblemReachingLicenseServer.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<bool?>("ProblemReachingLicenseServer").Update(v); }), values);
                    return;
                }

                // This is the last known name. Any other name, including null or an empty string,
                // leaves the visitor uncalled.
                if (propertyName == "AllowRunningUntil")
                {
                    propertyVisitor.VisitDateTimeUTCProperty<LicenseBasicRoot>(currentGroup, g, LensPropDateTimeUTC<LicenseBasicRoot>.Create(g, "AllowRunningUntil", () => g.AllowRunningUntil.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<DateTime?>("AllowRunningUntil").Update(v); }), values);
                    return;
                }
            }
        }
    }
}
