using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Obvilin.ClientCommon.Core;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// Scope of a logon rule: accounts, domains, logon types (all ticked means any) and the
    /// failure status and sub status ("0x" hexadecimal as the event shows them, or decimal;
    /// empty for any).
    /// </summary>
    public partial class WinlogonRuleScopeEditor : UserControl, IRuleScopeEditingUserControlExtra<WinlogonDetectorBundle.WinlogonDetectorRule> {
        private Action _triggerValidation = () => { };

        public WinlogonRuleScopeEditor() {
            InitializeComponent();
            lbLogonTypes.ItemsSource = WinlogonTypeViewModel.GetTypesFromIntegers(null);
        }

        public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter) {
            long? status;
            if (!TryParseStatus(txtBoxStatus.Text, out status)) {
                reporter("The status must be a number, such as 0xC000006D.");
            }
            if (!TryParseStatus(txtBoxSubStatus.Text, out status)) {
                reporter("The sub status must be a number, such as 0xC0000064.");
            }
        }

        public void UpdateUIForRule(WinlogonDetectorBundle.WinlogonDetectorRule rule, WinlogonDetectorBundle.WinlogonDetectorRule[] otherRules) {
            txtBoxAccounts.Text = RuleScopeText.FromLines(rule == null ? null : rule.Accounts);
            txtBoxDomains.Text = RuleScopeText.FromLines(rule == null ? null : rule.Domains);
            lbLogonTypes.ItemsSource = WinlogonTypeViewModel.GetTypesFromIntegers(rule == null ? null : rule.LogonTypes);
            txtBoxStatus.Text = FormatStatus(rule == null ? null : rule.Status);
            txtBoxSubStatus.Text = FormatStatus(rule == null ? null : rule.SubStatus);
        }

        public void SaveChangesToRule(WinlogonDetectorBundle.WinlogonDetectorRule rule) {
            rule.Accounts = RuleScopeText.ToLines(txtBoxAccounts.Text);
            rule.Domains = RuleScopeText.ToLines(txtBoxDomains.Text);
            var types = lbLogonTypes.Items.OfType<WinlogonTypeViewModel>().ToArray();
            // every type ticked is no restriction
            rule.LogonTypes = types.All(t => t.IsSelected) ? null : WinlogonTypeViewModel.GetDataIntegersFromTypes(types);
            long? status;
            rule.Status = TryParseStatus(txtBoxStatus.Text, out status) ? status : null;
            rule.SubStatus = TryParseStatus(txtBoxSubStatus.Text, out status) ? status : null;
        }

        public void ReadOnlyStateChanged(bool isReadOnly) {
            txtBoxAccounts.IsReadOnly = isReadOnly;
            txtBoxDomains.IsReadOnly = isReadOnly;
            lbLogonTypes.IsEnabled = !isReadOnly;
            txtBoxStatus.IsReadOnly = isReadOnly;
            txtBoxSubStatus.IsReadOnly = isReadOnly;
        }

        public void RegisterTriggerValidationAction(Action useToTriggerValidation) {
            _triggerValidation = useToTriggerValidation;
        }

        public UserControl Control {
            get { return this; }
        }

        private void Input_OnChanged(object sender, TextChangedEventArgs e) {
            _triggerValidation();
        }

        /// <summary>
        /// A status as the observations hold it: hexadecimal read as a 32-bit value.
        /// </summary>
        private static bool TryParseStatus(string text, out long? status) {
            status = null;
            text = text.Trim();
            if (text.Length == 0) return true;
            int value;
            bool parsed = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
                : int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            if (parsed) status = value;
            return parsed;
        }

        private static string FormatStatus(long? status) {
            return status == null ? string.Empty : "0x" + ((int)status.Value).ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
