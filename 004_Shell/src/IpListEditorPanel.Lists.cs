using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shell;
using Obvilin.BlipData.Common;
using Obvilin.Common;
using Obvilin.Service.Shared;

public sealed partial class IpListEditorPanel
{
    /// <summary>
    /// Asks for the new list's name (checked as a rename is, against the lists of the same type)
    /// and sends the new list with a fresh ID. A collected control asks nothing.
    /// </summary>
    private async Task _AddIpList2(string[] ipListsOfSameType)
    {
        if (!_Control!.TryGetTarget(out Control? control2))
            return;
        HashSet<string> existingNames = ipListsOfSameType.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
        PromptWindow.ShowPrompt(new IPromptSource<string>(Label, StringTable.Lookup(-274413598), string.Empty, string.Empty, (value, host) =>
        {
            if (string.IsNullOrWhiteSpace(value)) host.AddError("Name cannot be empty.");
            else if (existingNames.Contains(value)) host.AddWarning("Name is already used by another list.");
        }, text => text, null), args =>
        {
            if (args.HasNoValue()) return;
            // IPListType and BlipIPListType share their numbers.
            _Messages.Value.SendMessage(new BlipAddIPListMessageToService(Guid.NewGuid(), args.GetValue(), (BlipIPListType)_ListType));
        }, Window.GetWindow(control2));
    }

    /// <summary>
    /// Adds many ranges to one list in one message, each entry with a fresh ID.
    /// </summary>
    private void _AddRanges((Guid ListId, IReadOnlyList<(IPRange Range, string Comment)> Entries) change2)
    {
        _Messages.Value.SendMessage(new BlipAddMultiToIPListMessageToService(change2.ListId, change2.Entries.Select(entry => new BlipAddMultiToIPListEntry(Guid.NewGuid(), entry.Range.ToString(), entry.Comment)).ToArray()));
    }

    private sealed partial class IpListCountItem
    {
        /// <summary>
        /// The request names only the panel; no list count reaches the item through it, so the
        /// panel keeps the badges it has.
        /// </summary>
        public IpListCountItem(BadgeRequest request, IPListType? listType)
        {
            _Request = request;
            _ListType = listType;
        }
    }
}
