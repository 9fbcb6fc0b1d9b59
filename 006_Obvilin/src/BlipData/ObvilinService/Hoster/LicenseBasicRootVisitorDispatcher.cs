/*
 * Exposes the five values of a LicenseBasicRoot group to a property visitor. Each value is wrapped
 * in a lens whose getter reads the value's Value and whose setter calls its Update.
 * VisitProperties passes all five lenses to the visitor in a fixed order, and
 * VisitSpecificProperty matches one name and passes only that lens. Each method first tries an as
 * cast, so a group of any other type gets no visitor call and no error. The group has no
 * sub-groups: lookup returns null and enumeration yields nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using System.Collections.Immutable;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    internal class LicenseBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// This is the single instance other code reaches the dispatcher through; the class holds
        /// no state, so any other instance would behave the same.
        /// </summary>
        public static LicenseBasicRootVisitorDispatcher VisitorDispatcher { get; } = new LicenseBasicRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every name, including null or empty, so a path that descends below a
        /// license group finds nothing here.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// This is an iterator, so its body runs only when the result is enumerated, and it yields
        /// an empty sequence for a LicenseBasicRoot and for any other group alike.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var typed = currentGroup as LicenseBasicRoot;
            if (typed != null)
            {
            }
            yield break;
        }

        /// <summary>
        /// A visitor sees the five properties in the order written below; a property added here
        /// must also be added to VisitSpecificProperty, or bulk and by-name access will disagree.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var typed = currentGroup as LicenseBasicRoot;
            if (typed != null)
            {
                // The getter and setter lambdas capture typed, so whenever the visitor calls them
                // they read and write the live instance rather than a value copied at this point.
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.CurrentLicenseToken),
                    () => typed.CurrentLicenseToken.Value,
                    (string v) => typed.CurrentLicenseToken.Update(v)
                ), values);

                propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.AccountID),
                    () => typed.AccountID.Value,
                    (Guid? v) => typed.AccountID.Update(v)
                ), values);

                // LicenseStatus is a shaped value, so its lens also carries a factory that returns
                // LicenseStatus.CreateBlankSlate() for the visitor to use.
                propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(typed, nameof(LicenseBasicRoot.LicenseStatus),
                    () => typed.LicenseStatus.Value,
                    (LicenseStatus v) => typed.LicenseStatus.Update(v),
                    () => LicenseStatus.CreateBlankSlate()
                ), values);

                propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.ProblemReachingLicenseServer),
                    () => typed.ProblemReachingLicenseServer.Value,
                    (bool? v) => typed.ProblemReachingLicenseServer.Update(v)
                ), values);

                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, typed, LensPropDateTimeUTC<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.AllowRunningUntil),
                    () => typed.AllowRunningUntil.Value,
                    (DateTime? v) => typed.AllowRunningUntil.Update(v)
                ), values);
            }
        }

        /// <summary>
        /// Compares propertyName to each member name with ordinal, case-sensitive string equality.
        /// For example, "AccountID" reaches the Guid visit, while "accountId", null or an unknown
        /// name fails every test, and the method returns without calling the visitor.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var typed = currentGroup as LicenseBasicRoot;
            if (typed != null)
            {
                if (propertyName == nameof(LicenseBasicRoot.CurrentLicenseToken))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.CurrentLicenseToken),
                        () => typed.CurrentLicenseToken.Value,
                        (string v) => typed.CurrentLicenseToken.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(LicenseBasicRoot.AccountID))
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.AccountID),
                        () => typed.AccountID.Value,
                        (Guid? v) => typed.AccountID.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(LicenseBasicRoot.LicenseStatus))
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(typed, nameof(LicenseBasicRoot.LicenseStatus),
                        () => typed.LicenseStatus.Value,
                        (LicenseStatus v) => typed.LicenseStatus.Update(v),
                        () => LicenseStatus.CreateBlankSlate()
                    ), values);
                    return;
                }

                if (propertyName == nameof(LicenseBasicRoot.ProblemReachingLicenseServer))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, typed, LensPropBool<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.ProblemReachingLicenseServer),
                        () => typed.ProblemReachingLicenseServer.Value,
                        (bool? v) => typed.ProblemReachingLicenseServer.Update(v)
                    ), values);
                    return;
                }

                if (propertyName == nameof(LicenseBasicRoot.AllowRunningUntil))
                {
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, typed, LensPropDateTimeUTC<LicenseBasicRoot>.Create(typed, nameof(LicenseBasicRoot.AllowRunningUntil),
                        () => typed.AllowRunningUntil.Value,
                        (DateTime? v) => typed.AllowRunningUntil.Update(v)
                    ), values);
                    return;
                }
            }
        }
    }
}
