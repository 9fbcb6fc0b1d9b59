/*
 * Holds license state as five hosted values, all of them stored, with no subgroups or shape types,
 * and derives two flags from them. HaveLicense is true only for the Valid or Suspended status.
 * ShouldDependentServicesBeRunning is true when the status is Valid. It is also true when the
 * status is Suspended, ProblemReachingLicenseServer is true, and either there is no
 * AllowRunningUntil or the current UTC time is before it. For example, Suspended with a null
 * ProblemReachingLicenseServer gives false.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class LicenseBasicRoot : IBlipDataGroup
    {
        public BlipHostedValue<string?> CurrentLicenseToken { get; }

        public BlipHostedValue<Guid?> AccountID { get; }

        public BlipHostedValue<Common.LicenseStatus> LicenseStatus { get; }

        public BlipHostedValue<bool?> ProblemReachingLicenseServer { get; }

        public BlipHostedValue<DateTime?> AllowRunningUntil { get; }

        /// <summary>
        /// The result is declared nullable but is always true or false, and it is computed anew on
        /// each read.
        /// </summary>
        public System.Nullable<bool> HaveLicense => LicenseStatus.Value == Common.LicenseStatus.Valid || LicenseStatus.Value == Common.LicenseStatus.Suspended;

        /// <summary>
        /// Whether the dependent (non-basic) services should be running, disregarding that state changes in the admin UI
        /// where the user expects to start or stop the service there.
        /// </summary>
        public bool ShouldDependentServicesBeRunning => LicenseStatus.Value == Common.LicenseStatus.Valid ||
            (LicenseStatus.Value == Common.LicenseStatus.Suspended && (ProblemReachingLicenseServer.Value ?? false) &&
                (!AllowRunningUntil.Value.HasValue || DateTime.UtcNow < AllowRunningUntil.Value.Value));

        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            // GetStoredPropertyNames returns the same five names in the same order.
            yield return StringTable.GetPropertyName(-1584586643);
            yield return StringTable.GetPropertyName(-1584582284);
            yield return StringTable.GetPropertyName(-1584584530);
            yield return StringTable.GetPropertyName(-1584586633);
            yield return StringTable.GetPropertyName(-1584586672);
        }

        IEnumerable<string> IBlipDataGroup.GetStoredPropertyNames()
        {
            yield return StringTable.GetPropertyName(-1584586643);
            yield return StringTable.GetPropertyName(-1584582284);
            yield return StringTable.GetPropertyName(-1584584530);
            yield return StringTable.GetPropertyName(-1584586633);
            yield return StringTable.GetPropertyName(-1584586672);
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups() => Array.Empty<IBlipDataGroup>();

        /// <summary>
        /// All five properties are plain values rather than keyed collections, so no shape types
        /// are reported.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetShapeTypes() => Array.Empty<Type>();

        IBlipDataGroup IBlipDataGroup.CreateEmpty() => new LicenseBasicRoot();

        bool IBlipDataGroup.IsCollectionGroup => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => LicenseBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
