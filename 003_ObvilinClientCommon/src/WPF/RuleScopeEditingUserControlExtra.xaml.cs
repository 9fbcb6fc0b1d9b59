namespace Obvilin.ClientCommon.WPF
{
	using System.Windows.Controls;
    using Obvilin.Client;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// Extends a rule-scope editing control so that its UI can be updated from one rule together
    /// with the other rules.
    /// </summary>
    public interface IRuleScopeEditingUserControlExtra<TRule>
        : IRuleScopeEditingUserControl<TRule>
    {
        void UpdateUIForRule(TRule rule, TRule[] otherRules);
    }
}
