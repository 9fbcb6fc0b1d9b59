namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Windows.Controls;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// Takes one validation error of a rule's scope.
    /// </summary>
    public delegate void RuleScopeEditingValidationErrorReporter(string error);

    /// <summary>
    /// A control that edits the detector-specific scope of a rule of type TRule.
    /// </summary>
    public interface IRuleScopeEditingUserControl<TRule>
    {
        void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter);
        void SaveChangesToRule(TRule rule);
        void ReadOnlyStateChanged(bool isReadOnly);
        void RegisterTriggerValidationAction(Action useToTriggerValidation);
        UserControl Control { get; }
    }

    /// <summary>
    /// A rule-scope editor as the detector rule editor sees it, whatever the rule type.
    /// </summary>
    public interface IRuleScopeEditingUserControlNonSpecific
    {
        void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter);
        void UpdateUIForRule(BaseRule rule, BaseRule[] otherRules);
        void SaveChangesToRule(BaseRule rule);
        void ReadOnlyStateChanged(bool isReadOnly);
        void RegisterTriggerValidationAction(Action useToTriggerValidation);
        bool HideFailureWindow { get; }
        UserControl Control { get; }
    }
}

namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Linq;

    /// <summary>
    /// A rule scope list as a text box shows it: one entry per line; no entries means no
    /// restriction (null).
    /// </summary>
    internal static class RuleScopeText
    {
        public static string[] ToLines(string text)
        {
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            return lines.Length == 0 ? null : lines;
        }

        public static string FromLines(string[] lines)
        {
            return lines == null ? string.Empty : string.Join(Environment.NewLine, lines);
        }
    }
}
