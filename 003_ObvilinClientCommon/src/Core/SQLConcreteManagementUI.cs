/*
 * Supplies the SQL logon detector's management UI parts: a rule scope editor, no standard
 * condition editor for any observation field, and null for custom condition editors.
 */
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core {
    internal class SQLConcreteManagementUI : IDetectorUIInterface<SQLLogonDetectorBundle.SQLLogonDetectorRule, SQLLogonDetectorObservation> {
        public SQLConcreteManagementUI() {
        }

        public IRuleScopeEditingUserControl<SQLLogonDetectorBundle.SQLLogonDetectorRule> GetRuleScopeEditor() {
            return new SQLRuleScopeEditor();
        }

        public bool ShouldProvideStandardConditionEditorForObservationField(string storeName) {
            return false;
        }

        public IConditionEditing<SQLLogonDetectorObservation>[] GetConditionEditors() {
            return null;
        }
    }
}
