/*
 * Lets a property visitor read and write the five values of a LicenseBasicRoot group. It wraps
 * each value in a lens built from getter and setter lambdas. The group has no subgroups, so lookup
 * returns null and enumeration yields nothing. VisitProperties passes all five lenses to the
 * visitor in a fixed order, while VisitSpecificProperty passes only the one whose name matches.
 * Both methods do nothing when the group is not a LicenseBasicRoot. One shared instance is exposed
 * through the static VisitorDispatcher property.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;


namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Has no instance fields, so a single instance can serve every LicenseBasicRoot at once.
    /// </summary>
    internal class 
        LicenseBasicRootVisitorDispatcher
        : IBlipDataGroupVisitorDispatcher
    {
        public LicenseBasicRootVisitorDispatcher()
        {
        }

        /// <summary>
        /// Shared instance that the group type hands out to callers, so no dispatcher is created
        /// per visit.
        /// </summary>
        public static
        LicenseBasicRootVisitorDispatcher
        VisitorDispatcher
        {
            get;
        }
            = new LicenseBasicRootVisitorDispatcher();

        public
        (BlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher subGroupVisitorDispatcher)?
        FindSubGroup(BlipDataGroup currentGroup, string group)
        {
            // No name matches a subgroup, so every lookup returns null instead of throwing.
            return null;
        }

        public
        IEnumerable<(BlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher subGroupVisitorDispatcher)>
        EnumerateSubGroups(BlipDataGroup currentGroup)
        {
            // The sequence is always empty, so a walk of the tree stops at this group.
            yield break;
        }



        /// <summary>
        /// Visits, in order, CurrentLicenseToken, Account0ID, LicenseStatus,
        /// ProblemReachingLicenseServer and AllowRunningUntil, and passes the same values argument
        /// to every call.
        /// </summary>
        public void VisitProperties(
            BlipDataGroup currentGroup,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values
            )
        {
            // Any other group type falls through and nothing is visited.
            if (currentGroup is LicenseBasicRoot currentLicenseBasicRoot)
            {
                // The lambdas capture the group itself and read or assign .Value only when the
                // visitor calls them, so the visitor sees live values, and writes go straight into
                // the group's observable values.
                propertyVisitor.VisitStringProperty(currentGroup, currentLicenseBasicRoot, LensPropString<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                    "CurrentLicenseToken",
                    getNullableString: () => currentLicenseBasicRoot.CurrentLicenseToken.Value,
                    setNullableString: (newValue) => currentLicenseBasicRoot.CurrentLicenseToken.Value = newValue
                    ), values);
                // The visitor sees the name Account0ID, which is backed by the AccountID value.
                // Any rename must also change the matching string in VisitSpecificProperty.
                propertyVisitor.VisitGuidProperty(currentGroup, currentLicenseBasicRoot, LensPropGuid<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                    "Account0ID",
                    getNullableGuid: () => currentLicenseBasicRoot.AccountID.Value,
                    setNullableGuid: (newValue) => currentLicenseBasicRoot.AccountID.Value = newValue
                    ), values);
                // Unlike the scalar lenses, the shape lens also gets a factory that builds a blank
                // LicenseStatus for when the visitor needs a default object.
                propertyVisitor.VisitShapeProperty(currentGroup, currentLicenseBasicRoot, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(currentLicenseBasicRoot,
                    "LicenseStatus",
                    getShape: () => currentLicenseBasicRoot.LicenseStatus.Value,
                    setShape: (newValue) => currentLicenseBasicRoot.LicenseStatus.Value = newValue,
                    createDefaultShape: () => LicenseStatus.CreateBlankSlate()
                    ), values);
                // Nullable bool, so the visitor can also store null, not only true or false.
                propertyVisitor.VisitBoolProperty(currentGroup, currentLicenseBasicRoot, LensPropBool<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                    "ProblemReachingLicenseServer",
                    getNullableBool: () => currentLicenseBasicRoot.ProblemReachingLicenseServer.Value,
                    setNullableBool: (newValue) => currentLicenseBasicRoot.ProblemReachingLicenseServer.Value = newValue
                    ), values);
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, currentLicenseBasicRoot, LensPropDateTimeUTC<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                    "AllowRunningUntil",
                    getNullableDateTimeUTC: () => currentLicenseBasicRoot.AllowRunningUntil.Value,
                    setNullableDateTimeUTC: (newValue) => currentLicenseBasicRoot.AllowRunningUntil.Value = newValue
                    ), values);
            }
        } // VisitProperties


        /// <summary>
        /// Visits at most one property. The name is compared with == on strings, which is exact and
        /// case-sensitive. An unknown name, or a group of another type, causes no call at all.
        /// </summary>
        public void VisitSpecificProperty(
            BlipDataGroup currentGroup,
            string propertyName,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is LicenseBasicRoot currentLicenseBasicRoot)
            {
                // These names must stay identical to the ones passed in VisitProperties, or a name
                // listed there could never be reached here.
                if (propertyName == "CurrentLicenseToken")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, currentLicenseBasicRoot, LensPropString<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                        "CurrentLicenseToken",
                        getNullableString: () => currentLicenseBasicRoot.CurrentLicenseToken.Value,
                        setNullableString: (newValue) => currentLicenseBasicRoot.CurrentLicenseToken.Value = newValue
                        ), values);
                    return;
                }
                else if (propertyName == "Account0ID")
                {
                    // A request for AccountID does not match; only Account0ID selects this value.
                    propertyVisitor.VisitGuidProperty(currentGroup, currentLicenseBasicRoot, LensPropGuid<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                        "Account0ID",
                        getNullableGuid: () => currentLicenseBasicRoot.AccountID.Value,
                        setNullableGuid: (newValue) => currentLicenseBasicRoot.AccountID.Value = newValue
                        ), values);
                    return;
                }
                else if (propertyName == "LicenseStatus")
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, currentLicenseBasicRoot, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(currentLicenseBasicRoot,
                        "LicenseStatus",
                        getShape: () => currentLicenseBasicRoot.LicenseStatus.Value,
                        setShape: (newValue) => currentLicenseBasicRoot.LicenseStatus.Value = newValue,
                        createDefaultShape: () => LicenseStatus.CreateBlankSlate()
                        ), values);
                    // Each branch returns right after its one visit, so at most one property is
                    // visited per call.
                    return;
                }
                else if (propertyName == "ProblemReachingLicenseServer")
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, currentLicenseBasicRoot, LensPropBool<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                        "ProblemReachingLicenseServer",
                        getNullableBool: () => currentLicenseBasicRoot.ProblemReachingLicenseServer.Value,
                        setNullableBool: (newValue) => currentLicenseBasicRoot.ProblemReachingLicenseServer.Value = newValue
                        ), values);
                    return;
                }
                else if (propertyName == "AllowRunningUntil")
                {
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, currentLicenseBasicRoot, LensPropDateTimeUTC<LicenseBasicRoot>.Create(currentLicenseBasicRoot,
                        "AllowRunningUntil",
                        getNullableDateTimeUTC: () => currentLicenseBasicRoot.AllowRunningUntil.Value,
                        setNullableDateTimeUTC: (newValue) => currentLicenseBasicRoot.AllowRunningUntil.Value = newValue
                        ), values);
                    return;
                }
            }
        } // VisitSpecificProperty


    } // LicenseBasicRootVisitorDispatcher
} // Obvilin.BlipData.ObvilinService.Client
