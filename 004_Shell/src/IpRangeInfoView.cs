using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using ActiproSoftware.Windows.Themes;
using ReactiveUI;
using Shell;
using Obvilin.BlipData.Common;
using Obvilin.Common;
using Obvilin.Console.Windows;
using Obvilin.Service.Shared;
using PopupButton = ActiproSoftware.Windows.Controls.PopupButton;
using ShadowChrome = ActiproSoftware.Windows.Controls.Primitives.ShadowChrome;

internal sealed partial class IpRangeInfoView : UserControl, IActivatableView
{
    /// <summary>
    /// Source of every lookup and the sink for every outgoing message; BuildContent dereferences it
    /// without a null check, so it must be set before a non-null ShownRange is processed.
    /// </summary>
    private PeerFilterManager filterManager;
    /// <summary>
    /// Observation passed to each nested IpAddressInfoView and used for the first country flag row;
    /// may be null, in which case that row is skipped.
    /// </summary>
    private LatestIPObservation pointInTime;
    /// <summary>
    /// Held weakly so this view does not keep the popup alive; CloseParentPopup does nothing once
    /// the target is gone.
    /// </summary>
    private WeakReference<Popup> parentPopup;
    /// <summary>
    /// Compared with "ConnectScreen" in BuildContent to decide whether the "Blame" button is shown.
    /// </summary>
    private string category;

    /// <summary>
    /// WhenAnyValue also emits the current value on subscribe, which is null at construction;
    /// BuildContent's null guard makes that first emission a no-op.
    /// </summary>
    public IpRangeInfoView()
    {
        // ObserveOnDispatcher posts each rebuild to the UI dispatcher instead of running it inside
        // the property setter. When Configure runs on the UI thread, category and parentPopup,
        // which are assigned after ShownRange, are therefore already set when BuildContent runs.
        this.WhenAnyValue(view => view.ShownRange).ObserveOnDispatcher().Subscribe(BuildContent);
    }

    /// <summary>
    /// Backed by a dependency property so that WhenAnyValue sees both direct assignments and
    /// bindings.
    /// </summary>
    public static readonly DependencyProperty ShownRangeProperty =
        DependencyProperty.Register(
            "ShownRange",
            typeof(IPRange),
            typeof(IpRangeInfoView));

    /// <summary>
    /// The shown IP range
    /// </summary>
    public IPRange ShownRange
    {
        get => (IPRange) GetValue(ShownRangeProperty);
        set => SetValue(ShownRangeProperty, value);
    }

    /// <summary>
    /// Closes the popup that hosts this view, if it is still reachable, before a dialog or
    /// follow-up action starts.
    /// </summary>
    private void CloseParentPopup()
    {
        if (parentPopup != null && parentPopup.TryGetTarget(out var rawPopup))
        {
            rawPopup.IsOpen = false;
        }
    }

    /// <summary>
    /// Sends a single message removing the given entry ids, which come from GetSafelistsContaining,
    /// from one safelist; nothing is sent for each id separately.
    /// </summary>
    private void RemoveFromSafelist(Safelist safelist, IReadOnlyList<Guid> entryIds)
    {
        filterManager.Send(new BlipRemoveFromIPListMessageToService(safelist.ID, entryIds));
    }

    /// <summary>
    /// Adds the shown range to a safelist picked directly from the submenu. It formats the range,
    /// fills the comment box with a UTC timestamp in yyyy-MM-dd HH:mm:ss form, closes the popup and
    /// opens a comment prompt owned by this view's window.
    /// </summary>
    private void AddToSafelist(Safelist safelist)
    {
        var shownRange = ShownRange;
        var rangeText = shownRange.ToString();
        var comment = $"Added at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";

        var ownerWindow = Window.GetWindow(this);
        CloseParentPopup();
        // The prompt's validator does nothing and its converter returns the text unchanged, so any
        // entered comment, including an empty one, is accepted.
        PromptWindow.ShowPrompt(
            new IPromptSource<string>(
                $"Add {rangeText} to safelist",
                StringTable.Lookup(-274411603),
                StringTable.Lookup(-274397301),
                comment,
                (value, validation) => { },
                value => value,
                StringTable.Lookup(-274397254)),
            input =>
            {
                // A cancelled prompt yields no value and sends nothing. Otherwise a new random
                // Guid becomes the entry id, and the range text plus the comment are sent.
                if (input.HasNoValue()) return;
                filterManager.Send(new BlipAddToIPListMessageToService(safelist.ID, Guid.NewGuid(), rangeText, input.GetValue(), null));
            }, ownerWindow);
    }

