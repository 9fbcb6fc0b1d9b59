using System;
using Obvilin.Service.Shared;
using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The rule editor's tree: the root's rule groups, each group's rules. It holds the moves a drag
/// of a group or a rule sends; the Actipro stand-in has no drag members for it to call them from.
/// </summary>
public sealed class BlipTreeDropHandler : TreeListBoxItemAdapter
{
    private readonly Action<BlipMoveRuleGroupMessageToService> moveRuleGroup;
    private readonly Action<BlipMoveRuleMessageToService> moveRule;

    public BlipTreeDropHandler(Action<BlipMoveRuleGroupMessageToService> moveRuleGroup, Action<BlipMoveRuleMessageToService> moveRule)
    {
        this.moveRuleGroup = moveRuleGroup;
        this.moveRule = moveRule;
    }

    public override bool CanHaveChildren(TreeListBox ownerControl, object item) => item is BlipCounter || item is FontTheme;

    public override System.Collections.IEnumerable GetChildren(TreeListBox ownerControl, object item) => item switch
    {
        BlipCounter root => root.GetBlips(),
        FontTheme group => group.GetEntries(),
        _ => null,
    };
}
