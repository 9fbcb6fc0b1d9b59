internal sealed partial class ConditionConverter
{
    private BlipRuleManager ruleManager;

    public void SetRuleManager(BlipRuleManager manager) => ruleManager = manager;
}