    /// <summary>
    /// Same flow as AddToSafelist, except that the target list comes from ChooseList. The range is
    /// read inside the callback, so it is the range shown when the choice completes, not when the
    /// menu was clicked.
    /// </summary>
    private void AddToChosenSafelist()
    {
        var ownerWindow = Window.GetWindow(this);
        CloseParentPopup();

        ChooseList(IPListType.Safelist, ownerWindow, chosenId =>
        {
            // A null id means the chooser was dismissed, and no prompt or message follows.
            if (chosenId.HasValue)
            {
                var listId = chosenId.Value;
                var shownRange = ShownRange;
                var rangeText = shownRange.ToString();
                var comment = $"Added at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";
                PromptWindow.ShowPrompt(
                    new IPromptSource<string>(
                        $"Add {rangeText} to safelist",
                        StringTable.Lookup(-274411603),
                        StringTable.Lookup(-274397301),
                        comment,
                        (value, validation) => { },
                        value => value,
                        StringTable.Lookup(-274397254)),
                    input =>
                    {
                        if (input.HasNoValue()) return;
                        filterManager.Send(new BlipAddToIPListMessageToService(listId, Guid.NewGuid(), rangeText, input.GetValue(), null));
                    }, ownerWindow);
            }
        });
    }

    /// <summary>
    /// InvokeAsync queues ChooseListAsync on the dispatcher, so the chooser runs after the current
    /// click handler returns instead of inside it. onComplete receives the chosen list id, or null.
    /// </summary>
    private void ChooseList(IPListType listType, Window ownerWindow, Action<Guid?> onComplete)
    {
        Dispatcher.InvokeAsync(() => ChooseListAsync(listType, ownerWindow, onComplete));
    }

    /// <summary>
    /// Blocklist counterpart of RemoveFromSafelist: one removal message carrying every entry id
    /// that GetBlocklistsContaining reported for this range.
    /// </summary>
    private void RemoveFromBlocklist(Blocklist blocklist, IReadOnlyList<Guid> entryIds)
    {
        filterManager.Send(new BlipRemoveFromIPListMessageToService(blocklist.ID, entryIds));
    }

    /// <summary>
    /// Blocklist counterpart of AddToChosenSafelist; only the prompt title and one looked-up string
    /// differ.
    /// </summary>
    private void AddToChosenBlocklist()
    {
        var ownerWindow = Window.GetWindow(this);
        CloseParentPopup();
        ChooseList(IPListType.Blocklist, ownerWindow, chosenId =>
        {
            if (chosenId.HasValue)
            {
                var listId = chosenId.Value;
                var shownRange = ShownRange;
                var rangeText = shownRange.ToString();
                var comment = $"Added at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";
                PromptWindow.ShowPrompt(
                    new IPromptSource<string>(
                        $"Add {rangeText} to blocklist",
                        StringTable.Lookup(-274397334),
                        StringTable.Lookup(-274397301),
                        comment,
                        (value, validation) => { },
                        value => value,
                        StringTable.Lookup(-274397254)),
                    input =>
                    {
                        if (input.HasNoValue()) return;
                        filterManager.Send(new BlipAddToIPListMessageToService(listId, Guid.NewGuid(), rangeText, input.GetValue(), null));
                    }, ownerWindow);
            }
        });
    }

