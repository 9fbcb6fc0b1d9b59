/*
 * Returns a fresh blank-slate instance of the requested type T for the fourteen shapes that have a
 * CreateBlankSlate factory, and reports through the bool whether T was one of them. Each check
 * compares exact types, so a subclass or any other type falls through to the fallback.
 */
namespace Obvilin.BlipData.Common;

partial class AllShapes
{
    /// <summary>
    /// Only the bool tells a match from a miss. On a miss the first item is default(T), which is
    /// null for a reference type and a zero value for a value type. For example, T = LicenseStatus
    /// returns (LicenseStatus.CreateBlankSlate(), true).
    /// </summary>
    internal static (T, bool) CreateBlankSlateIfShape<T> ()
    {
        if (typeof (T) == typeof (StartedUpgradeOption))
        {
            // The value is boxed to object before the cast because C# has no direct conversion
            // from a concrete type to an unconstrained T. The typeof check above guarantees that
            // the cast succeeds.
            return ((T) (object) StartedUpgradeOption.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (AttemptedUpgradeOptionFailure))
        {
            return ((T) (object) AttemptedUpgradeOptionFailure.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (PreviousUpgradeResult))
        {
            return ((T) (object) PreviousUpgradeResult.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (LicenseStatus))
        {
            return ((T) (object) LicenseStatus.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (IdentityCertificates))
        {
            return ((T) (object) IdentityCertificates.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (CertificateInfo))
        {
            return ((T) (object) CertificateInfo.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (MaxMindSettings))
        {
            return ((T) (object) MaxMindSettings.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (DetectorSettings))
        {
            return ((T) (object) DetectorSettings.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (SMTPSettings))
        {
            return ((T) (object) SMTPSettings.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (ReportRecipients))
        {
            return ((T) (object) ReportRecipients.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (DistributedBlockSettings))
        {
            return ((T) (object) DistributedBlockSettings.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (SharedBlockSettings))
        {
            return ((T) (object) SharedBlockSettings.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (LocalNetwork))
        {
            return ((T) (object) LocalNetwork.CreateBlankSlate (), true);
        }
        if (typeof (T) == typeof (RelayRTTInfo))
        {
            return ((T) (object) RelayRTTInfo.CreateBlankSlate (), true);
        }
        // Shapes listed in Types that have no branch above, such as Safelist or RuleInfo, end up
        // here with a default item and false.
        return (default(T), false);
    }
}
