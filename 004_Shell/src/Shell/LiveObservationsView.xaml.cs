/*
 * Shows a live, newest-first list of observations in a tree list view, with one column per
 * detector field and a band of labels above the columns that groups adjacent columns by detector.
 * On activation it subscribes to the Helpers value to keep IPInfoContext current, rebuilds the
 * detector-field columns whenever the view model's detector type models change, and inserts each
 * observation from the view model's stream at the top of a list capped at 35 rows. Column reorder
 * and visibility events recompute the grouping band, and layout and resize events resize its
 * labels. A scroll viewer found by name in the visual tree shifts the band so it follows
 * horizontal scrolling. The column header menu is regrouped under detector headings, and a row
 * button opens a detail popup.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Grids;
using System.Collections.Immutable;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Shell
{
    /// <summary>Interaction logic for LiveObservationsView.xaml</summary>
    public sealed partial class LiveObservationsControl
    {
        /// <summary>
        /// Backing property for IPInfoContext, which is filled from the Helpers stream on
        /// activation and handed to each detail popup.
        /// </summary>
        public static readonly DependencyProperty IPInfoContextProperty
            = DependencyProperty.Register(nameof(IPInfoContext), typeof(PeerFilterManager), typeof(LiveObservationsControl));
        /// <summary>
        /// Helpers is read through WhenAnyObservable on activation, so every value it produces
        /// updates IPInfoContext.
        /// </summary>
        public static readonly DependencyProperty HelpersProperty
            = DependencyProperty.Register(nameof(Helpers), typeof(ICurrentValue<BindingSet>), typeof(LiveObservationsControl));

        public PeerFilterManager? IPInfoContext
        {
            get { return (PeerFilterManager?)GetValue(IPInfoContextProperty); }
            set { SetValue(IPInfoContextProperty, value); }
        }

        /// <summary>
        /// Root collection of the tree list, kept newest first and trimmed to 35 items by
        /// InsertObservation.
        /// </summary>
        private ObservableCollection<ObservationViewModel> observations = new ObservableCollection<ObservationViewModel>();
        public ICurrentValue<BindingSet> Helpers
        {
            get { return (ICurrentValue<BindingSet>)GetValue(HelpersProperty); }
            set { SetValue(HelpersProperty, value); }
        }

        public LiveObservationsControl()
        {
            InitializeComponent();

            // The theme's list header border brush draws the lines between grouping labels; if the
            // resource is not found, the gray text system color is used instead.
            var bb = TryFindResource(ActiproSoftware.Windows.Themes.AssetResourceKeys.ListHeaderBorderNormalBrushKey) as Brush;
            this.groupingColumnLineBrush = bb ?? new SolidColorBrush(SystemColors.GrayTextColor);

            // Nested rows come from each item's Children property and start out expanded.
            this.lview.ItemAdapter = new TreeChildrenAdapter { ChildrenPath = "Children", ChildrenBinding = new Binding("Children"), IsExpandedDefault = true };
            this.lview.RootItem = new ColumnTreeRoot(observations);


            // Every subscription below is added to the activation's disposables, so all of them
            // end when the view deactivates.
            this.WhenActivated(disposables =>
            {
                // WhenAnyObservable follows the latest observable in Helpers, and each value's
                // IPInfoContext is applied on the dispatcher thread.
                this.WhenAnyObservable(v => v.Helpers)
                    .ObserveOn(Dispatcher)
                .Subscribe(h => IPInfoContext = h.IPInfoContext)
                .DisposeWith(disposables);

                // Each new detector type model dictionary rebuilds all detector-field columns from
                // scratch.
                this.WhenAnyValue(v => v.ViewModel!.AllDetectorTypeModels)
                    .ObserveOn(Dispatcher)
                    .Subscribe(i =>
                    {
                        var valueColumns = new List<TreeListViewColumn>();

                        // Detectors are ordered by display name and their fields by name, so each
                        // detector's columns are adjacent; UpdateColumnGrouping relies on that to
                        // form one labelled section per detector.
                        foreach (var detector in i.Values.OrderBy(a => a.GetDisplayName()))
                        {
                            
                            foreach (var observationType in detector.GetFields().OrderBy(n => n.GetName()))
                            {
                                // The cell template is built in code: each DetectorFieldView gets
                                // a fixed detector and field, and its DataContext is bound to the
                                // row's Observation.
                                var dt = new DataTemplate(typeof(ObservationViewModel));
                                var fac = new FrameworkElementFactory(typeof(DetectorFieldView));
                                fac.SetValue(DetectorFieldView.DetectorTypeProperty, detector);
                                fac.SetValue(DetectorFieldView.FieldProperty, observationType);
                                fac.SetValue(FrameworkElement.DataContextProperty, new Binding("Observation"));
                                dt.VisualTree = fac;

                                var col = new TaggedTreeColumn<ColumnKey>(new ColumnKey(detector, observationType))
                                {
                                    Header = observationType.GetName(),
                                    Title = observationType.GetName(),
                                    CellTemplate = dt
                                };

                                valueColumns.Add(col);

                                // A disabled field still gets a column, but the column starts
                                // hidden; a later visibility change triggers
                                // lview_ColumnIsVisibleChanged and a regroup.
                                if (!observationType.GetEnabled())
                                {
                                    col.IsVisible = false;
                                }
                            }
                        }

                        // ToArray takes a snapshot, so columns can be removed without changing the
                        // collection being enumerated; only tagged detector-field columns are
                        // removed, and all other columns stay in place.
                        foreach (var c in lview.Columns.ToArray())
                        {
                            if (c is TaggedTreeColumn<ColumnKey>)
                            {
                                lview.Columns.Remove(c);
                            }
                        }

                        // The explicit type argument selects Enumerable.Reverse, which returns a
                        // reversed sequence; List.Reverse would reverse in place and return
                        // nothing. The new columns are appended after the remaining columns, and
                        // each detector's columns stay contiguous.
                        foreach (var vc in valueColumns.Reverse<TreeListViewColumn>())
                        {
                            lview.Columns.Add(vc);
                        }

                        // The visible column set has changed, so the grouping band must be
                        // rebuilt.
                        UpdateColumnGrouping();
                        
                    })
                .DisposeWith(disposables);

                // Null view models are skipped. Each later view model's Observations stream is
                // subscribed, and that inner subscription is tied to the same activation scope.
                this.WhenAnyValue(v => v.ViewModel)
                    .Where(db => db is not null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(db =>
                    {
                        db!.Observations.ObserveOn(RxApp.MainThreadScheduler).Subscribe(ob => InsertObservation(ob)).DisposeWith(disposables);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Puts the new observation at index 0 and then drops items from index 35 onward. For
        /// example, with 35 rows an insert gives 36, and the item at index 35, the oldest, is
        /// removed.
        /// </summary>
        private void InsertObservation(ObservationViewModel o)
        {
            this.observations.Insert(0, o);

            while (this.observations.Count > 35)
            {
                this.observations.RemoveAt(35);
            }
        }

        /// <summary>
        /// Column actual widths are only settled after layout, so each layout pass retries the
        /// scroll viewer search and reapplies the section label widths.
        /// </summary>
        private void lview_LayoutUpdated(object? sender, EventArgs e)
        {
            SetScroll();
        }

        /// <summary>
        /// Cached once found, which stops further visual tree searches and keeps the ScrollChanged
        /// handler attached once.
        /// </summary>
        ScrollViewer? lviewScrollViewer = null;

        /// <summary>
        /// Tab-joined identity of the visible columns in display order; the grouping band is
        /// rebuilt only when this changes.
        /// </summary>
        private string currentColumnGrouping = string.Empty;
        private readonly Brush groupingColumnLineBrush;
        /// <summary>
        /// Resizes the labels of the most recent sections; it does nothing until the first grouping
        /// is built.
        /// </summary>
        private Action scrollFunc = () => { };

        /// <summary>
        /// Walks the visible columns in order and starts a new section whenever the detector
        /// changes or the walk switches between detector and plain columns; plain columns share a
        /// "Primary" section. For example, Time, A.x, A.y, B.z, Note gives Primary(Time), A(x, y),
        /// B(z), Primary(Note). Only the first section has no left border and a LengthVariable of
        /// -1.
        /// </summary>
        private void UpdateColumnGrouping()
        {
            var newGrouping = string.Join('\t', lview.Columns.Where(c => c.IsVisible).Select(c =>
            {
                if (c is TaggedTreeColumn<ColumnKey> valueColumn)
                    return valueColumn.Tag.Detector.Identifier + "/" + valueColumn.Tag.ObservationType.Identifier;

                if (c.Header is string s)
                {
                    return s;
                }
                else
                {
                    return c.Title;
                }
            }));

            // When the grouping is unchanged, the labels are kept and only SetScroll runs to
            // refresh their widths.
            if (newGrouping != currentColumnGrouping)
            {
                currentColumnGrouping = newGrouping;
                var sections = new List<(Label Label, ImmutableList<TreeListViewColumn> AssociatedColumns, int LengthVariable)>();

                var hasValueColumn = false;
                var nextGroupingStart = true;
                DetectorTypeModel? currentDetectorId = null;
                (Label Label, ImmutableList<TreeListViewColumn> AssociatedColumns, int LengthVariable)? section = null;

                colGrouping.Children.Clear();

                var columns = this.lview.Columns
                    .Where(a => a.IsVisible);

                foreach (var column in columns)
                {
                    if (column is TaggedTreeColumn<ColumnKey> valueColumn)
                    {
                        hasValueColumn = true;
                        var valueColumnDetectorName = valueColumn.Tag.Detector.GetDisplayName();

                        if (currentDetectorId == valueColumn.Tag.Detector && section != null)
                        {
                            // Tuples are immutable, so the section is rebuilt with the column
                            // appended to its immutable list.
                            section = (section!.Value.Label, section.Value.AssociatedColumns.Add(column), section.Value.LengthVariable);
                        }
                        else
                        {
                            if (section != null)
                            {
                                sections.Add(section.Value);
                                // After the first section is stored, every later label gets a left
                                // border and a LengthVariable of 0.
                                nextGroupingStart = false;
                            }
                            var nextGrouping = MakeGroupingColumn(valueColumnDetectorName, nextGroupingStart);
                            section = (nextGrouping, ImmutableList<TreeListViewColumn>.Empty.Add(column), nextGroupingStart ? -1 : 0);
                        }

                        currentDetectorId = valueColumn.Tag.Detector;

                    }
                    else
                    {
                        // A plain column at the start or right after another plain column joins
                        // the current "Primary" section.
                        if (currentDetectorId == null)
                        {
                            if (section != null)
                            {
                                section = (section!.Value.Label, section.Value.AssociatedColumns.Add(column), section.Value.LengthVariable);
                            }
                            else
                            {
                                var nextGrouping = MakeGroupingColumn("Primary", nextGroupingStart);
                                section = (nextGrouping, ImmutableList<TreeListViewColumn>.Empty.Add(column), nextGroupingStart ? -1 : 0);
                            }
                        }
                        else
                        {
                            if (section != null)
                            {
                                sections.Add(section.Value);
                                nextGroupingStart = false;
                            }
                            var nextGrouping = MakeGroupingColumn("Primary", nextGroupingStart);
                            section = (nextGrouping, ImmutableList<TreeListViewColumn>.Empty.Add(column), nextGroupingStart ? -1 : 0);
                        }
                        // Resetting the detector makes a following detector column open a new
                        // section, even when its detector matches the one before the plain column.
                        currentDetectorId = null;
                    }
                }

                if (section != null)
                {
                    sections.Add(section.Value);
                }

                foreach(var s in sections)
                {
                    var col = s.Label;

                    colGrouping.Children.Add(col);
                }

                // The band is collapsed when no detector-field column is visible.
                colGrouping.Visibility = hasValueColumn? Visibility.Visible : Visibility.Collapsed;

                // The lambda captures this sections list, so later layout, resize and scroll
                // passes can refresh the widths without regrouping.
                scrollFunc = () => SetLengths(sections);
            }

            
            // Runs on every call, so label widths follow column width changes even when the
            // grouping is unchanged.
            SetScroll();
        }

        private void SetScroll()
        {
            SetScroll(lview);
            scrollFunc();
        }

        /// <summary>
        /// Depth-first search of the visual tree for the ScrollViewer named "ELV_ScrollViewer".
        /// Scroll viewers with other names are searched inside, and the search returns at once
        /// after a match is cached.
        /// </summary>
        private void SetScroll(DependencyObject obj)
        {
            if (lviewScrollViewer != null)
                return;

            if (obj is ScrollViewer sv)
            {
                if (sv.Name.Equals("ELV_ScrollViewer"))
                {
                    lviewScrollViewer = sv;
                    lviewScrollViewer.ScrollChanged += LviewScrollViewer_ScrollChanged;
                }
                else
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                    {
                        SetScroll(VisualTreeHelper.GetChild(obj, i));
                    }
                }
            }
            else
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    SetScroll(VisualTreeHelper.GetChild(obj, i));
                }
            }
        }

        private void LviewScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // The band is shifted left by the horizontal offset, so its labels stay aligned with
            // the scrolled columns.
            this.colGrouping.Width = this.lview.Width;
            this.colGrouping.Margin = new Thickness(-e.HorizontalOffset, 0, 0, 0);
        }

        private void lview_ColumnReordered(object? sender, TreeListViewColumnEventArgs e)
        {
            UpdateColumnGrouping();
        }

        private void lview_ColumnsResized(object sender, RoutedEventArgs e)
        {
            SetScroll();
        }

        private void lview_ColumnIsVisibleChanged(object? sender, TreeListViewColumnEventArgs e)
        {
            UpdateColumnGrouping();
        }

        /// <summary>
        /// Takes the menu items after the first Separator as the column toggles and removes them.
        /// It then pairs them by position with the columns whose CanToggleVisibility is true or
        /// unset, and re-adds them with a detector heading before each run of a detector's columns.
        /// Zip stops at the shorter of the two lists.
        /// </summary>
        private void lview_ColumnHeaderMenuRequested(object? sender, TreeListViewColumnMenuEventArgs e)
        {
            var menu = e.Menu;
            var visibleColumns = this.lview.Columns
                .Where(c => c.CanToggleVisibility ?? true)
                .ToArray();

            var columns_menuItem_pairs = new List<MenuItem>();

            var doing_already_defined_column_menus = false;
            foreach(var m in menu.Items.OfType<object>().ToArray())
            {
                // Items up to and including the first Separator are left in the menu untouched.
                if (doing_already_defined_column_menus == false)
                {
                    if (m is Separator)
                    {
                        doing_already_defined_column_menus = true;
                    }
                }
                else
                {
                    if (m is MenuItem menu_item)
                    {
                        columns_menuItem_pairs.Add(menu_item);
                        menu.Items.Remove(m);
                    }
                }
            }

            var columns_menus_zipped = visibleColumns.Zip(columns_menuItem_pairs).ToArray();
            {
                DetectorTypeModel? currentDetectorId = null;
                var headingStyle = Application.Current.FindResource(ActiproSoftware.Windows.Themes.SharedResourceKeys.MenuHeadingStyleKey) as Style;

                foreach (var (c, u) in columns_menus_zipped)
                {
                    if (c is TaggedTreeColumn<ColumnKey> sobserv)
                    {
                        // A heading is added only when the detector differs from the previous
                        // column's, so each run of one detector's columns gets a single heading.
                        if (sobserv.Tag.Detector != currentDetectorId)
                        {
                            var devheading = new MenuItem { Style = headingStyle, Header = sobserv.Tag.Detector.GetDisplayName() };
                            menu.Items.Add(devheading);
                        }

                        currentDetectorId = sobserv.Tag.Detector;
                    }
                    else
                    {
                        // Plain columns at the start of the menu get no "Primary" heading, because
                        // currentDetectorId starts out null.
                        if (currentDetectorId != null)
                        {
                            var othheading = new MenuItem { Style = headingStyle, Header = "Primary" };
                            menu.Items.Add(othheading);
                        }
                        currentDetectorId = null;
                    }

                    menu.Items.Add(u);
                }
            }
        }

        public ICurrentValue<ParsedTZInfo?> PotentialDetectors { get; internal set; }

        private Popup? popup;

        /// <summary>
        /// Builds a popup anchored to the clicked button, placed below it and offset 6 units left
        /// and 6 up from its bottom; StaysOpen false lets it close when the user clicks outside it.
        /// The popup is only opened when the observation's type identifier is found in
        /// AllDetectorTypeModels.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var but = (Button)sender;
            var obs = (ObservationViewModel)but.DataContext;

            var pop = new Popup();
            pop.PlacementTarget = but;
            pop.Placement = PlacementMode.RelativePoint;

            pop.VerticalOffset = but.ActualHeight - 6;
            pop.HorizontalOffset = -6;
            pop.AllowsTransparency = true;
            pop.StaysOpen = false;
            

            this.popup = pop;


            if (ViewModel!.AllDetectorTypeModels.TryGetValue(obs.Observation.ObservationTypeIdentifier, out var det))
            {
                var detailView = new BlipDetailView();
                detailView.SetContext(this.IPInfoContext);
                detailView.Observation = obs.Observation;
                detailView.FriendlyDetectorType = det;

                pop.Child = detailView;

                pop.IsOpen = true;
            }
        }

        /// <summary>
        /// Each label's width is the sum of its columns' widths plus LengthVariable clamped at
        /// zero, so the first section's -1 adds nothing. For example, columns 80 and 120 wide give
        /// a label 200 wide.
        /// </summary>
        private static void SetLengths(List<(Label Label, ImmutableList<TreeListViewColumn> AssociatedColumns, int LengthVariable)> sections)
        {
            foreach (var section in sections)
            {
                var lengthVariable = Math.Max(section.LengthVariable, 0);
                section.Label.Width = section.AssociatedColumns.Sum(c => ColumnLength(c)) + lengthVariable;
            }
        }

        /// <summary>
        /// Hidden columns count as 0, and a column whose ActualWidth is NaN counts as 5.
        /// </summary>
        private static double ColumnLength(TreeListViewColumn c)
        {
            if (!c.IsVisible)
            {
                return 0;
            }
            else
            {
                if (!double.IsNaN(c.ActualWidth))
                {
                    return c.ActualWidth;
                }
                else
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// Every label except the first section's gets a one-unit left border as a divider; long
        /// names are trimmed with an ellipsis, and the full name is shown in the tooltip.
        /// </summary>
        private Label MakeGroupingColumn(string detectorName, bool isFirstSection)
        {
            var label = new Label
            {
                Padding = new Thickness(4, 2, 4, 3),
                FontSize = 11,
                Content = new TextBlock(new Run(detectorName)) { TextTrimming = TextTrimming.CharacterEllipsis },
                BorderBrush = groupingColumnLineBrush,
                BorderThickness = new Thickness
                {
                    Left = isFirstSection ? 0 : 1,
                    Top = 0,
                    Right = 0,
                    Bottom = 0
                },
                ToolTip = detectorName
            };

            return label;
        }

        /// <summary>
        /// Record with value equality that tags each detector-field column with its detector and
        /// field; the grouping code and the header menu read it back.
        /// </summary>
        private sealed record ColumnKey(DetectorTypeModel Detector, ExtraFieldModel ObservationType);
    }
}
