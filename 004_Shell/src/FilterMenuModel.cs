/*
 * Builds WPF context menus from which a user adds filter nodes, and decides whether a node may be
 * placed under a parent. The constructor groups the condition contexts by DetectorInfoId into
 * MenuGroup values, each headed by the first extra whose GetName() matches that key.
 * BuildGroupMenu turns those groups into menu entries whose clicks create nodes through the
 * supplied callback. BuildContextMenu offers the three combinator nodes, and IsAllowed enforces a
 * depth limit and keeps Clear and Any nodes from appearing twice among siblings. Every node
 * created here is stamped with the id given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Shell;
using Obvilin.Service.Shared;

public sealed class FilterMenuModel
{
    private readonly ImmutableList<MenuGroup> groups;
    private readonly ImmutableList<ConditionContext> items;
    private readonly ImmutableList<NamedValueGroups> extras;
    private readonly Guid id;
    private readonly IRuleHost source;
    public FilterMenuModel(ImmutableList<ConditionContext> items, ImmutableList<NamedValueGroups> extras, Guid id, IRuleHost source, string? label)
    {
        this.items = items;
        // The null key is mapped to the sort key "~", and every other key to "\0" followed by the
        // key. A key with no matching extra still gets a MenuGroup, but its header is null.
        groups = items.GroupBy(d => d.DetectorInfoId).OrderBy(d => d.Key is null ? "~" : "\0" + d.Key).Select(d
            => new MenuGroup(d.Key is null ? null : extras.FirstOrDefault(e => e.GetName() == d.Key), d.ToImmutableList())).ToImmutableList();
        this.extras = extras;
        this.id = id;
        this.source = source;
        Label = label;
    }
    /// <summary>
    /// Used by IsAllowed as a depth ceiling rather than as an item count.
    /// </summary>
    public int MaxItemCount() => 5;
    public ImmutableList<MenuGroup> GetGroups() => groups;
    public ImmutableList<ConditionContext> GetItems() => items;
    public ImmutableList<NamedValueGroups> GetExtras() => extras;
    public Guid GetId() => id;
    public IRuleHost GetSource() => source;
    public string? Label { get; }
    /// <summary>
    /// Hands the callback a TypedValueEntry built from a "Custom point" record with an empty
    /// RuleValue and no operator flags.
    /// </summary>
    public void ApplyDefault(Action<IFilterNodeModel> callback)
        => callback(new TypedValueEntry(new ServiceConfigRecord(null, "Custom point", default, new RuleValue(string.Empty), ConditionComponentFieldOperatorFlags.None, null), this.GetId()));
    public void BuildContextMenu(ContextMenu menu, Action<IFilterNodeModel>? callback, Action<CriteriaGroupView.CriteriaKind>? scopeCallback)
    {
        MenuItem
            allItem = new MenuItem { Header = "All dice" },
            anyItem = new MenuItem { Header = "Any dice" },
            noneItem = new MenuItem { Header = "Clear list" };
        var menuItems = menu.Items;
        menuItems.Add(allItem);
        menuItems.Add(anyItem);
        menuItems.Add(noneItem);
        // When a node callback is given, it alone runs and the scope callback is skipped. The
        // other two items invoke whichever callbacks are present.
        allItem.Click += (sender, args) =>
        {
            if (callback != null)
            {
                callback(new AllAndCommand(new IFilterNodeModel[0], this.GetId()));
                return;
            }

            scopeCallback?.Invoke(CriteriaGroupView.CriteriaKind.AllAnd);
        };
        anyItem.Click += (sender, args) =>
        {
            callback?.Invoke(new AllGroup(new IFilterNodeModel[0], this.GetId()));
            scopeCallback?.Invoke(CriteriaGroupView.CriteriaKind.AnyOr);
        };
        noneItem.Click += (sender, args) =>
        {
            callback?.Invoke(new AnyGroup(new IFilterNodeModel[0], this.GetId()));
            scopeCallback?.Invoke(CriteriaGroupView.CriteriaKind.None);
        };
    }
    public bool IsAllowed(TreeNodeBase parent, int depth, IFilterNodeModel node, bool includeAll)
    {
        // The combined depth may reach 5 but not exceed it. For example, a node of depth 2 at
        // depth 3 gives 5 and passes, while at depth 4 it gives 6 and is rejected.
        if (node.GetDepth() + depth > this.MaxItemCount())
            return false;
        NodeKind kind = GetKind(node);
        // Only Clear and Any nodes are limited to one per parent; nodes of every other kind skip
        // the sibling check.
        if (kind is not NodeKind.None)
        {
            // Unless includeAll is set, children equal to the node under GetId are left out, so a
            // node is not counted as its own duplicate.
            var siblingKinds = parent.GetChildItems().Where(h => includeAll || h.GetId() != node.GetId()).Select(GetKind);
            if (siblingKinds.Contains(kind))
                return false;
        }

        return true;
        // An Any node is a TypedValueEntry on the boolean field's identifier with no display name.
        static NodeKind GetKind(IFilterNodeModel model) => model switch
        {
            ClearCommand => NodeKind.Clear,
            TypedValueEntry entry when entry.Context().ServiceUrl == RuleTreeEditor.GetBooleanField().Identifier && entry.Context().DisplayName == null => NodeKind.Any,
            _ => NodeKind.None
        };
    }
    public void BuildGroupMenu(ContextMenu menu, Action<IFilterNodeModel> callback, DetectorNameResolver resolver)
    {
        var clearItem = new MenuItem { Header = "Clear" };
        clearItem.Click += (sender, args) =>
        {
            callback(IFilterNodeModel.FromMessage(new EmptyCondition(string.Empty), this.GetId()));
        };
        // The Clear item carries a tag with no selection.
        clearItem.Tag = new SelectionTag(null);
        menu.Items.Add(clearItem);
        var booleanField = RuleTreeEditor.GetBooleanField();
        RuleTreeEditor.GetTimestampField();
        foreach (var group in this.GetGroups())
        {
            // A group whose header is null, including one whose key matched no extra, is treated
            // as ungrouped: its entries go straight into the menu in their original order,
            // followed by a separator.
            var isUngrouped = group.Header == null;
            var groupItem = isUngrouped ? null : new MenuItem { Header = resolver.ResolveDetectorName("-- {0}", group.Header!.GetName()) };
            if (!isUngrouped)
            {
                menu.Items.Add(groupItem);
            }

            var entryItems = new List<MenuItem>();
            foreach (var entry in group.GetEntries())
            {
                // The boolean field is recognised by reference identity, not by value. It is
                // labelled "Any" and tagged with itself.
                var header = ReferenceEquals(booleanField, entry)
                    ? "Any"
                    : resolver.ResolveExtraFieldName("-- {0}", entry.DetectorInfoId ?? string.Empty, entry.Identifier);
                MenuItem entryItem = new MenuItem { Header = header };
                if (ReferenceEquals(entry, booleanField))
                {
                    entryItem.Tag = new SelectionTag(booleanField);
                }

                entryItem.Click += (sender, args) =>
                {
                    // Each click creates a fresh node, stamped with this menu's id.
                    IFilterNodeModel model = entry.CreateNode(this.GetId());
                    callback(model);
                };
                entryItems.Add(entryItem);
            }

            if (isUngrouped)
            {
                foreach (var item in entryItems)
                {
                    menu.Items.Add(item);
                }
            }
            else
            {
                // Entries of a headed group are sorted by their header text inside the group's
                // submenu.
                foreach (MenuItem item in entryItems.OrderBy(cx => cx.Header))
                {
                    groupItem!.Items.Add(item);
                }
            }

            if (isUngrouped)
            {
                menu.Items.Add(new Separator());
            }
        }
    }

    private enum NodeKind
    {
        None,
        Clear,
        Any
    }

    /// <summary>
    /// Stored in a menu item's Tag to record which condition that item stands for.
    /// </summary>
    public sealed class SelectionTag
    {
        private readonly ConditionContext? selected;
        public SelectionTag(ConditionContext? selected)
        {
            this.selected = selected;
        }

        public ConditionContext? GetSelected() => selected;
    }

    /// <summary>
    /// A null header marks the ungrouped entries.
    /// </summary>
    public sealed class MenuGroup
    {
        private readonly NamedValueGroups? header;
        private readonly ImmutableList<ConditionContext> entries;
        public MenuGroup(NamedValueGroups? header, ImmutableList<ConditionContext> entries)
        {
            this.header = header;
            this.entries = entries;
        }

        public NamedValueGroups? Header => header;
        public ImmutableList<ConditionContext> GetEntries() => entries;
    }
}
