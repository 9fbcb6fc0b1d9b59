using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvilin.BlipData.Common;
using Shell;

internal sealed partial class IpRangeInfoView
{
    /// <summary>
    /// Asks for the name of one of the lists of the kind that can be added to (the ones the menu
    /// offers); the chosen list's ID, or null when the prompt was cancelled.
    /// </summary>
    private async Task ChooseListAsync(IPListType listType, Window ownerWindow, Action<Guid?> onComplete)
    {
        IReadOnlyList<(Guid ID, string Name)> lists = listType == IPListType.Safelist
            ? filterManager.GetSafelists().Lists.Select(list => (list.ID, list.Name)).ToList()
            : filterManager.GetBlocklists().Lists.Select(list => (list.ID, list.Name)).ToList();
        var kind = listType == IPListType.Safelist ? "safelist" : "blocklist";
        var result = await PromptWindow.ShowPromptAsync(
            new IPromptSource<Guid?>(
                $"Choose {kind}",
                $"Name of the {kind}",
                string.Join(", ", lists.Select(list => list.Name)),
                string.Empty,
                (value, validation) =>
                {
                    if (!lists.Any(list => list.Name == value))
                    {
                        validation.AddError($"No {kind} has this name");
                    }
                },
                value => lists.Where(list => list.Name == value).Select(list => (Guid?)list.ID).FirstOrDefault()),
            ownerWindow);
        onComplete(result.HasNoValue() ? null : result.GetValue());
    }

    /// <summary>
    /// One item per blocklist holding the range; it removes the range's entries from that list.
    /// </summary>
    private void BuildBlocklistRemovalMenu(MenuItem submenu, ImmutableList<Blocklist> listedBlocklists, ImmutableList<(Guid EntryId, Guid ListId)> entries)
    {
        submenu.Header = "Remove from blocklist";
        foreach (var blocklist in listedBlocklists)
        {
            var entryIds = entries.Where(entry => entry.ListId == blocklist.ID).Select(entry => entry.EntryId).ToList();
            var item = new MenuItem() { Header = blocklist.Name };
            item.Click += (_, _) =>
            {
                CloseParentPopup();
                RemoveFromBlocklist(blocklist, entryIds);
            };
            submenu.Items.Add(item);
        }
    }

    /// <summary>
    /// One item per safelist holding the range; it removes the range's entries from that list.
    /// </summary>
    private void BuildSafelistRemovalMenu(MenuItem submenu, ImmutableList<Safelist> listedSafelists, ImmutableList<(Guid EntryId, Guid ListId)> entries)
    {
        submenu.Header = "Remove from safelist";
        foreach (var safelist in listedSafelists)
        {
            var entryIds = entries.Where(entry => entry.ListId == safelist.ID).Select(entry => entry.EntryId).ToList();
            var item = new MenuItem() { Header = safelist.Name };
            item.Click += (_, _) =>
            {
                CloseParentPopup();
                RemoveFromSafelist(safelist, entryIds);
            };
            submenu.Items.Add(item);
        }
    }
}