    /// <summary>
    /// Blocklist counterpart of AddToSafelist; the message carries blocklist.ID, a new entry Guid,
    /// the range text and the entered comment.
    /// </summary>
    private void AddToBlocklist(Blocklist blocklist)
    {
        var shownRange = ShownRange;
        var rangeText = shownRange.ToString();
        var comment = $"Added at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";

        var ownerWindow = Window.GetWindow(this);
        CloseParentPopup();
        PromptWindow.ShowPrompt(
            new IPromptSource<string>(
                $"Add {rangeText} to blocklist",
                StringTable.Lookup(-274397334),
                StringTable.Lookup(-274397301),
                comment,
                (value, validation) => { },
                value => value,
                StringTable.Lookup(-274397254)),
            input =>
            {
                if (input.HasNoValue()) return;
                filterManager.Send(new BlipAddToIPListMessageToService(blocklist.ID, Guid.NewGuid(), rangeText, input.GetValue(), null));
            }, ownerWindow);
    }

    /// <summary>
    /// Must be called before the view is shown. filterManager and pointInTime are assigned before
    /// ShownRange because the ShownRange change schedules BuildContent, which reads both of them.
    /// </summary>
    public void Configure(PeerFilterManager owner, LatestIPObservation ownerPointInTime,
        IPRange ownerRange, WeakReference<Popup> ownerPopup, string ownerCategory)
    {
        filterManager = owner;
        pointInTime = ownerPointInTime;
        ShownRange = ownerRange;
        parentPopup = ownerPopup;
        category = ownerCategory;
    }

    /// <summary>
    /// Rebuilds Content from scratch for the given range, top to bottom. It adds a bold header row,
    /// rows that depend on the kind of range and on lookup results, then rows for containing lists,
    /// and finally the "Manage..." button whose menu is filled from list access and membership.
    /// </summary>
    private void BuildContent(IPRange range)
    {
        // Also absorbs the initial null emission from the constructor's subscription.
        if (range == null) return;

        Border outerBorder = new Border();
        outerBorder.Padding = new Thickness(4);
        outerBorder.Background = Brushes.Transparent;

        // Visual nesting is outer Border, ShadowChrome, inner Border, grid; the grid is attached
        // last, once every row exists.
        var shadowChrome = new ShadowChrome()
        {
            ShadowOpacity = 0.3,
            Direction = 270,
            Elevation = 2,
            IsShadowEnabled = true,
            Margin = new Thickness(2, 4, 2, 5)
        };
        var innerBorder = new Border();
        innerBorder.BorderThickness = new Thickness(1);
        innerBorder.CornerRadius = new CornerRadius(3);
        innerBorder.SetResourceReference(Control.BorderBrushProperty, AssetResourceKeys.RibbonTabControlBorderNormalBrushKey);
        innerBorder.SetResourceReference(Control.BackgroundProperty, AssetResourceKeys.RibbonTabControlBackgroundNormalBrushKey);
        innerBorder.Padding = new Thickness(3);
        shadowChrome.Child = innerBorder;
        outerBorder.Child = shadowChrome;
        // The time zone is read once and reused for every ZonedTimestamp built below.
        var timeZoneId = filterManager.GetTimeZoneId();
        Content = outerBorder;
        // Set only from a continuous block entry; otherwise it stays null and the later country
        // lookup falls through to other sources.
        string countryCode = null;

        // Column 0 holds right-aligned bold labels and column 1 holds values; row 0 is the header,
        // which spans both columns.
        var popUpGrid = new Grid();
        popUpGrid.ColumnDefinitions.Add(new ColumnDefinition());
        popUpGrid.ColumnDefinitions.Add(new ColumnDefinition());
        popUpGrid.RowDefinitions.Add(new RowDefinition());

        var ipLabel = new Label()
        {
            Content = range.ToString(),
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        popUpGrid.Children.Add(ipLabel);
        Grid.SetRow(ipLabel, 0);
        Grid.SetColumn(ipLabel, 0);
        Grid.SetColumnSpan(ipLabel, 2);
        // Index of the next free grid row. Every helper that adds a row increments it and adds a
        // RowDefinition, keeping row indices and definitions in step.
        int numRows = 1;
        // Assigned only after all data rows are added. C# definite assignment requires it to be
        // set before any call to AddMenuItem or AddSubmenu, which capture it.
        ContextMenu actionMenu;

        // Appends one row: the label in column 0 and the given element in column 1. For example,
        // with numRows 3 the pair goes into row 3, the grid gains a fourth RowDefinition, and
        // numRows becomes 4.
        void AddLabelAndContentToPanel(string label, UIElement content)
        {
            var rowNum = numRows++;
            popUpGrid.RowDefinitions.Add(new RowDefinition());

            var labelControl = new Label()
            {
                Content = label,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            popUpGrid.Children.Add(labelControl);
            Grid.SetRow(labelControl, rowNum);
            Grid.SetColumn(labelControl, 0);

            popUpGrid.Children.Add(content);
            Grid.SetRow(content, rowNum);
            Grid.SetColumn(content, 1);
        }

        void AddLabelStringToPanel(string label, string content)
        {
            AddLabelAndContentToPanel(label, new Label() { Content = content });
        }

        // Shows an address as a nested IpAddressInfoView that shares this view's manager and
        // observation, so it can resolve its own details.
        void AddIP(string label, IPAddress ip)
        {
            AddLabelAndContentToPanel(label, new IpAddressInfoView()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                IPInfoContext = filterManager,
                IPInfoPointInTime = pointInTime,
                IPAddressString = IPAddressParser.FormatIPAddress(ip),
            });
        }

        void AddTime(string label, ZonedTimestamp time)
        {
            AddLabelAndContentToPanel(label, new TimeDisplayView()
            {
                DisplayedTime = time,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0, 0, 5, 0)
            });
        }

        // Unlike AddTime, this takes an OptionalTime and sets DisplayedTimeOrFallback, so the time
        // view renders its fallback when no time is present.
        void AddMaybeTime(string label, OptionalTime time)
        {
            AddLabelAndContentToPanel(label, new TimeDisplayView()
            {
                DisplayedTimeOrFallback = time,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0, 0, 5, 0)
            });
        }

