using System;
using System.Windows.Controls;
using Obvilin.ClientCommon.Core;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// Scope of a database logon rule: the accounts it applies to.
    /// </summary>
    public partial class SQLRuleScopeEditor : UserControl, IRuleScopeEditingUserControlExtra<SQLLogonDetectorBundle.SQLLogonDetectorRule> {
        private Action _triggerValidation = () => { };

        public SQLRuleScopeEditor() {
            InitializeComponent();
        }

        public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter) {
        }

        public void UpdateUIForRule(SQLLogonDetectorBundle.SQLLogonDetectorRule rule, SQLLogonDetectorBundle.SQLLogonDetectorRule[] otherRules) {
            txtBoxAccounts.Text = RuleScopeText.FromLines(rule == null ? null : rule.Accounts);
        }

        public void SaveChangesToRule(SQLLogonDetectorBundle.SQLLogonDetectorRule rule) {
            rule.Accounts = RuleScopeText.ToLines(txtBoxAccounts.Text);
        }

        public void ReadOnlyStateChanged(bool isReadOnly) {
            txtBoxAccounts.IsReadOnly = isReadOnly;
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
