using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core {
    /// <summary>
    /// Management UI for the country meta detector: its rule scope is the country selection; it
    /// adds nothing to the access log.
    /// </summary>
    internal class CountryMetaConcreteManagementUI : IDetectorUIInterface<CountryMetaDetectorBundle.CountryMetaDetectorRule, CountryMetaDetectorObservation> {
        public IRuleScopeEditingUserControl<CountryMetaDetectorBundle.CountryMetaDetectorRule> GetRuleScopeEditor() {
            return new CountryMetaRuleScopeEditor();
        }

        public bool ShouldProvideStandardConditionEditorForObservationField(string storeName) {
            return false;
        }

        public IConditionEditing<CountryMetaDetectorObservation>[] GetConditionEditors() {
            return null;
        }
    }
}