        void AddMenuItem(string text, Action onClick)
        {
            MenuItem item = new()
            {
                Header = text
            };
            item.Click += (_, _) => onClick();
            actionMenu.Items.Add(item);
        }

        // Runs build at once, so submenu items are created during BuildContent, not when the menu
        // is opened.
        void AddSubmenu(Action<MenuItem> build)
        {
            MenuItem item = new();
            build(item);
            actionMenu.Items.Add(item);
        }

        LatestIPObservation ipInfo = pointInTime;
        // Country row from the supplied observation, normalized through IpOverrideFormatter;
        // skipped when no observation was passed to Configure.
        if (ipInfo != null)
        {
            var infoCountryCode = IpOverrideFormatter.Normalize(ipInfo.CountryCode);
            AddLabelAndContentToPanel(StringTable.Lookup(-274413274), new CountryFlagControl() { CountryCode = infoCountryCode });
        }

        // Shown only for a single address and only once the manager reports capabilities as
        // loaded.
        if (range.IsSingle() && filterManager.IsCapabilitiesLoaded())
        {
            Button ignoreOnceButton;
            popUpGrid.Children.Add(ignoreOnceButton = new Button()
            {
                Content = new Span()
                {
                    Inlines =
                    {
                        new Run("Ignore once")
                        {
                            FontFamily = FontFamilies.PrimaryFont().Value
                        },
                        " (selected connections)"
                    }
                },
                HorizontalAlignment = HorizontalAlignment.Center
            });
            // Closes the popup, then sends a CopyIpAddressMessage with the start address to the
            // manager's Owner; if Owner is null, nothing is sent.
            ignoreOnceButton.Click += (_, _) =>
            {
                CloseParentPopup();
                filterManager.Owner?.HandleMessage(new CopyIpAddressMessage(range.StartAddress()));
            };
            // The button takes the current free row and spans both columns; the matching
            // RowDefinition is added right after.
            Grid.SetRow(ignoreOnceButton, numRows++);
            Grid.SetColumn(ignoreOnceButton, 0);
            Grid.SetColumnSpan(ignoreOnceButton, 2);
            popUpGrid.RowDefinitions.Add(new RowDefinition());
        }

