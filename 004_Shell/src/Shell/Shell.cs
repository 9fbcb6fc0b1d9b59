/*
 * A WPF control shows a timestamp as a clickable zone label beside a clickable time, or shows
 * plain fallback text when no timestamp is available. Clicking the zone link cycles the override
 * zone Local → UTC → Origin → Local. Clicking the time opens a popup with a TimeInfoPanel. The
 * nested DisplayUpdater writes a timestamp, settings, override zone and optional fallback into the
 * control's runs and visibilities, publishes a status message, and skips redraws that would not
 * change anything. A DataTemplateSelector returns the first template whose mapped type exactly
 * equals the item's runtime type.
 */
using Obvilin.Service.Shared;
using Obvilin.Known;
namespace Shell
{
    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;
    using ReactiveUI;

    internal sealed partial class TimeDisplayView : UserControl, IActivatableView, ITimeLinkView
    {
        /// <summary>
        /// When set and it yields a zoned timestamp, this value takes precedence over
        /// DisplayedTime, both in Render and in the details popup.
        /// </summary>
        public static readonly DependencyProperty DisplayedTimeOrFallbackProperty = DependencyProperty.Register(
            StringTable.Lookup(-274403620), typeof(OptionalTime), typeof(TimeDisplayView), new PropertyMetadata(null));

        /// <summary>
        /// Used only when there is no fallback or the fallback yields no zoned timestamp.
        /// </summary>
        public static readonly DependencyProperty DisplayedTimeProperty = DependencyProperty.Register(
            StringTable.Lookup(-274403586), typeof(ZonedTimestamp), typeof(TimeDisplayView), new PropertyMetadata(null));

        /// <summary>
        /// Supplies the current time settings and timestamp formatting. The constructor assigns it,
        /// and ToggleTimeZone, ShowDetailsPopup and Render dereference it without a null check.
        /// </summary>
        public static readonly DependencyProperty TimeContextProperty = DependencyProperty.Register(
            StringTable.Lookup(-274405102), typeof(TimeService), typeof(TimeDisplayView), new PropertyMetadata(null));

        /// <summary>
        /// Null means the zone comes from the current time settings. ToggleTimeZone sets it, after
        /// which the settings' zone no longer decides what this control shows.
        /// </summary>
        public static readonly DependencyProperty OverrideTimeZoneToShowProperty = DependencyProperty.Register(
            StringTable.Lookup(-274405120), typeof(TimeReference?), typeof(TimeDisplayView), new PropertyMetadata(null));

        private static readonly InAppLogger Log = InAppLog.MakeLogger(StringTable.Lookup(-274405085));

        private readonly Grid layoutRoot;
        private readonly TextBlock timeTextBlock;
        /// <summary>
        /// Refers to the most recently opened popup; each click on the time creates a new Popup and
        /// replaces this reference.
        /// </summary>
        private Popup detailsPopup;
        private readonly TextBlock zoneTextBlock;
        private readonly TextBlock fallbackTextBlock;
        /// <summary>
        /// DisplayUpdater writes the zone label text and font into this run on each full render.
        /// </summary>
        private Run zoneRun;
        /// <summary>
        /// DisplayUpdater writes the first part of the formatted timestamp into this run.
        /// </summary>
        private Run timeRun;
        /// <summary>
        /// Appended to every log line this control writes (creation, activation, deactivation,
        /// render), so lines from different instances can be told apart.
        /// </summary>
        private Guid instanceId = Guid.NewGuid();
        /// <summary>
        /// Holds the full time text plus a zone suffix, the fallback text, or an empty string,
        /// depending on which branch Render takes.
        /// </summary>
        private MutableCurrentValue<string> statusMessage = new MutableCurrentValue<string>(null, null);

