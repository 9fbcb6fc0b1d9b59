using System;
using System.Windows.Controls;
using Obvilin.ClientCommon.Core;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// Scope of a mail submission rule: the connectors it applies to.
    /// </summary>
    public partial class SMTPExchangeRuleScopeEditor : UserControl, IRuleScopeEditingUserControlExtra<SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule> {
        private Action _triggerValidation = () => { };

        public SMTPExchangeRuleScopeEditor() {
            InitializeComponent();
        }

        public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter) {
        }

        public void UpdateUIForRule(SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule rule, SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule[] otherRules) {
            txtBoxConnectors.Text = RuleScopeText.FromLines(rule == null ? null : rule.Connectors);
        }

        public void SaveChangesToRule(SMTPExchangeDetectorBundle.SMTPExchangeDetectorRule rule) {
            rule.Connectors = RuleScopeText.ToLines(txtBoxConnectors.Text);
        }

        public void ReadOnlyStateChanged(bool isReadOnly) {
            txtBoxConnectors.IsReadOnly = isReadOnly;
        }

        public void RegisterTriggerValidationAction(Action useToTriggerValidation) {
            _triggerValidation = useToTriggerValidation;
        }

        public UserControl Control {
            get { return this; }
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e) {
            _triggerValidation();
        }
    }
}
