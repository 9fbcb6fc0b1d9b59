/*
 * Describes an editor panel for one kind of IP list, chosen by _ListType, and supplies its label,
 * description, count badge and editor control. CreateControl builds a ListEditorControl around an
 * IPListEditorViewModel and hands it the private handlers below as callbacks. Each handler turns a
 * user edit into one message sent to the service through the connection stored in _Messages.
 * CreateControl has to run before any handler fires, because the handlers read _Messages and
 * _Control, which only CreateControl assigns. Handlers that show dialogs first recover the control
 * from a weak reference and do nothing if it has been collected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shell;
using Obvilin.BlipData.Common;
using Obvilin.Common;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed partial class IpListEditorPanel : IPanelDescriptor
{
    /// <summary>
    /// Replaced on every CreateControl call, so all handlers send through the connection of the
    /// most recently created control.
    /// </summary>
    private ICurrentValue<IServiceConfigurationConnection> _Messages;
    private IPListType _ListType;
    private readonly IReadOnlyList<(string, long)>? _PrimaryCounts;
    private readonly IReadOnlyList<(string, long)>? _SecondaryCounts;
    /// <summary>
    /// Held weakly so the panel does not keep the control alive, and it supplies the owner window
    /// for confirmation and prompt dialogs.
    /// </summary>
    private WeakReference<Control>? _Control;
    private readonly ICurrentValue<string> _Names;
    private readonly string? _EntryKey;
    private readonly IReadOnlyList<ServiceConfigurationPhase>? _RangeEntries;

    public IReadOnlyList<(string, long)>? PrimaryCounts => _PrimaryCounts;
    public IReadOnlyList<(string, long)>? SecondaryCounts => _SecondaryCounts;
    public IReadOnlyList<ServiceConfigurationPhase>? Children => _RangeEntries;

    public string Label
    {
        get
        {
            return _ListType switch
            {
                IPListType.Blocklist => "Blocklists",
                IPListType.Safelist => "Safelists",
                IPListType.GeoIPOverrideList => "Geo IP Overrides",
                _ => StringTable.Lookup(-274394913),
            };
        }
    }

    public ICurrentValue<string> GetNames() => _Names;

    public string? Group => _EntryKey;

    public string GetDescription()
    {
        return _ListType switch
        {
            IPListType.Blocklist => StringTable.Lookup(-274408254),
            IPListType.Safelist => StringTable.Lookup(-274408194),
            IPListType.GeoIPOverrideList => StringTable.Lookup(-274407653),
            _ => StringTable.Lookup(-274407617),
        };
    }

    /// <summary>
    /// Always returns a new count badge for the request, bound to this panel's list type, and never
    /// null.
    /// </summary>
    public BadgeElement? Convert(BadgeRequest request) => new IpListCountItem(request, _ListType);

    public Control CreateControl(ClientServices services, BadgeElement? badge)
    {
        ListEditorControl control = new ListEditorControl();
        IPListEditorViewModel editor = new IPListEditorViewModel(services.GetClientRoot(), services.GetSelection(), _ListType, badge);
        editor.CreateRange = _AddRange;
        editor.RemoveRanges = _RemoveRanges;
        editor.RenameRanges = _RenameRanges;
        editor.CreateList = _AddIpList2;
        editor.ListRenamer = _RenameIpList2;
        editor.ListRemover = _RemoveIpList2;
        editor.ListOpter = _UpdateIpListOpt;
        control.ViewModel = editor;
        control.AddRanges = _AddRanges;
        // Stored after the wiring above so that the callbacks can reach the service when the view
        // model invokes them later.
        _Messages = services.GetMessages();
        _Control = new WeakReference<Control>(control);
        return control;
    }

    private async Task _UpdateIpListOpt(Guid accountId, OptSetting opt)
    {
        // A three-way mapping: Default becomes null, OptIn becomes true and any other setting
        // becomes false, so the service receives no preference, an opt-in or an opt-out.
        bool? optIn = opt == OptSetting.Default ? null : opt == OptSetting.OptIn;
        _Messages.Value.SendMessage(new BlipUpdateAccountIPListOptMessageToService(accountId, optIn));
    }

    private void _RenameRanges((Guid ListId, ImmutableHashSet<Guid> EntryIds, IReadOnlyList<string> NewText) spec)
    {
        if (!_Control!.TryGetTarget(out Control? control))
            return;
        // A single new text needs no confirmation. With several, the question previews at most
        // three of them, so five texts show the first three followed by ", ...", and answering No
        // cancels.
        if (spec.NewText.Count > 1)
        {
            Window ownerWindow = Window.GetWindow(control);
            if (MessageBoxHelper.Show(ownerWindow, $"Are you sure you want to change {CountExtensions.FormatCount(spec.EntryIds.Count, "entry", StringTable.Lookup(-274413736), null)} to '{string.Join(", ", spec.NewText.Take(3))}{(spec.NewText.Count > 3 ? ", ..." : string.Empty)}'?", StringTable.Lookup(-274414303), MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
        }
        string newText = spec.NewText.First();
        // The prompt is pre-filled with the first new text, and its validator rejects submitting
        // that exact text, so the user must type a different value.
        PromptWindow.ShowPrompt(new IPromptSource<string>("Change " + CountExtensions.FormatCount(spec.EntryIds.Count, "entry", StringTable.Lookup(-274413736), null) + " to '" + newText, "Enter...", string.Empty, newText, (value, host) =>
        {
            if (value == newText) host.AddError("Name is already used by another entry.");
        }, text => text, null),
            args =>
            {
                // A cancelled prompt sends nothing; otherwise one edit message carries every
                // selected entry id with the entered text.
                if (args.HasNoValue()) return;
                BlipEditIPListEntryMessageToService changeIpListEntry2 = new(spec.ListId, spec.EntryIds.ToArray(), args.GetValue());
                _Messages.Value.SendMessage(changeIpListEntry2);
            }, Window.GetWindow(control));
    }

    private async Task _RemoveIpList2(Guid listId, string listName, int entryCount)
    {
        // Short-circuit order matters: nothing is sent if the control is gone, an empty list is
        // deleted without asking, and otherwise only an OK answer deletes it.
        if (_Control!.TryGetTarget(out Control? control2) &&
            (entryCount == 0 || MessageBoxHelper.Confirm(Window.GetWindow(control2), $"Are you sure you want to remove '{listName}' and {CountExtensions.FormatCount(entryCount, "entry", StringTable.Lookup(-274413736), null)}?", StringTable.Lookup(-274414303), StringTable.Lookup(-274414037), StringTable.Lookup(-274413991)) == MessageBoxResult.OK))
            _Messages.Value.SendMessage(new BlipDeleteIPListMessageToService(listId));
    }

    private async Task _RenameIpList2(Guid listId, string listName, string[] ipListsOfSameType)
    {
        if (!_Control!.TryGetTarget(out Control? control2))
            return;
        // This set uses invariant case-insensitive comparison, so "Office" and "OFFICE" count as
        // the same name. A clash is only a warning, while empty or unchanged names are errors.
        HashSet<string> existingNames = ipListsOfSameType.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
        PromptWindow.ShowPrompt(new IPromptSource<string>("Change list " + listName, StringTable.Lookup(-274413598), string.Empty, listName, (value, host) =>
        {
            if (string.IsNullOrWhiteSpace(value)) host.AddError("Name cannot be empty.");
            else if (value == listName) host.AddError("Name is unchanged.");
            else if (existingNames.Contains(value)) host.AddWarning("Name is already used by another list.");
            if (value.Trim().StartsWith(" ")) host.AddWarning("First space will be removed.");
        }, text => text, null), args2 =>
        {
            if (args2.HasNoValue()) return;
            _Messages.Value.SendMessage(new BlipRenameIPListMessageToService(listId, args2.GetValue()));
        }, Window.GetWindow(control2));
    }

    private void _RemoveRanges((Guid ListId, ImmutableHashSet<Guid> EntryIds) change2)
    {
        // Sends immediately, without confirmation or a check on the control, with all selected
        // entry ids in one message.
        _Messages.Value.SendMessage(new BlipRemoveFromIPListMessageToService(change2.ListId, change2.EntryIds.ToArray()));
    }

    private void _AddRange((Guid ListId, Guid EntryId, IPRange Range, string Comment, string? CountryCode) change2)
    {
        // The range is sent as its string form with the entry's comment and, for a Geo IP override, its country code.
        _Messages.Value.SendMessage(new BlipAddToIPListMessageToService(change2.ListId, change2.EntryId, change2.Range.ToString(), change2.Comment, change2.CountryCode));
    }

    private sealed partial class IpListCountItem : BadgeElement
    {
        private readonly BadgeRequest _Request;
        private readonly IPListType? _ListType;

        /// <summary>
        /// Replaces all of the panel's badges with one muted neutral badge showing the count. Each
        /// of the four count callbacks below forwards to this method unchanged.
        /// </summary>
        private void _SetCount(int count)
        {
            _Request.GetPanel().SetBadges(new Badge[] { new Badge(BadgeStyle.ItemCountMutedNeutral, count.ToString(StringTable.Lookup(-274345634)), null, null, null, BadgeStyle2.Badge) });
        }

        public override void Execute()
        {
        }

        public override void Dispose()
        {
        }

        private void _OnBlocklistCount(int count) => _SetCount(count);
        private void _OnSafelistCount(int count) => _SetCount(count);
        private void _OnGeoOverrideCount(int count) => _SetCount(count);
        private void _OnTotalCount(int count) => _SetCount(count);
    }
}
