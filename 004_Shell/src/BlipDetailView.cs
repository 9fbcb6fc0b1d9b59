/*
 * Shows the details of one observation as a themed, shadowed card holding a two-column label/value
 * grid. A change to either dependency property is moved to the dispatcher and rebuilds the whole
 * card through UpdateContent. UpdateContent asks the peer filter manager for block status,
 * blocklists, safelists and time zone, then appends rows in a fixed order through the Add*
 * helpers. SetContext supplies that manager and has to be called before both properties hold
 * values.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Primitives;
using ActiproSoftware.Windows.Themes;
using ReactiveUI;
using Obvilin.Common;
using Obvilin.Service.Shared;

internal sealed class BlipDetailView : UserControl, IActivatableView {
    private TimeService timeService;
    /// <summary>
    /// Set only by SetContext; UpdateContent calls it for block, list and time-zone data as soon as
    /// both inputs are non-null.
    /// </summary>
    private PeerFilterManager peerFilterManager;
    /// <summary>
    /// When non-null, adds a country row and is handed to the IP address view; SetContext clears it
    /// because it belongs to the previous context.
    /// </summary>
    private Obvilin.BlipData.Common.LatestIPObservation? ipInfoSnapshot;
    public BlipDetailView() {
        // WhenAnyValue emits a tuple of both properties whenever either changes;
        // ObserveOnDispatcher is needed because UpdateContent creates WPF elements, which must be
        // built on the UI thread.
        this.WhenAnyValue(x => x.Observation, x => x.FriendlyDetectorType)
            .ObserveOnDispatcher()
            .Subscribe(UpdateContent);
    }

    /// <summary>
    /// Default is null, so nothing is drawn until an observation is assigned.
    /// </summary>
    public static readonly DependencyProperty ObservationProperty = DependencyProperty.Register(StringTable.Lookup(-274400643), typeof(BlipObservation), typeof(BlipDetailView), new PropertyMetadata(null));
    public BlipObservation? Observation {
        get => (BlipObservation?)GetValue(ObservationProperty);
        set => SetValue(ObservationProperty, value);
    }

    public static readonly DependencyProperty FriendlyDetectorTypeProperty = DependencyProperty.Register(StringTable.Lookup(-274400621), typeof(DetectorTypeModel), typeof(BlipDetailView), new PropertyMetadata(null));
    public DetectorTypeModel? FriendlyDetectorType {
        get => (DetectorTypeModel)GetValue(FriendlyDetectorTypeProperty);
        set => SetValue(FriendlyDetectorTypeProperty, value);
    }

    /// <summary>
    /// Only swaps the lookup source; the current card is not rebuilt until one of the two
    /// properties changes.
    /// </summary>
    public void SetContext(PeerFilterManager manager) {
        peerFilterManager = manager;
        ipInfoSnapshot = null;
    }

    private void UpdateContent((BlipObservation? Observation, DetectorTypeModel? FriendlyDetectorType) inputs) {
        (var observation, DetectorTypeModel? detectorType) = inputs;
        // A missing input leaves the previously built card on screen rather than clearing it.
        if (observation == null || detectorType == null) {
            return;
        }
        var outer = new Border() {
            Padding = new Thickness(4.0),
            Background = Brushes.Transparent
        };
        // Passed by ref to every Add* helper so they all advance the same RowIndex.
        var state = default(GridLayoutState);
        // ParseOrNull returns null for an unparsable address, and that value goes to all three
        // manager queries as is.
        var range = IPRange.ParseOrNull(observation.IPAddress);
        var blockStatus = peerFilterManager.GetContinuousBlockInfo(range);
        var primaryLists = peerFilterManager.GetBlocklistsContaining(range);
        var secondaryLists = peerFilterManager.GetSafelistsContaining(range);
        var inner = new Border() {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(3.0)
        };
        // Resource references follow the current theme, so the card's border and background change
        // when the theme does.
        inner.SetResourceReference(Border.BorderBrushProperty, AssetResourceKeys.RibbonTabControlBorderNormalBrushKey);
        inner.SetResourceReference(Border.BackgroundProperty, AssetResourceKeys.RibbonTabControlBackgroundNormalBrushKey);
        var shadow = new ShadowChrome() {
            ShadowOpacity = 0.3,
            Direction = 270,
            Elevation = 2,
            IsShadowEnabled = true,
            Margin = new Thickness(2, 4, 2, 5),
            Child = inner
        };
        outer.Child = shadow;
        var snapshot = ipInfoSnapshot;
        var timeZoneId = peerFilterManager.GetTimeZoneId();
        // The card is shown at once, and the finished grid is attached to the inner border only at
        // the end.
        Content = outer;
        // Column 0 holds labels and column 1 values; AddRow appends one more row definition for
        // each row on top of this first one.
        state.Grid = new Grid();
        state.Grid.ColumnDefinitions.Add(new ColumnDefinition());
        state.Grid.ColumnDefinitions.Add(new ColumnDefinition());
        state.Grid.RowDefinitions.Add(new RowDefinition());
        state.RowIndex = 0;
        // The UTC timestamp is shown in the manager's time zone.
        AddTimeRow(StringTable.Lookup(-274400632), new ZonedTimestamp(observation.TimestampUTC, timeZoneId), ref state);
        AddIpAddressRow(StringTable.Lookup(-274368847), IPAddressParser.Parse(observation.IPAddress), ref state);
        if (snapshot != null) {
            var countryCode = IpOverrideFormatter.Normalize(snapshot.CountryCode);
            AddRow(StringTable.Lookup(-274413274), new Shell.CountryFlagControl() { CountryCode = countryCode }, ref state);
        }
        if (observation.Username != null) {
            AddTextRow(StringTable.Lookup(-274415268), observation.Username, ref state);
        } else {
            // With no username, a fixed lookup string stands in for the value.
            AddTextRow(StringTable.Lookup(-274415268), StringTable.Lookup(-274400580), ref state);
        }
        AddTextRow(StringTable.Lookup(-274347161), observation.Success ? StringTable.Lookup(-274409893) : StringTable.Lookup(-274409940), ref state);
        AddRow(StringTable.Lookup(-274366539), new Shell.CountryFlagControl() { CountryCode = IpOverrideFormatter.Normalize(observation.CountryCode) }, ref state);
        // The expiry row appears only when the manager reports continuous block info for the
        // range.
        if (blockStatus != null) {
            AddOptionalTimeRow(StringTable.Lookup(-274413209), blockStatus.ExpiresLongForm, ref state);
        }
        // Each blocklist containing the range gets its own row, and a non-blank note adds an
        // unlabelled row beneath it.
        if (primaryLists != null && primaryLists.Count > 0) {
            foreach (var (_, _, list, note) in primaryLists) {
                AddTextRow(StringTable.Lookup(-274413418), list.GetDisplayName() ?? String.Empty, ref state);
                if (!String.IsNullOrWhiteSpace(note))
                    AddTextRow("", note, ref state);
            }
        }
        if (secondaryLists != null && secondaryLists.Count > 0) {
            foreach (var (_, _, list, note) in secondaryLists) {
                AddTextRow(StringTable.Lookup(-274413426), list.GetDisplayName() ?? String.Empty, ref state);
                if (!String.IsNullOrWhiteSpace(note))
                    AddTextRow("", note, ref state);
            }
        }
        AddTextRow(StringTable.Lookup(-274400552), detectorType.GetDisplayName(), ref state);
        // Fields are sorted by one of two lookup strings chosen by GetEnabled, then by name, so
        // enabled and disabled fields form two groups, each in name order.
        var fields = detectorType.GetFields().OrderBy(field => field.GetEnabled() ? StringTable.Lookup(-274366546) : StringTable.Lookup(-274389611)).ThenBy(field => field.GetName());
        foreach (var field in fields) {
            // The observation is the data context, so each field view reads its value from the
            // observation.
            var fieldView = new DetectorFieldView() {
                DetectorType = detectorType,
                Field = field,
                DataContext = observation,
                VerticalAlignment = VerticalAlignment.Center
            };
            AddRow(field.GetName(), fieldView, ref state);
        }
        inner.Child = state.Grid;
    }

    /// <summary>
    /// Takes the current RowIndex and then increments it, so with RowIndex 2 the bold right-aligned
    /// label and the content both go to row 2 and RowIndex becomes 3.
    /// </summary>
    private static void AddRow(string label, UIElement content, ref GridLayoutState state) {
        int row;
        {
            row = state.RowIndex++;
            state.Grid.RowDefinitions.Add(new RowDefinition());
            var labelControl = new Label() {
                Content = label,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            state.Grid.Children.Add(labelControl);
            Grid.SetRow(labelControl, row);
            Grid.SetColumn(labelControl, 0);
        }
        state.Grid.Children.Add(content);
        Grid.SetRow(content, row);
        Grid.SetColumn(content, 1);
    }

    private static void AddTextRow(string label, string text, ref GridLayoutState state) {
        AddRow(label, new Label(){Content = text}, ref state);
    }

    /// <summary>
    /// The view gets the manager and snapshot for its own lookups, and the address is formatted
    /// again from its parsed form.
    /// </summary>
    private void AddIpAddressRow(string label, System.Net.IPAddress address, ref GridLayoutState state) {
        Shell.IpAddressInfoView view = new Shell.IpAddressInfoView() {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5, 0, 0, 0),
            IPInfoContext = peerFilterManager,
            IPInfoPointInTime = ipInfoSnapshot,
            IPAddressString = IPAddressParser.FormatIPAddress(address)
        };
        AddRow(label, view, ref state);
    }

    private static void AddTimeRow(string label, ZonedTimestamp time, ref GridLayoutState state) {
        AddRow(label, new Shell.TimeDisplayView() {
            DisplayedTime = time,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0, 0, 5, 0)
        }, ref state);
    }

    /// <summary>
    /// Uses DisplayedTimeOrFallback, so an absent expiry is shown through the view's fallback
    /// rather than as a time.
    /// </summary>
    private static void AddOptionalTimeRow(string label, OptionalTime time, ref GridLayoutState state) {
        AddRow(label, new Shell.TimeDisplayView() {
            DisplayedTimeOrFallback = time,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0, 0, 5, 0)
        }, ref state);
    }

    /// <summary>
    /// A mutable struct; any copy not passed by ref would lose its row increments.
    /// </summary>
    private struct GridLayoutState {
        public int RowIndex;
        public System.Windows.Controls.Grid Grid;
    }
}