        public TimeDisplayView()
        {
            Log.Hush();
            Log.Log($"{StringTable.Lookup(-274403705)}{instanceId}");

            layoutRoot = new Grid();
            // Column 0 is a fixed 12 units wide for the zone label; column 1 takes the remaining
            // width for the time.
            layoutRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12d) });
            layoutRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

            zoneTextBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            timeTextBlock = new TextBlock
            {
                Margin = new Thickness(2d, 0d, 0d, 0d),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Starts empty; Render sets its text and font family from the label for the chosen
            // zone.
            zoneRun = new Run(string.Empty);
            Hyperlink zoneLink = new Hyperlink(zoneRun);
            zoneLink.SetResourceReference(FrameworkElement.StyleProperty, StringTable.Lookup(-274403661));
            zoneLink.Click += OnZoneLinkClick;
            zoneTextBlock.Inlines.Add(zoneLink);

            // Initial text shown until Render replaces it with a formatted time.
            timeRun = new Run(StringTable.Lookup(-274358661));
            Hyperlink timeLink = new Hyperlink(timeRun);
            timeLink.SetResourceReference(FrameworkElement.StyleProperty, StringTable.Lookup(-274403672));
            timeLink.Click += OnTimeLinkClick;
            timeTextBlock.Inlines.Add(timeLink);
            Grid.SetColumn(timeTextBlock, 1);

            // Spans both columns and starts collapsed. Render shows it only when there is no
            // timestamp and the fallback text is not blank.
            fallbackTextBlock = new TextBlock();
            layoutRoot.Children.Add(fallbackTextBlock);
            Grid.SetColumnSpan(fallbackTextBlock, 2);
            fallbackTextBlock.Visibility = Visibility.Collapsed;

            layoutRoot.Children.Add(zoneTextBlock);
            layoutRoot.Children.Add(timeTextBlock);
            Content = layoutRoot;

            TimeContext = ClockFonts.GetObservable();
            // Runs OnActivated on each activation with a CompositeDisposable that ReactiveUI
            // disposes on deactivation.
            this.WhenActivated(new Action<CompositeDisposable>(OnActivated));
        }

        public OptionalTime DisplayedTimeOrFallback
        {
            get => (OptionalTime)GetValue(DisplayedTimeOrFallbackProperty);
            set => SetValue(DisplayedTimeOrFallbackProperty, value);
        }

        public ZonedTimestamp DisplayedTime
        {
            get => (ZonedTimestamp)GetValue(DisplayedTimeProperty);
            set => SetValue(DisplayedTimeProperty, value);
        }

        public TimeService TimeContext
        {
            get => (TimeService)GetValue(TimeContextProperty);
            set => SetValue(TimeContextProperty, value);
        }

        public TimeReference? OverrideTimeZoneToShow
        {
            get => (TimeReference?)GetValue(OverrideTimeZoneToShowProperty);
            set => SetValue(OverrideTimeZoneToShowProperty, value);
        }

        /// <summary>
        /// Read-only view of the status text that Render publishes.
        /// </summary>
        public ICurrentValue<string> StatusMessage => statusMessage.CurrentValue;

        private void ToggleTimeZone()
        {
            // Example: with no override and settings showing Local, successive clicks set UTC,
            // then Origin, then Local. Any value other than Local or Origin moves to Origin.
            TimeReference current = OverrideTimeZoneToShow ?? TimeContext.CurrentTimeSettings.TimeZoneToShow;
            TimeReference next;
            if (current == TimeReference.Local)
            {
                next = TimeReference.UTC;
            }
            else if (current == TimeReference.Origin)
            {
                next = TimeReference.Local;
            }
            else
            {
                next = TimeReference.Origin;
            }
            OverrideTimeZoneToShow = next;
        }

        private void ShowDetailsPopup()
        {
            // The fallback's zoned timestamp wins. If the fallback is null or yields null,
            // DisplayedTime is used. If both are null, no popup opens.
            ZonedTimestamp timestamp = DisplayedTimeOrFallback?.GetZonedTimestamp() ?? DisplayedTime;
            if (timestamp == null)
            {
                return;
            }

            // Placed relative to this control at its bottom edge, shifted up and left by 6.
            // StaysOpen false lets WPF close it when the user clicks outside it.
            Popup popup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.RelativePoint,
                VerticalOffset = ActualHeight - 6d,
                HorizontalOffset = -6d,
                AllowsTransparency = true,
                StaysOpen = false
            };
            detailsPopup = popup;
            TimeInfoPanel panel = new TimeInfoPanel();
            panel.ShownInfo = new TimeDetails(timestamp, TimeContext);
            popup.Child = panel;
            popup.IsOpen = true;
        }

        private void OnZoneLinkClick(object sender, RoutedEventArgs e)
        {
            ToggleTimeZone();
        }

        private void OnTimeLinkClick(object sender, RoutedEventArgs e)
        {
            ShowDetailsPopup();
        }

        /// <summary>
        /// Each label helper returns the zone label's text and font family from ClockFonts; Render
        /// picks one by zone.
        /// </summary>
        internal static (string, FontFamily) GetUtcLabel()
        {
            return ClockFonts.GetFontForZone(TimeReference.UTC);
        }

        internal static (string, FontFamily) GetOriginLabel()
        {
            return ClockFonts.GetFontForZone(TimeReference.Origin);
        }

        internal static (string, FontFamily) GetLocalLabel()
        {
            return ClockFonts.GetFontForZone(TimeReference.Local);
        }

        private void LogActivation()
        {
            Log.Log($"{StringTable.Lookup(-274405049)}{instanceId}");
        }

        private void LogDeactivation()
        {
            Log.Log($"{StringTable.Lookup(-274404995)}{instanceId}");
        }

        /// <summary>
        /// Requires owner to be set before Render is called. lastRendered holds the zone and
        /// formatted pair last drawn, and is null while the fallback is shown.
        /// </summary>
        private sealed class DisplayUpdater
        {
            public (TimeReference, (string, string))? lastRendered;
            public TimeDisplayView owner;

            internal void Render(ZonedTimestamp timestamp, TimeSettings settings, TimeReference? overrideZone, OptionalTime fallback)
            {
                Log.Log($"{StringTable.Lookup(-274403808)}{owner.instanceId}{StringTable.Lookup(-274403750)}{timestamp?.GetTimestamp()}{StringTable.Lookup(-274403776)}{fallback?.Text}");

                // A fallback that yields a zoned timestamp replaces the passed timestamp;
                // otherwise the passed timestamp is kept.
                if (fallback != null)
                {
                    ZonedTimestamp fromFallback = fallback.GetZonedTimestamp();
                    if (fromFallback != null)
                    {
                        timestamp = fromFallback;
                    }
                }

                if (timestamp != null)
                {
                    // The override zone takes precedence over the settings' zone. The formatted
                    // pair's first item goes into timeRun; both items go into the status message.
                    TimeReference zone = overrideZone ?? settings.TimeZoneToShow;
                    (string, string) formatted = owner.TimeContext.FormatTimestamp(timestamp, zone, false);

                    // Tuple equality compares the strings by value. The skip can only happen while
                    // the time blocks are already visible, because the fallback branch resets
                    // lastRendered to null whenever it hides them.
                    if (lastRendered.HasValue
                        && lastRendered.Value.Item1 == zone
                        && lastRendered.Value.Item2 == formatted)
                    {
                        return;
                    }

                    (string, FontFamily) label;
                    // Origin and UTC get their own labels; Local and any other value use the local
                    // label.
                    switch (zone)
                    {
                        case TimeReference.Origin:
                            label = GetOriginLabel();
                            break;
                        case TimeReference.UTC:
                            label = GetUtcLabel();
                            break;
                        default:
                            label = GetLocalLabel();
                            break;
                    }
                    owner.zoneRun.Text = label.Item1;
                    owner.zoneRun.FontFamily = label.Item2;

                    string text = formatted.Item1 + " " + formatted.Item2;
                    string suffix;
                    // Chosen with the same zone rules as the label above, so the status suffix
                    // always matches the label shown.
                    switch (zone)
                    {
                        case TimeReference.Origin:
                            suffix = StringTable.Lookup(-274403764);
                            break;
                        case TimeReference.UTC:
                            suffix = StringTable.Lookup(-274403733);
                            break;
                        default:
                            suffix = StringTable.Lookup(-274403690);
                            break;
                    }
                    // Example: formatted ("A", "B") publishes "A B" plus the zone suffix, while
                    // timeRun shows only "A".
                    owner.statusMessage.Update(string.Concat(text, suffix));

                    owner.timeRun.Text = formatted.Item1;
                    owner.fallbackTextBlock.Visibility = Visibility.Collapsed;
                    owner.zoneTextBlock.Visibility = Visibility.Visible;
                    owner.timeTextBlock.Visibility = Visibility.Visible;
                    // Recorded only after every control update, so the next identical call skips
                    // all of them.
                    lastRendered = (zone, formatted);
                }
                else
                {
                    // Clearing the cache forces the next timestamp render to redraw, even if its
                    // zone and text equal the last drawn ones.
                    lastRendered = null;
                    string fallbackText = fallback?.Text ?? string.Empty;
                    // Three cases follow. If the same non-blank text is already set, the block is
                    // only shown and the status is left unchanged. New non-blank text is set,
                    // shown and published. Blank or null text hides the block and publishes an
                    // empty status.
                    if (owner.fallbackTextBlock.Text == fallbackText && !string.IsNullOrWhiteSpace(fallbackText))
                    {
                        owner.fallbackTextBlock.Visibility = Visibility.Visible;
                    }
                    else if (!string.IsNullOrWhiteSpace(fallbackText))
                    {
                        owner.fallbackTextBlock.Text = fallbackText;
                        owner.fallbackTextBlock.Visibility = Visibility.Visible;
                        owner.statusMessage.Update(fallbackText);
                    }
                    else
                    {
                        owner.fallbackTextBlock.Visibility = Visibility.Collapsed;
                        owner.statusMessage.Update(string.Empty);
                    }
                    // The zone and time blocks are hidden in every fallback case.
                    owner.zoneTextBlock.Visibility = Visibility.Collapsed;
                    owner.timeTextBlock.Visibility = Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Unpacks the four values when they arrive together as one tuple and passes them to
            /// Render in the same order.
            /// </summary>
            internal void RenderFromTuple((ZonedTimestamp, TimeSettings, TimeReference?, OptionalTime) values)
            {
                var (timestamp, settings, overrideZone, fallback) = values;
                Render(timestamp, settings, overrideZone, fallback);
            }
        }
    }
}
namespace Shell
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    /// <summary>
    /// Class <see cref="TimeTemplateSelector"/>.
    /// </summary>
    [ContentProperty(nameof(Templates))]
    public sealed class TimeTemplateSelector :
        DataTemplateSelector
    {
        /// <summary>
        /// Starts empty. Because this is the ContentProperty, mappings written as child elements in
        /// XAML are added to this list.
        /// </summary>
        private List<TypeTemplateMapping> _templates = new List<TypeTemplateMapping>();

        #region Public properties

        /// <summary>
        /// Gets or sets the templates.
        /// </summary>
        public List<TypeTemplateMapping> Templates
        {
            get => _templates;
            set => _templates = value;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Selects a template.
        /// </summary>
        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject dependencyObject)
        {
            // A null item gives a null type, which matches only a mapping whose Type is null.
            Type itemType = item?.GetType();


            // Mappings are checked in list order and the first match wins. Only exact type
            // equality counts, so derived types and interfaces do not match.
            foreach (TypeTemplateMapping template in Templates)
            {
                if (template.Type == itemType)
                {
                    return template.DataTemplate;
                }
            }

            // Returns null when no mapping matches, including when the list is empty.
            return null;
        }
        #endregion
    }
}