        // A non-null result adds a time row, supplies the country code used further down, and may
        // add the "Blame" button.
        IpBlockStatus blockStatus = filterManager.GetContinuousBlockInfo(range);
        if (blockStatus != null)
        {
            AddMaybeTime("appeared-in-data-at", blockStatus.ExpiresLongForm);
            countryCode = blockStatus.CountryCode;
            if (category != "ConnectScreen")
            {
                Button containersButton;
                popUpGrid.Children.Add(containersButton = new Button()
                {
                    Content = new Span()
                    {
                        Inlines =
                        {
                            new Run("Blame")
                            {
                                FontFamily = FontFamilies.PrimaryFont().Value
                            },
                            " (by network container)"
                        }
                    },
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                containersButton.Click += (_, _) =>
                {
                    CloseParentPopup();
                    // Opens details for the whole range through the manager's Owner, after the
                    // popup is closed.
                    filterManager.Owner?.HandleMessage(new ShowDetailsMessage(range));
                };
                Grid.SetRow(containersButton, numRows++);
                Grid.SetColumn(containersButton, 0);
                Grid.SetColumnSpan(containersButton, 2);
                popUpGrid.RowDefinitions.Add(new RowDefinition());
            }
        }

        if (range.IsSingle())
        {
            // Tuple layout as used here: Item1 and Item2 are nullable times, and Item3 is a
            // country code.
            var latestObservation = filterManager.GetLatestObservation(range);
            var globalCountryCode = filterManager.GetGlobalBlockCountryCode(range);
            // Country precedence is block entry, then latest observation, then the global block
            // lookup. For example, with no block entry, an observation code of null and a global
            // code present, the global code is shown.
            var shownCountryCode = IpOverrideFormatter.Normalize(countryCode ?? latestObservation.Item3 ?? globalCountryCode);
            AddLabelAndContentToPanel(StringTable.Lookup(-274366539), new CountryFlagControl() { CountryCode = shownCountryCode });

            // A missing time still produces a row, filled with a looked-up placeholder string, so
            // the row layout is the same whether or not times exist.
            if (latestObservation.Item1.HasValue)
            {
                AddTime(StringTable.Lookup(-274413090), new ZonedTimestamp(latestObservation.Item1.Value, timeZoneId));
            }
            else
            {
                AddLabelStringToPanel(StringTable.Lookup(-274413090), StringTable.Lookup(-274385537));
            }

            if (latestObservation.Item2.HasValue)
            {
                AddTime(StringTable.Lookup(-274413088), new ZonedTimestamp(latestObservation.Item2.Value, timeZoneId));
            }
            else
            {
                AddLabelStringToPanel(StringTable.Lookup(-274413088), StringTable.Lookup(-274385537));
            }
        }
        else
        {
            // Ranges show their start and end addresses as nested IP views and an address count
            // formatted with a looked-up format string.
            AddIP("ip-address", range.StartAddress());
            AddIP("safelist-details", range.EndAddress());
            AddLabelStringToPanel("ip-range", $"{range.AddressCount().ToString(StringTable.Lookup(-274345634))} addresses");
        }

        var pardonInfo = filterManager.GetPardonInfo(range);
        // Pardon rows: Item1 is shown as a time, and Item2 gets its own row only when it has
        // visible text.
        if (pardonInfo.HasValue)
        {
            var pardon = pardonInfo.Value;
            AddTime(StringTable.Lookup(-274413491), new ZonedTimestamp(pardon.Item1, timeZoneId));
            if (!string.IsNullOrWhiteSpace(pardon.Item2))
            {
                AddLabelStringToPanel(StringTable.Lookup(-274413467), pardon.Item2);
            }
        }

        // Immutable collections: each Add returns a new instance, so every result must be
        // reassigned. These four stay empty when the range is in no list.
        ImmutableHashSet<Guid> blocklistContainingIDs = ImmutableHashSet<Guid>.Empty;
        ImmutableHashSet<Guid> safeListContainingIDs = ImmutableHashSet<Guid>.Empty;
        ImmutableList<(Guid EntryId, Guid ListId)> entriesInBlocklists = ImmutableList<(Guid EntryId, Guid ListId)>.Empty;
        ImmutableList<(Guid EntryId, Guid ListId)> entriesInSafelists = ImmutableList<(Guid EntryId, Guid ListId)>.Empty;

        IReadOnlyList<(Guid EntryId, Guid ListId, PeerFilterManager.IpListView ListView, string UserLabel)> blocklists =
            filterManager.GetBlocklistsContaining(range);
        if (blocklists != null && blocklists.Count > 0)
        {
            // Each containing entry adds a name row and, when present, an unlabelled row with the
            // user's label. Its entry id and list id are kept for the removal menus and to split
            // lists below.
            foreach (var blocklistEntry in blocklists)
            {
                AddLabelStringToPanel("blocklist-name", blocklistEntry.ListView.GetDisplayName() ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(blocklistEntry.UserLabel))
                {
                    AddLabelStringToPanel(string.Empty, blocklistEntry.UserLabel);
                }
                entriesInBlocklists = entriesInBlocklists.Add((blocklistEntry.EntryId, blocklistEntry.ListId));
                blocklistContainingIDs = blocklistContainingIDs.Add(blocklistEntry.ListId);
            }
        }

        IReadOnlyList<(Guid EntryId, Guid ListId, PeerFilterManager.IpListView ListView, string UserLabel)> safelists =
            filterManager.GetSafelistsContaining(range);
        if (safelists != null && safelists.Count > 0)
        {
            foreach (var safelistEntry in safelists)
            {
                AddLabelStringToPanel("safelist-name", safelistEntry.ListView.GetDisplayName() ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(safelistEntry.UserLabel))
                {
                    AddLabelStringToPanel(string.Empty, safelistEntry.UserLabel);
                }
                entriesInSafelists = entriesInSafelists.Add((safelistEntry.EntryId, safelistEntry.ListId));
                safeListContainingIDs = safeListContainingIDs.Add(safelistEntry.ListId);
            }
        }

        // Reserves the next row for the "Manage..." button now, so it sits below every data row
        // even though it is positioned at the end.
        var rowNumPopups = numRows++;
        popUpGrid.RowDefinitions.Add(new RowDefinition());

        var popupButton = new PopupButton()
        {
            Content = "Manage...",
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 5, 0, 0)
        };
        popUpGrid.Children.Add(popupButton);
        // Created only here, after all data rows, and before any AddMenuItem or AddSubmenu call
        // uses it.
        actionMenu = new ContextMenu();
        popupButton.PopupMenu = actionMenu;

        // A single address gets one copy item. A range gets four, among them one that joins the
        // range's CIDR blocks with " or ".
        if (range.IsSingle())
        {
            AddMenuItem("value-copy-to-clipboard-ip", () => CopyToClipboard(range.ToString()));
        }
        else
        {
            AddMenuItem("value-copy-to-clipboard-address", () => CopyToClipboard(range.ToString()));
            AddMenuItem("value-copy-to-clipboard-networks", () => CopyToClipboard(string.Join(" or ", range.ToCidrBlocks())));
            AddMenuItem("value-copy-to-clipboard-subnet-mask", () => CopyToClipboard(IPAddressParser.FormatIPAddress(range.StartAddress())));
            AddMenuItem("value-copy-to-clipboard-broadcast-address", () => CopyToClipboard(IPAddressParser.FormatIPAddress(range.EndAddress())));
        }

        var (canAccessBlocklists, allBlocklists) = filterManager.GetBlocklists();
        // The add-to-blocklist submenu appears only when the manager grants access and the range
        // sits in no safelist; a safelisted range gets no blocklist items at all.
        if (canAccessBlocklists && safeListContainingIDs.IsEmpty)
        {
            var selectableBlocklists = ImmutableList<Blocklist>.Empty;
            var listedBlocklists = ImmutableList<Blocklist>.Empty;
            // Splits the blocklists by membership. For example, with three blocklists and the
            // range in one of them, that one goes to the removal submenu and the other two become
            // add targets.
            foreach (Blocklist blocklist in allBlocklists)
            {
                if (blocklistContainingIDs.Contains(blocklist.ID))
                {
                    listedBlocklists = listedBlocklists.Add(blocklist);
                }
                else
                {
                    selectableBlocklists = selectableBlocklists.Add(blocklist);
                }
            }

            AddSubmenu(submenu =>
            {
                submenu.Header = StringTable.Lookup(-274411904);
                foreach (var blocklist in selectableBlocklists)
                {
                    var blocklistItem = new MenuItem() { Header = blocklist.Name };
                    blocklistItem.Click += (_, _) => AddToBlocklist(blocklist);
                    submenu.Items.Add(blocklistItem);
                }

                // The separator is added only when direct targets precede the "choose" item, which
                // is always last.
                if (!selectableBlocklists.IsEmpty)
                {
                    submenu.Items.Add(new Separator());
                }

                var chooseBlocklistItem = new MenuItem() { Header = StringTable.Lookup(-274411847) };
                chooseBlocklistItem.Click += OnChooseBlocklistClick;
                submenu.Items.Add(chooseBlocklistItem);
            });

            // The removal submenu is added only when at least one blocklist already holds the
            // range; it receives the collected entry and list id pairs.
            if (!listedBlocklists.IsEmpty)
            {
                AddSubmenu(submenu => BuildBlocklistRemovalMenu(submenu, listedBlocklists, entriesInBlocklists));
            }
        }

        var (canAccessSafelists, allSafelists) = filterManager.GetSafelists();
        // Unlike blocklists, safelist actions do not depend on whether the range is already
        // blocked.
        if (canAccessSafelists)
        {
            var selectableSafelists = ImmutableList<Safelist>.Empty;
            var listedSafelists = ImmutableList<Safelist>.Empty;
            foreach (Safelist safelist in allSafelists)
            {
                if (safeListContainingIDs.Contains(safelist.ID))
                {
                    listedSafelists = listedSafelists.Add(safelist);
                }
                else
                {
                    selectableSafelists = selectableSafelists.Add(safelist);
                }
            }

            AddSubmenu(submenu =>
            {
                submenu.Header = StringTable.Lookup(-274411826);
                foreach (var safelist in selectableSafelists)
                {
                    var safelistItem = new MenuItem() { Header = safelist.Name };
                    safelistItem.Click += (_, _) => AddToSafelist(safelist);
                    submenu.Items.Add(safelistItem);
                }

                if (!selectableSafelists.IsEmpty)
                {
                    submenu.Items.Add(new Separator());
                }

                var chooseSafelistItem = new MenuItem() { Header = StringTable.Lookup(-274411808) };
                chooseSafelistItem.Click += OnChooseSafelistClick;
                submenu.Items.Add(chooseSafelistItem);
            });

            if (!listedSafelists.IsEmpty)
            {
                AddSubmenu(submenu => BuildSafelistRemovalMenu(submenu, listedSafelists, entriesInSafelists));
            }
        }

        // The button is positioned in the row reserved before the menus were built, spanning both
        // columns; attaching the grid to innerBorder makes the rebuilt content visible.
        Grid.SetRow(popupButton, rowNumPopups);
        Grid.SetColumn(popupButton, 0);
        Grid.SetColumnSpan(popupButton, 2);
        innerBorder.Child = popUpGrid;
    }

    private void CopyToClipboard(string text)
    {
        // BeginInvoke defers the clipboard write until after the menu click has been handled on
        // the dispatcher.
        Dispatcher.BeginInvoke(new Action(() => Clipboard.SetText(text)));
    }

    /// <summary>
    /// Handler for the "choose" item in the blocklist submenu; the list picker and the prompt
    /// follow through AddToChosenBlocklist.
    /// </summary>
    private void OnChooseBlocklistClick(object sender, RoutedEventArgs e)
    {
        AddToChosenBlocklist();
    }

    /// <summary>
    /// Handler for the "choose" item in the safelist submenu, which delegates to
    /// AddToChosenSafelist.
    /// </summary>
    private void OnChooseSafelistClick(object sender, RoutedEventArgs e)
    {
        AddToChosenSafelist();
    }
}
