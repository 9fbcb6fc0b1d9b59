/*
 * Holds one internal constant naming the observationDetail log section.
 */
namespace Obvilin.ClientCommon
{
    internal class ObservationDetailSection
    {
        internal const string ObservationDetailLogSection = "observationDetail";
    }
}
