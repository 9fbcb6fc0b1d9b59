/*
 * Registers the blip data shape types of this namespace and builds default instances for the types
 * that support them. Types holds every shape class in one fixed array. CreateBlankSlateIfShape
 * matches a generic type argument against a subset of eight of those types and calls the matching
 * type's CreateBlankSlate factory. The flag returned with the value lets callers tell an unmatched
 * type apart from a real blank instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    internal static class AllShapes
    {
        /// <summary>
        /// Built once by the static initializer and handed out as an IReadOnlyList. It lists 36
        /// types, including GlobalBlockListCandidate, RulesReloadInfo and TranslationString from
        /// the neighbouring file.
        /// </summary>
        public static IReadOnlyList<Type> Types { get; } = new Type[] {
            typeof(Obvilin.BlipData.Common.InitializationError), typeof(Obvilin.BlipData.Common.AvailableBlockingProvider),
            typeof(Obvilin.BlipData.Common.LicenseStatus), typeof(Obvilin.BlipData.Common.IdentityCertificates), typeof(Obvilin.BlipData.Common.CertificateInfo),
            typeof(Obvilin.BlipData.Common.ConnectedTag), typeof(Obvilin.BlipData.Common.Safelist), typeof(Obvilin.BlipData.Common.SafelistEntry),
            typeof(Obvilin.BlipData.Common.Blocklist), typeof(Obvilin.BlipData.Common.BlocklistEntry), typeof(Obvilin.BlipData.Common.GeoIPOverrideList),
            typeof(Obvilin.BlipData.Common.GeoIPOverrideListEntry), typeof(Obvilin.BlipData.Common.DetectorInfo), typeof(Obvilin.BlipData.Common.DetectorExtraFieldInfo),
            typeof(Obvilin.BlipData.Common.EnumeratedValueGroup), typeof(Obvilin.BlipData.Common.EnumeratedValue), typeof(Obvilin.BlipData.Common.MaxMindSettings),
            typeof(Obvilin.BlipData.Common.DetectorSettings), typeof(Obvilin.BlipData.Common.RuleInfo), typeof(Obvilin.BlipData.Common.RuleGroupInfo),
            typeof(Obvilin.BlipData.Common.SMTPSettings), typeof(Obvilin.BlipData.Common.ReportRecipients), typeof(Obvilin.BlipData.Common.RequiredCapability),
            typeof(Obvilin.BlipData.Common.AdditionalCapability), typeof(Obvilin.BlipData.Common.ContinuousBlockInfo), typeof(Obvilin.BlipData.Common.ContextObservationInfo),
            typeof(Obvilin.BlipData.Common.RelayConnectedServer), typeof(Obvilin.BlipData.Common.RelayRTTInfo), typeof(Obvilin.BlipData.Common.LatestIPObservation),
            typeof(Obvilin.BlipData.Common.PardonInfo), typeof(Obvilin.BlipData.Common.GlobalBlockListCandidate), typeof(Obvilin.BlipData.Common.RulesReloadInfo),
            typeof(Obvilin.BlipData.Common.TranslationString), typeof(Obvilin.BlipData.Common.AvailableUpgradeOption),
            typeof(Obvilin.BlipData.Common.StartedUpgradeOption), typeof(Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure)
        };
        /// <summary>
        /// Compares typeof(T) against each supported type in turn and returns the first match's
        /// blank instance with true. For example, T = SMTPSettings gives
        /// (SMTPSettings.CreateBlankSlate(), true), while T = GlobalBlockListCandidate matches
        /// nothing and gives (null, false). Only exact type equality counts, so a subclass of a
        /// listed type is not matched.
        /// </summary>
        internal static (T, bool) CreateBlankSlateIfShape<T>()
        {
            // The cast through Object is needed because the compiler cannot convert a concrete
            // type to an unconstrained T directly. It succeeds at run time because typeof(T) was
            // just checked to be that type.
            if (typeof(T) == typeof(Obvilin.BlipData.Common.LicenseStatus)) { return ((T)(Object)Obvilin.BlipData.Common.LicenseStatus.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.IdentityCertificates)) { return ((T)(Object)Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.CertificateInfo)) { return ((T)(Object)Obvilin.BlipData.Common.CertificateInfo.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.MaxMindSettings)) { return ((T)(Object)Obvilin.BlipData.Common.MaxMindSettings.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.DetectorSettings)) { return ((T)(Object)Obvilin.BlipData.Common.DetectorSettings.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.SMTPSettings)) { return ((T)(Object)Obvilin.BlipData.Common.SMTPSettings.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.ReportRecipients)) { return ((T)(Object)Obvilin.BlipData.Common.ReportRecipients.CreateBlankSlate(), true); }
            if (typeof(T) == typeof(Obvilin.BlipData.Common.RelayRTTInfo)) { return ((T)(Object)Obvilin.BlipData.Common.RelayRTTInfo.CreateBlankSlate(), true); }
            // default(T) is null for reference types and the zero value for value types, so
            // callers must rely on the false flag, not the value, to learn that no blank slate
            // exists.
            return (default(T), false);
        }
    }
}
