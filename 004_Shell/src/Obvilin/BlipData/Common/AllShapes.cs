/*
 * Lists, in a fixed order, the types that make up the shape set of AllShapes. All fourteen types
 * with a blank-slate branch in CreateBlankSlateIfShape are among these forty-two entries.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common;

static partial class AllShapes
{
    /// <summary>
    /// The array is built once, when the class is initialized, and is exposed only as
    /// IReadOnlyList, which offers indexing and enumeration but no setter. Adding a type here does
    /// not give it a blank-slate branch. That branch lives separately in CreateBlankSlateIfShape.
    /// </summary>
    public static IReadOnlyList<Type> Types { get; } = new Type[]
    {
        typeof (InitializationError),
        typeof (AvailableBlockingProvider),
        typeof (AvailableUpgradeOption),
        typeof (StartedUpgradeOption),
        typeof (AttemptedUpgradeOptionFailure),
        typeof (PreviousUpgradeResult),
        typeof (LicenseStatus),
        typeof (IdentityCertificates),
        typeof (CertificateInfo),
        typeof (ConnectedTag),
        typeof (Safelist),
        typeof (SafelistEntry),
        typeof (Blocklist),
        typeof (BlocklistEntry),
        typeof (GeoIPOverrideList),
        typeof (GeoIPOverrideListEntry),
        typeof (DetectorInfo),
        typeof (DetectorExtraFieldInfo),
        typeof (EnumeratedValueGroup),
        typeof (EnumeratedValue),
        typeof (MaxMindSettings),
        typeof (DetectorSettings),
        typeof (RuleInfo),
        typeof (RuleGroupInfo),
        typeof (SMTPSettings),
        typeof (ReportRecipients),
        typeof (DistributedBlockSettings),
        typeof (SharedBlockSettings),
        typeof (LocalNetwork),
        typeof (AccountIPList),
        typeof (RequiredCapability),
        typeof (AdditionalCapability),
        typeof (ShadowAccountIPListEntry),
        typeof (ContinuousBlockInfo),
        typeof (ContextObservationInfo),
        typeof (RelayConnectedServer),
        typeof (RelayRTTInfo),
        typeof (LatestIPObservation),
        typeof (PardonInfo),
        typeof (GlobalBlockListCandidate),
        typeof (RulesReloadInfo),
        typeof (TranslationString),
    };
}
