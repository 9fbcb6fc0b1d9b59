/*
 * Exposes the fields of a LicenseBasicRoot to a generic property visitor, so callers can read or
 * write them without knowing the concrete type. Each field is wrapped in a typed lens built from
 * getter and setter closures over the cast group. The lens goes to the visitor method for that
 * field's type, along with the caller's values argument unchanged. The root has no sub-groups, so
 * the navigation methods return nothing, and every method does nothing when given a group of
 * another type.
 */
using Newtonsoft.Json;
using Obvilin.BlipData.Common;
using Obvilin.HT.BlipTransform;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class LicenseBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The dispatcher holds no state, so this one shared instance serves every
        /// LicenseBasicRoot.
        /// </summary>
        public static LicenseBasicRootVisitorDispatcher VisitorDispatcher { get; } = new LicenseBasicRootVisitorDispatcher();

        /// <summary>
        /// Always returns null whatever name is asked for, because there is no named child group to
        /// descend into.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, String group)
        {
            return null;
        }

        /// <summary>
        /// The type check has an empty body, so the sequence is empty for any input.
        /// </summary>
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is LicenseBasicRoot castedGroup)
            {
            }
            yield break;
        }

        /// <summary>
        /// Visits the five fields in a fixed order on every call: token, account ID, status,
        /// server-problem flag, then run-until time.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is LicenseBasicRoot castedGroup)
            {
                // The closures capture castedGroup, so a value set through the lens goes to this
                // instance's field via SetValue, and a read comes from its GetValue.
                propertyVisitor.VisitStringProperty(currentGroup, castedGroup, LensPropString<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.CurrentLicenseToken), () => castedGroup.CurrentLicenseToken.GetValue(), v => castedGroup.CurrentLicenseToken.SetValue(v)), values);
                propertyVisitor.VisitGuidProperty(currentGroup, castedGroup, LensPropGuid<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.AccountID), () => castedGroup.AccountID.GetValue(), v => castedGroup.AccountID.SetValue(v)), values);
                // The shape lens also gets a factory that returns
                // LicenseStatus.CreateBlankSlate(), which the visitor can call when it needs a
                // fresh LicenseStatus instead of the current one.
                propertyVisitor.VisitShapeProperty(currentGroup, castedGroup, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(castedGroup, nameof(LicenseBasicRoot.LicenseStatus), () => castedGroup.LicenseStatus.GetValue(), v => castedGroup.LicenseStatus.SetValue(v), () => LicenseStatus.CreateBlankSlate()), values);
                propertyVisitor.VisitBoolProperty(currentGroup, castedGroup, LensPropBool<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.ProblemReachingLicenseServer), () => castedGroup.ProblemReachingLicenseServer.GetValue(), v => castedGroup.ProblemReachingLicenseServer.SetValue(v)), values);
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, castedGroup, LensPropDateTimeUTC<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.AllowRunningUntil), () => castedGroup.AllowRunningUntil.GetValue(), v => castedGroup.AllowRunningUntil.SetValue(v)), values);
            }
        }

        /// <summary>
        /// Finds one field with case-sensitive string equality. A name that matches none of the
        /// five, such as "accountid", causes no visit and no error.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, String propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is LicenseBasicRoot castedGroup)
            {
                // Each branch builds the same lens as the matching step in VisitProperties, so a
                // single-field visit behaves like that step of a full visit.
                if (propertyName == nameof(LicenseBasicRoot.CurrentLicenseToken))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, castedGroup, LensPropString<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.CurrentLicenseToken), () => castedGroup.CurrentLicenseToken.GetValue(), v => castedGroup.CurrentLicenseToken.SetValue(v)), values);
                }
                else if (propertyName == nameof(LicenseBasicRoot.AccountID))
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, castedGroup, LensPropGuid<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.AccountID), () => castedGroup.AccountID.GetValue(), v => castedGroup.AccountID.SetValue(v)), values);
                }
                else if (propertyName == nameof(LicenseBasicRoot.LicenseStatus))
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, castedGroup, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(castedGroup, nameof(LicenseBasicRoot.LicenseStatus), () => castedGroup.LicenseStatus.GetValue(), v => castedGroup.LicenseStatus.SetValue(v), () => LicenseStatus.CreateBlankSlate()), values);
                }
                else if (propertyName == nameof(LicenseBasicRoot.ProblemReachingLicenseServer))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, castedGroup, LensPropBool<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.ProblemReachingLicenseServer), () => castedGroup.ProblemReachingLicenseServer.GetValue(), v => castedGroup.ProblemReachingLicenseServer.SetValue(v)), values);
                }
                else if (propertyName == nameof(LicenseBasicRoot.AllowRunningUntil))
                {
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, castedGroup, LensPropDateTimeUTC<LicenseBasicRoot>.Create(castedGroup, nameof(LicenseBasicRoot.AllowRunningUntil), () => castedGroup.AllowRunningUntil.GetValue(), v => castedGroup.AllowRunningUntil.SetValue(v)), values);
                }
            }
        }
    }
}
