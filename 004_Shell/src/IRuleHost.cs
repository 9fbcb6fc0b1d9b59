using System;

/// <summary>
/// The rule tree editor as its menus and drag handles see it: whether an item may be dropped into
/// a group, the move and copy flags of an item over a group, and the drop itself.
/// </summary>
public interface IRuleHost
{
    bool IsRuleAllowed(Guid source, Guid target);

    void ApplyRule(Guid source, DropPosition position, bool copy, Guid target);

    (bool, bool) GetRuleState(Guid source, Guid target);
}
