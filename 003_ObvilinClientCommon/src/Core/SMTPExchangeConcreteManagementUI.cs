/*
 * Supplies the SMTP Exchange detector's management UI parts: a rule scope editor, the standard
 * condition editor only for the Connectors field, and no custom condition editors.
 */
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using System.Net.Sockets;

namespace Obvilin.ClientCommon.Core {
    internal class SMTPExchangeConcreteManagementUI : IDetectorUIInterface<SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule, SMTPExchangeDetectorObservation> {
        public SMTPExchangeConcreteManagementUI() {
        }

        public IRuleScopeEditingUserControl<SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule> GetRuleScopeEditor() {
            return new SMTPExchangeRuleScopeEditor();
        }

        public bool ShouldProvideStandardConditionEditorForObservationField(string storeName) {
            // Exact, case-sensitive comparison; every other field name returns false.
            return storeName == "Connectors";
        }

        public IConditionEditing<SMTPExchangeDetectorObservation>[] GetConditionEditors() {
            return null;
        }
    }
}
