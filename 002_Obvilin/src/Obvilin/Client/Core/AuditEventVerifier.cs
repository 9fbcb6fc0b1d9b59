/*
 * Runs the audit policy check for Winlogon rules when a Winlogon detector is registered. It builds
 * that detector's rule repository and passes the repository's HasAnyActiveRules to the shared
 * ClientCommon method of the same name.
 */
using System.Windows;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client.Core
{
    internal class AuditEventVerifier
    {
        public static void VerifyAuditPolicyIfAnyWinlogonDetectorRules(Universe universe, Window window, bool displayedAutomatically)
        {
            var detectorMetadata = AllKnownDetectors.GetDetectorByName("Winlogon");
            // A null lookup means no Winlogon detector is known, and then nothing is checked.
            if (detectorMetadata != null)
            {
                var ruleRepositoryFactory = new DetectorRuleRepositoryFactory(universe.RepositoryFactory);
                var ruleRepository = ruleRepositoryFactory.GetNonSpecificRepository(detectorMetadata.DetectorName, detectorMetadata.ObservationTypeName, detectorMetadata.RuleCriteriaFields);

                Obvilin.ClientCommon.Core.AuditEventVerifier.VerifyAuditPolicyIfAnyWinlogonDetectorRules(ruleRepository.HasAnyActiveRules, window, displayedAutomatically);
            }
        }
    }
}
