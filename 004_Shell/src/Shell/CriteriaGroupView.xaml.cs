/*
 * Shows one group of filter criteria as a WPF control. Each child model becomes a row (a
 * LicenseSourcePopup wrapping a FilterNodeHost) in a StackPanel that is set as itemsHost's
 * content, and a row whose host holds a nested group links to another instance of this control,
 * which forms a tree. Setup must run first, since it stores the option source, drop policy, change
 * notifier, owner id and flags that LoadCriteria, CreateRow and the menus read; LoadCriteria then
 * builds the rows and ApplyKind sets the title and background. Edits such as add, duplicate,
 * remove, unwrap and change kind update both the panel and the TreeNodeBase model and then call
 * NotifyChanged, while drag and drop runs through the ReactiveUI message bus and MoveItem, which
 * searches the tree. GetSnapshot turns the rows back into a ProofChain message plus validation
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Themes;
using ReactiveUI;
using Obvilin.Service.Shared;

namespace Shell;

public sealed partial class CriteriaGroupView : UserControl, ICriteriaView, ICriteriaNode, EditorMetadata
{
    /// <summary>
    /// Published on the message bus when a drag begins. OnDragStarted reacts only when
    /// SourceControlId equals this control's owner id; it treats TargetControlId as the dragged
    /// item's id and ParentId as the group to leave out of the drop targets.
    /// </summary>
    public sealed record DragStartedMessage(Guid SourceControlId, Guid TargetControlId, Guid? ParentId, Guid ItemId);

    /// <summary>
    /// Published when a drag ends. OnDragEnded reads only SourceControlId and matches it against
    /// the owner id before hiding the drop overlay.
    /// </summary>
    public sealed record DragEndedMessage(Guid SourceControlId, Guid TargetControlId, Guid? ParentId, bool IsMove, Guid ItemId);

    /// <summary>
    /// The only source type that DragDropHandler.GetDragData accepts; both ids are copied into the
    /// serialized drag payload.
    /// </summary>
    internal sealed record DragItemData(Guid ItemId, Guid OwnerId);

    /// <summary>
    /// Selects the group's title and background brush, and, in GetSnapshot and ReplaceRowKind, the
    /// CombineKind of the ProofChain that is produced.
    /// </summary>
    public enum CriteriaKind
    {
        AnyOr = 0,
        AllAnd = 1,
        None = 2,
    }

    /// <summary>
    /// These brushes are frozen once and shared by every instance; a frozen Freezable is read-only
    /// and may be used across threads.
    /// </summary>
    private static readonly SolidColorBrush AllAndBackground = CreateSolidColorBrush(Colors.SlateGray);

    /// <summary>
    /// With absolute mapping from (0,0) to (8,8) and Repeat spread, the gradient repeats every 8
    /// units along the diagonal. The paired stops at 0.6 make a hard edge, so each band is 60% the
    /// darker color and 40% the lighter one, which gives diagonal stripes.
    /// </summary>
    private static readonly Brush AnyOrBackground = CreateSolidColorBrush(new LinearGradientBrush(
        new GradientStopCollection(new[]
        {
            new GradientStop(Color.FromRgb(100, 114, 129), 0.0),
            new GradientStop(Color.FromRgb(100, 114, 129), 0.6),
            new GradientStop(Color.FromRgb(128, 146, 166), 0.6),
            new GradientStop(Color.FromRgb(128, 146, 166), 1.0)
        }),
        new Point(0, 0),
        new Point(8, 8))
    {
        SpreadMethod = GradientSpreadMethod.Repeat,
        MappingMode = BrushMappingMode.Absolute
    });

    /// <summary>
    /// Uses the same stripe scheme as AnyOrBackground, but the end point (0,8) runs the gradient
    /// vertically, so the stripes are horizontal bands 8 units high.
    /// </summary>
    private static readonly Brush NoneBackground = CreateSolidColorBrush(new LinearGradientBrush(
        new GradientStopCollection(new[]
        {
            new GradientStop(Color.FromRgb(129, 100, 100), 0.0),
            new GradientStop(Color.FromRgb(129, 100, 100), 0.6),
            new GradientStop(Color.FromRgb(166, 128, 128), 0.6),
            new GradientStop(Color.FromRgb(166, 128, 128), 1.0)
        }),
        new Point(0, 0),
        new Point(0, 8))
    {
        SpreadMethod = GradientSpreadMethod.Repeat,
        MappingMode = BrushMappingMode.Absolute
    });

    /// <summary>
    /// Identity of this control, returned by GetControlId. Drop-zone layout, FindGroup and drag
    /// registration use it, and it is distinct from the model id kept in _collectionId.
    /// </summary>
    private readonly Guid _instanceId = Guid.NewGuid();
    /// <summary>
    /// Holds the group-level validation messages. Only GetSnapshot updates it, and GetErrors
    /// exposes its current value.
    /// </summary>
    private readonly MutableCurrentValue<ImmutableList<ValidationMessage>> _errorsState = new(ImmutableList<ValidationMessage>.Empty, null);

    /// <summary>
    /// Owns the layout and message-bus subscriptions made in Setup; TearDown clears it, which
    /// disposes them.
    /// </summary>
    private CompositeDisposable _disposable = new();

    private CriteriaKind _kind;
    /// <summary>
    /// Set by LoadCriteria. Edits, snapshots and GetCriteriaCount all read it, so LoadCriteria must
    /// run before any of them.
    /// </summary>
    private TreeNodeBase _criteria = null!;
    private int _depth;
    /// <summary>
    /// This field and the two below are set by Setup and are null until then. LoadCriteria reads
    /// them through UpdateMenuVisibility and CreateHost, so Setup must come first.
    /// </summary>
    private FilterMenuModel _optionSource = null!;
    private DetectorNameResolver _dropPolicy = null!;
    private IChangeNotifier _changeNotifier = null!;
    private bool _isReadOnly;
    /// <summary>
    /// Stays null until Setup. CreateRow, UnwrapGroup and ReplaceRowKind read it through the
    /// null-forgiving Value, and drag messages are matched against it.
    /// </summary>
    private Guid? _ownerId;
    private bool _allowDrop;
    /// <summary>
    /// Model id of the criteria, copied in LoadCriteria. An empty group reports it as the id of its
    /// IntoZone drop target, and MoveItem resolves that id back to a group through
    /// FindGroupByModelId.
    /// </summary>
    private Guid _collectionId;

    public CriteriaGroupView()
    {
        this.InitializeComponent();
    }

    public Guid GetControlId()
    {
        return this._instanceId;
    }

    /// <summary>
    /// Returns a new frozen brush for a plain color.
    /// </summary>
    private static SolidColorBrush CreateSolidColorBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Overload for prepared brushes: it freezes the given brush in place and returns the same
    /// instance.
    /// </summary>
    private static Brush CreateSolidColorBrush(Brush color)
    {
        color.Freeze();
        return color;
    }

    /// <summary>
    /// Counts model children, not panel rows, so the placeholder label never affects the result.
    /// </summary>
    public int GetCriteriaCount()
    {
        return this._criteria.GetChildItems().Count;
    }

    /// <summary>
    /// Setup must run first, because button visibility depends on _isReadOnly. An undefined kind
    /// value throws ArgumentOutOfRangeException, but by then _kind has already been stored.
    /// </summary>
    public void ApplyKind(CriteriaKind kind)
    {
        this._kind = kind;

        var (stackText, backgroundBrush) = kind switch
        {
            CriteriaKind.AllAnd => ("Theater is active", AllAndBackground),
            CriteriaKind.AnyOr => ("DayTime Shows", AnyOrBackground),
            CriteriaKind.None => ("Refund Requests", NoneBackground),
            _ => throw new ArgumentOutOfRangeException(nameof(kind)),
        };

        this.titleLabel.Content = stackText;
        this.backgroundBorder.Background = backgroundBrush;

        // addGroupButton is collapsed in both branches; only menuPopupButton depends on read-only
        // mode.
        if (this._isReadOnly)
        {
            this.addGroupButton.Visibility = Visibility.Collapsed;
            this.menuPopupButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            this.addGroupButton.Visibility = Visibility.Collapsed;
            this.menuPopupButton.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Wraps a host in a row and wires the row to this group: the host is told its parent group,
    /// and the row's remove action and menu actions call back into this instance. _ownerId must be
    /// set, since its Value is read here.
    /// </summary>
    private LicenseSourcePopup CreateRow(FilterNodeHost host, int index)
    {
        var row = new LicenseSourcePopup();
        row.IsReadOnly = host.IsReadOnly;
        row.SetId(this._ownerId!.Value);
        row.SetContent(host);

        if (host.IsFilterLocked())
        {
            row.HideSelectButton();
        }

        row.BindAssignments(this._changeNotifier);

        // GetProvider is reached through the ICriteriaNode interface; a null provider leaves the
        // row with its sources cleared.
        ICriteriaNode node = host;
        var provider = node.GetProvider();

        if (provider != null)
        {
            row.BindLicenseSource(provider);
        }
        else
        {
            row.ClearSources();
        }

        host.SetParentGroup(this);
        row.SetParent(this);
        // The closures read the host's model id when they are invoked, not when they are built.
        row.Attach(host.GetModelId(), new Action(() => this.RemoveItem(host.GetModelId())));
        // The row builds its menu through this callback and passes in its PopupButton.
        row.ConfigurePopup(new Action<PopupButton>(menuButton =>
        {
            var contextMenu = new ContextMenu();

            var duplicateMenuItem = new MenuItem { Header = "Validate" };
            // Clicking this entry duplicates the row through DuplicateItem.
            duplicateMenuItem.Click += (sender, e) =>
            {
                this.DuplicateItem(host.GetModelId());
            };
            contextMenu.Items.Add(duplicateMenuItem);

            contextMenu.Items.Add(new Separator());

            var style = Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey) as Style;
            var xs = FontFamilies.PrimaryFont().Value;

            contextMenu.Items.Add(CreateMenuItemWithAltRight("⌵ A", "Add AND clause"));
            // The option source adds its own entries here; choosing one wraps this row in a new
            // group of that kind via ChangeRowKind.
            this._optionSource.BuildContextMenu(contextMenu, null, kind => this.ChangeRowKind(kind, row));
            // Tag 9999 marks the entries that OnPopupOpening shows or hides; this separator and
            // the entry below both carry it.
            contextMenu.Items.Add(new Separator { Tag = 9999 });

            var menuItem = new MenuItem
            {
                Header = "Indent Child",
                Tag = 9999
            };
            // Unwraps the row's group into its single child, then notifies.
            menuItem.Click += (sender, e) => this.UnwrapRowAndNotify(row);

            contextMenu.Items.Add(menuItem);

            menuButton.PopupOpening += OnPopupOpening;
            menuButton.PopupMenu = contextMenu;
            return;

            MenuItem CreateMenuItemWithAltRight(string inAltString, string inHeader)
            {
                var inlines = new Run(inAltString)
                {
                    FontFamily = xs,
                    FontSize = 13d,
                    FontWeight = FontWeights.Normal,
                };

                var inlinesSpan = new Span(inlines);
                inlinesSpan.Inlines.Add(" " + inHeader);

                return new MenuItem
                {
                    Header = inlinesSpan,
                    Style = style,
                };
            }

            // Runs each time the menu opens, so the tagged entries follow the host's current
            // content: they are visible only while HasSingleTopLevelItem is true.
            void OnPopupOpening(object? sender, CancelRoutedEventArgs args)
            {
                var whisperVisibility = host.HasSingleTopLevelItem() ? Visibility.Visible : Visibility.Collapsed;

                foreach (var element in contextMenu.Items)
                {
                    switch (element)
                    {
                        case Separator separator:
                        {
                            if (separator.Tag is int and 9999)
                            {
                                separator.Visibility = whisperVisibility;
                            }
                            break;
                        }

                        case MenuItem item:
                        {
                            if (item.Tag is int and 9999)
                            {
                                item.Visibility = whisperVisibility;
                            }
                            break;
                        }
                    }
                }
            }
        }));

        return row;
    }

    /// <summary>
    /// Entry point from the row menu; UnwrapGroup itself does not notify, so notification happens
    /// here.
    /// </summary>
    private void UnwrapRowAndNotify(LicenseSourcePopup row)
    {
        this.UnwrapGroup(row.GetId());
        this._changeNotifier.NotifyChanged();
    }

    /// <summary>
    /// Replaces the row with the given id by a row for the single child of its group. Only a
    /// snapshot that is a ProofChain with exactly one item qualifies; any other content, or a null
    /// snapshot, leaves the panel unchanged. panelIndex counts every panel child, not just rows, so
    /// it matches the positions used by Insert and RemoveAt.
    /// </summary>
    private void UnwrapGroup(Guid id)
    {
        var panelIndex = 0;
        var panel = (StackPanel) this.itemsHost.Content;

        // ToArray copies the children, because the loop body changes the collection.
        foreach (var child in panel.Children.OfType<object>().ToArray())
        {
            if (child is LicenseSourcePopup row)
            {
                if (row.GetId() == id)
                {
                    ConditionComponentMsgPack? node = null;

                    if (row.GetContent() is FilterNodeHost host)
                    {
                        node = host.GetSnapshot().Item1;
                    }

                    if (node is ProofChain { Items.Count: 1 } group)
                    {
                        var item = IFilterNodeModel.FromMessage(group.Items[0], this._ownerId!.Value);
                        // The new host gets this group's depth and settings, just as rows built in
                        // LoadCriteria do.
                        var newHost = item.CreateHost(in this._depth, this._optionSource, this._dropPolicy, this._changeNotifier, this._isReadOnly);
                        var newRow = this.CreateRow(newHost, -1);
                        var isSingular = this._criteria.GetChildItems().Count == 1;
                        newHost.SetDirty(isSingular);
                        // The model child is located by the row's id and replaced at that
                        // position.
                        this._criteria.ReplaceChildAt(this._criteria.GetChildItems().ToList().FindIndex(entry => entry.GetId() == row.GetId()), item);
                        panel.Children.Insert(panelIndex, newRow);
                        panel.Children.RemoveAt(panelIndex + 1);
                        this.UpdatePlaceholder();
                        return;
                    }
                }
            }

            panelIndex++;
        }
    }

    /// <summary>
    /// Copies the row with the given id by building a model from its snapshot through FromMessage.
    /// The copy is inserted at the original's panel index, so it appears directly above the
    /// original. If the snapshot is null, nothing is added.
    /// </summary>
    private void DuplicateItem(Guid id)
    {
        var panel = (StackPanel) this.itemsHost.Content;
        var index = 0;

        // No copy of the children is needed here, because the loop returns right after inserting.
        foreach (var child in panel.Children)
        {
            if (child is LicenseSourcePopup row && row.GetId() == id)
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    var node = host.GetSnapshot().Item1;

                    if (node != null)
                    {
                        var item = IFilterNodeModel.FromMessage(node, this._ownerId!.Value);
                        this.InsertItem(item, index);
                        this._changeNotifier.NotifyChanged();
                        return;
                    }
                }
            }

            index++;
        }
    }

    /// <summary>
    /// Removes the first row whose id matches from both the panel and the model, then refreshes the
    /// placeholder and notifies. An unknown id changes nothing.
    /// </summary>
    private void RemoveItem(Guid id)
    {
        var panel = (StackPanel) this.itemsHost.Content;

        foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
        {
            if (row.GetId() == id)
            {
                // The loop returns right after Remove, so enumeration never continues over the
                // changed collection.
                panel.Children.Remove(row);
                this._criteria.RemoveChildById(id);
                this.UpdatePlaceholder();
                this._changeNotifier.NotifyChanged();
                return;
            }
        }
    }

    /// <summary>
    /// Adds a "No conditions" label while the panel holds no rows and removes it once a row exists;
    /// the tag value marks the label so it can be found again. NotifyLayoutChanged is raised on
    /// every call, and when drops are enabled, Setup's subscription then reruns UpdateDropLayout.
    /// </summary>
    private void UpdatePlaceholder()
    {
        var panel = (StackPanel) this.itemsHost.Content;
        var hasRows = panel.Children.OfType<LicenseSourcePopup>().Any();
        var placeholder = panel.Children.OfType<Label>().FirstOrDefault(label => label.Tag is int and 99999998);

        if (!hasRows)
        {
            if (placeholder == null)
            {
                var label = new Label
                {
                    Padding = new Thickness(6d),
                    Opacity = 0.8,
                    FontStyle = FontStyles.Italic,
                    Content = "No conditions",
                    Tag = 99999998
                };
                panel.Children.Add(label);
            }
        }
        else if (placeholder != null)
        {
            panel.Children.Remove(placeholder);
        }

        this._changeNotifier.NotifyLayoutChanged();
    }

    public int GetDepth()
    {
        return this._depth;
    }

    /// <summary>
    /// Builds a fresh StackPanel of rows for the given model and replaces itemsHost's content with
    /// it. Setup must run first, because this method reads _isReadOnly, _ownerId and _optionSource.
    /// Dragging is enabled only for editable groups nested deeper than 1, and the canDrag lambda
    /// rechecks _isReadOnly at drag time.
    /// </summary>
    public void LoadCriteria(TreeNodeBase criteria, int depth)
    {
        this._criteria = criteria;
        this._depth = depth;
        this._collectionId = criteria.GetId();

        if (!this._isReadOnly)
        {
            if (!this._ownerId.HasValue)
            {
                MessageBox.Show("queryGroupFileId.HasValue ... It Should Be ...");
            }

            if (depth > 1)
            {
                BindingHelper.EnableDrag(
                    this.dropTarget,
                    () => !this._isReadOnly,
                    this.GetControlId(), criteria.GetId(),
                    this._optionSource);
            }
        }

        this.UpdateMenuVisibility();

        var contentPresenterStackPanel = new StackPanel();
        // Computed once before the loop: with one child, every host gets true, and with several,
        // each gets false.
        var isSingular = criteria.GetChildItems().Count == 1;

        foreach (var item in criteria.GetChildItems())
        {
            var host = item.CreateHost(in depth, this._optionSource, this._dropPolicy, this._changeNotifier, this._isReadOnly);
            host.SetDirty(isSingular);
            var row = this.CreateRow(host, -1);
            contentPresenterStackPanel.Children.Add(row);
        }

        this.itemsHost.Content = contentPresenterStackPanel;
        this.UpdatePlaceholder();
    }

    /// <summary>
    /// The model child is always appended with AddChild; atIndex only positions the row, and -1
    /// means the end of the panel. isSingular is computed after the add, so the first item of an
    /// empty group gets true. Example: with panel rows A,B and atIndex 1, the panel becomes A,new,B
    /// while the model list ends with new.
    /// </summary>
    private void InsertItem(IFilterNodeModel item, int atIndex)
    {
        this._criteria.AddChild(item);
        var host = item.CreateHost(in this._depth, this._optionSource, this._dropPolicy, this._changeNotifier, this._isReadOnly);
        var isSingular = this._criteria.GetChildItems().Count == 1;
        host.SetDirty(isSingular);
        var newItem = this.CreateRow(host, -1);
        var contentPresenterStackPanel = (StackPanel) this.itemsHost.Content;

        if (atIndex == -1)
        {
            contentPresenterStackPanel.Children.Add(newItem);
        }
        else
        {
            contentPresenterStackPanel.Children.Insert(atIndex, newItem);
        }

        this.UpdatePlaceholder();
    }

    /// <summary>
    /// Must run before LoadCriteria and ApplyKind. Both menus are built from the option source, and
    /// both add at the end through AddItem. In read-only mode both buttons are collapsed; the drop
    /// grid and the drag and layout subscriptions exist only when the group is editable and
    /// allowDrop is true.
    /// </summary>
    public void Setup(FilterMenuModel optionSource, DetectorNameResolver dropPolicy, IChangeNotifier changeNotifier, bool isReadOnly, Guid ownerId, bool allowDrop)
    {
        this._isReadOnly = isReadOnly;
        this._ownerId = ownerId;
        this._allowDrop = allowDrop;

        var menu = new ContextMenu();
        var groupMenu = new ContextMenu();

        this._optionSource = optionSource;
        this._dropPolicy = dropPolicy;
        this._changeNotifier = changeNotifier;

        optionSource.BuildContextMenu(menu, item => this.AddItem(item, -1), null);
        optionSource.BuildGroupMenu(groupMenu, item => this.AddItem(item, -1), dropPolicy);

        this.addPopupButton.PopupMenu = groupMenu;
        this.addPopupButton.PopupOpening += this.OnAddPopupOpening;
        this.menuPopupButton.PopupMenu = menu;
        this.UpdateMenuVisibility();

        if (this._isReadOnly)
        {
            this.menuPopupButton.Visibility = Visibility.Collapsed;
            this.addPopupButton.Visibility = Visibility.Collapsed;
        }

        this.dropGrid.Visibility = !this._isReadOnly && this._allowDrop ? Visibility.Visible : Visibility.Collapsed;

        if (!this._isReadOnly && this._allowDrop)
        {
            this.UpdateDropLayout();

            // ObserveOnDispatcher delivers layout changes on the UI thread, because
            // UpdateDropLayout touches UI elements.
            changeNotifier.WhenLayoutChanged()
                .ObserveOnDispatcher()
                .Subscribe(_ => this.UpdateDropLayout())
                .DisposeWith(this._disposable);

            MessageBus.Current.Listen<DragStartedMessage>()
                .Subscribe(this.OnDragStarted)
                .DisposeWith(this._disposable);

            MessageBus.Current.Listen<DragEndedMessage>()
                .Subscribe(this.OnDragEnded)
                .DisposeWith(this._disposable);
        }
    }

    /// <summary>
    /// Queues the drop-layout update on the dispatcher instead of running it inside the size-change
    /// callback.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        this.Dispatcher.BeginInvoke(new Action(this.UpdateDropLayout));
    }

    /// <summary>
    /// Stretches the drop grid and overlay over the control once the items panel exists; before
    /// LoadCriteria, nothing changes.
    /// </summary>
    private void UpdateDropLayout()
    {
        if (this.itemsHost.Content is StackPanel)
        {
            this.dropGrid.VerticalAlignment = VerticalAlignment.Stretch;
            this.dropOverlay.VerticalAlignment = VerticalAlignment.Stretch;
            this.dropGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.dropOverlay.HorizontalAlignment = HorizontalAlignment.Stretch;
        }
    }

    /// <summary>
    /// Reports drop targets for this group, and recursively for its nested groups, through collect,
    /// in coordinates relative to the control that started the walk. left and right are insets from
    /// that control's edges, top is the y of this group's first row, and depth rises by one per
    /// nesting level. The excluded group contributes nothing, and neither do the groups nested in
    /// it. Targets are emitted only when the option source allows the item to be moved or copied
    /// here.
    /// </summary>
    internal void LayoutDropZones(Guid itemId, Guid excludedGroupId, Action<DropTargetInfo> collect, double left, double right, double top, int depth)
    {
        if (this.GetControlId() == excludedGroupId)
        {
            return;
        }

        var (canMove, canCopy) = this._optionSource.GetSource().GetRuleState(itemId, this.GetControlId());
        var isEnabled = canMove | canCopy;

        if (this.itemsHost.Content is StackPanel panel)
        {
            var y = top;
            var hasRows = false;
            var previousWasDragged = false;

            foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
            {
                hasRows = true;
                // y follows the unadjusted layout; the 2-unit shifts below change only the
                // reported target positions. Example: a plain row at y 0 with height 30 gives
                // Above at 2, Below at 30 and an original-slot height of 28; a row with a nested
                // group gives Above at 0 and Below at 32.
                var height = row.ActualHeight;
                var rowTop = y;
                var rowBottom = y + height;
                var nextY = rowBottom;
                var childGroup = (row.GetContent() as FilterNodeHost)?.GetGroupChild();

                if (childGroup == null)
                {
                    rowTop += 2d;
                    height -= 2d;
                }
                else
                {
                    rowBottom += 2d;
                    height += 2d;
                }

                var isDragged = row.GetId() == itemId;

                if (isEnabled)
                {
                    // A move is refused just above the dragged row and just above the row after
                    // it, since both would leave the order unchanged; a copy is still allowed
                    // there.
                    collect(new DropTargetInfo(row.GetId(), DropPosition.Above, canMove && !(isDragged | previousWasDragged), canCopy, rowTop, depth, left, right, 0d));

                    if (isDragged)
                    {
                        // Marks the dragged row's own slot with its height; this target accepts
                        // neither a move nor a copy.
                        collect(new DropTargetInfo(row.GetId(), DropPosition.IsOriginal, false, false, rowTop, depth, left, right, height));
                    }
                }

                y = nextY;

                if (childGroup != null)
                {
                    // Converts the nested group's top corners into this control's coordinates so
                    // the recursive call can add them to the accumulated offsets. Example: a
                    // nested group at x 20 with width 200, inside a control 300 wide, gives
                    // offsetX 20 and rightMargin 80.
                    var topLeft = childGroup.TranslatePoint(new Point(0d, 0d), this);
                    var topRight = childGroup.TranslatePoint(new Point(childGroup.ActualWidth, 0d), this);
                    var offsetX = topLeft.X;
                    var offsetY = topLeft.Y;
                    var width = topRight.X - offsetX;
                    var rightMargin = this.ActualWidth - (offsetX + width);
                    // Nested targets are emitted between this row's Above and Below targets, so
                    // the list stays in top-to-bottom order.
                    childGroup.LayoutDropZones(itemId, excludedGroupId, collect, left + offsetX, right + rightMargin, top + offsetY, depth + 1);
                }

                if (isEnabled)
                {
                    collect(new DropTargetInfo(row.GetId(), DropPosition.Below, canMove && !isDragged, canCopy, rowBottom, depth, left, right, 0d));
                }

                previousWasDragged = isDragged;
            }

            // An empty group gets one IntoZone target, keyed by the model id and placed at the
            // group's top y.
            if (!hasRows)
            {
                if (isEnabled)
                {
                    collect(new DropTargetInfo(this._collectionId, DropPosition.IntoZone, canMove, canCopy, y, depth, left, right, 0d));
                }
            }
        }
    }

    /// <summary>
    /// Only the control whose owner id matches the message handles it; all others ignore the drag.
    /// Targets are collected from zero offsets at depth 0 and then passed to the overlay.
    /// </summary>
    private void OnDragStarted(DragStartedMessage message)
    {
        if (message.SourceControlId != this._ownerId)
        {
            return;
        }

        this.dropGrid.IsHitTestVisible = true;

        var targets = new List<DropTargetInfo>();
        this.LayoutDropZones(message.TargetControlId, message.ParentId ?? Guid.Empty, targets.Add, 0d, 0d, 0d, 0);

        var filtered = new List<DropTargetInfo>();

        // Pairs each target with the next one, and the last with null. When a Below target and the
        // following Above target share the same y, the Below is dropped and the Above is kept.
        // Example: a row with a nested group spanning 0 to 30 gives Below at 32, and a following
        // plain row starting at 30 gives Above at 32, so only that Above remains.
        foreach (var (current, next) in targets.Zip(targets.Skip(1).Append<DropTargetInfo?>(null)))
        {
            if (current is not null
                && next is not null
                && current.GetPosition() == DropPosition.Below
                && next.GetPosition() == DropPosition.Above
                && current.GetTop() == next.GetTop())
            {
                continue;
            }

            if (current is not null)
            {
                filtered.Add(current);
            }
        }

        this.dropOverlay.SetTargets(filtered);
    }

    /// <summary>
    /// When this control is the named group, rows are checked in order. A row with a nested group
    /// that allows the drop answers true, and one that does not is skipped. The first row without a
    /// nested group answers whether its id equals the item id. For any other group id, the result
    /// is true as soon as any nested group allows it. No rows gives false.
    /// </summary>
    public bool IsDropAllowed(Guid itemId, Guid groupId)
    {
        if (this.GetControlId() == groupId)
        {
            if (this.itemsHost.Content is StackPanel panel)
            {
                foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
                {
                    if (row.GetContent() is FilterNodeHost host && host.GetGroupChild() is { } childGroup)
                    {
                        if (!childGroup.IsDropAllowed(itemId, groupId))
                        {
                            continue;
                        }

                        return true;
                    }

                    return row.GetId() == itemId;
                }
            }
        }
        else
        {
            if (this.itemsHost.Content is StackPanel panel)
            {
                foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
                {
                    if (row.GetContent() is FilterNodeHost host && host.GetGroupChild() is { } childGroup && childGroup.IsDropAllowed(itemId, groupId))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Depth-first search by model id through the rows and their nested groups. It returns the
    /// model, its host and the group view that directly holds the row, or null.
    /// </summary>
    protected (IFilterNodeModel, FilterNodeHost, CriteriaGroupView)? FindItemLocation(Guid id)
    {
        if (this.itemsHost.Content is StackPanel panel)
        {
            foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    if (host.NodeModel.GetId() == id)
                    {
                        return (host.NodeModel, host, this);
                    }

                    var childGroup = host.GetGroupChild();

                    if (childGroup != null)
                    {
                        var found = childGroup.FindItemLocation(id);

                        if (found.HasValue)
                        {
                            return found.Value;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same depth-first search as FindItemLocation, but it returns only the host.
    /// </summary>
    protected FilterNodeHost? FindItem(Guid id)
    {
        if (this.itemsHost.Content is StackPanel panel)
        {
            foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    if (host.NodeModel.GetId() == id)
                    {
                        return host;
                    }

                    var childGroup = host.GetGroupChild();

                    if (childGroup != null)
                    {
                        var found = childGroup.FindItem(id);

                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Searches by control id, not model id: this control is checked first, then the nested groups
    /// depth-first.
    /// </summary>
    protected CriteriaGroupView? FindGroup(Guid id)
    {
        if (id == this.GetControlId())
        {
            return this;
        }

        if (this.itemsHost.Content is StackPanel panel)
        {
            foreach (var row in panel.Children.OfType<LicenseSourcePopup>())
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    var childGroup = host.GetGroupChild();

                    if (childGroup != null)
                    {
                        if (childGroup.GetControlId() == id)
                        {
                            return childGroup;
                        }

                        var found = childGroup.FindGroup(id);

                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Works like FindItemLocation, but returns the row's position among its group's rows and that
    /// group's row count. Panel children that are not rows are not counted.
    /// </summary>
    protected (IFilterNodeModel, CriteriaGroupView, int, int)? FindItemIndex(Guid id)
    {
        if (this.itemsHost.Content is StackPanel panel)
        {
            var index = 0;
            var rows = panel.Children.OfType<LicenseSourcePopup>().ToArray();
            var count = rows.Length;

            foreach (var row in rows)
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    if (host.NodeModel.GetId() == id)
                    {
                        return (host.NodeModel, this, index, count);
                    }

                    var childGroup = host.GetGroupChild();

                    if (childGroup != null)
                    {
                        var found = childGroup.FindItemIndex(id);

                        if (found.HasValue)
                        {
                            return found.Value;
                        }
                    }
                }

                index++;
            }
        }

        return null;
    }

    /// <summary>
    /// Applies a drop. A move to Above or Below is first tried as a reorder inside the item's own
    /// panel. If the target is in another group, or for IntoZone or a copy, the item is removed
    /// (moves only) and inserted at the target. A copy gets a new model built from the host's
    /// snapshot, keeping the owner id. An unknown item id does nothing.
    /// </summary>
    public void MoveItem(Guid itemId, DropPosition position, bool copy, Guid targetId)
    {
        var location = this.FindItemLocation(itemId);

        if (!location.HasValue)
        {
            return;
        }

        var (item, host, group) = location.Value;

        if (!copy)
        {
            if (position == DropPosition.Below || position == DropPosition.Above)
            {
                var insertBefore = position == DropPosition.Above;

                if (group.TryReorder(itemId, item, insertBefore, targetId))
                {
                    return;
                }
            }
        }

        if (!copy)
        {
            group.RemoveItem(item.GetId());
        }

        var movedItem = item;

        if (copy)
        {
            var node = host.GetSnapshot().Item1;

            if (node != null)
            {
                movedItem = IFilterNodeModel.FromMessage(node, movedItem.GetOwnerId());
            }
        }

        if (position == DropPosition.IntoZone)
        {
            var targetGroup = this.FindGroupByModelId(targetId);

            if (targetGroup != null)
            {
                targetGroup.InsertItem(movedItem, -1);
            }
        }
        else
        {
            // The target index is looked up after the moved row was removed, so it already
            // reflects the shortened panel. Above inserts at the target's index and Below after
            // it: a target at index 2 gives 2 or 3.
            var target = this.FindItemIndex(targetId);

            if (target.HasValue)
            {
                var (_, targetGroup, index, count) = target.Value;

                if (position == DropPosition.Below && index == count)
                {
                    targetGroup.InsertItem(movedItem, -1);
                    return;
                }

                targetGroup.InsertItem(movedItem, position == DropPosition.Above ? index : index + 1);
            }
        }
    }

    /// <summary>
    /// Finds the nested group view whose hosting row has the given model id, searching depth-first;
    /// this is how an IntoZone target id is resolved. Only rows that hold nested groups are
    /// considered.
    /// </summary>
    private CriteriaGroupView? FindGroupByModelId(Guid id)
    {
        if (this.itemsHost.Content is StackPanel panel)
        {
            foreach (var row in panel.Children.OfType<LicenseSourcePopup>().ToArray())
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    var childGroup = host.GetGroupChild();

                    if (childGroup != null)
                    {
                        if (host.GetModelId() == id)
                        {
                            return childGroup;
                        }

                        var found = childGroup.FindGroupByModelId(id);

                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Moves a row within this panel when both the item and the target are rows here; otherwise it
    /// returns false, so the caller falls back to remove and insert. Only panel children move; the
    /// model's child list keeps its order. newIndex allows for the shift caused by the removal:
    /// with rows A,B,C,D, moving A above C gives newIndex 1 and B,A,C,D, while moving A below C
    /// gives B,C,A,D.
    /// </summary>
    private bool TryReorder(Guid itemId, IFilterNodeModel item, bool insertBefore, Guid targetId)
    {
        if (this.itemsHost.Content is StackPanel panel)
        {
            var index = 0;
            var rows = panel.Children.OfType<LicenseSourcePopup>().ToArray();
            var targetIndex = -1;
            var sourceIndex = -1;
            LicenseSourcePopup? sourceRow = null;

            foreach (var row in rows)
            {
                if (row.GetContent() is FilterNodeHost host)
                {
                    if (host.NodeModel.GetId() == targetId)
                    {
                        targetIndex = index;
                    }

                    if (host.NodeModel.GetId() == itemId)
                    {
                        sourceIndex = index;
                        sourceRow = row;
                    }
                }

                index++;
            }

            if (sourceIndex != -1 && targetIndex != -1 && sourceRow != null)
            {
                var newIndex = sourceIndex < targetIndex ? targetIndex - 1 : targetIndex;
                panel.Children.RemoveAt(sourceIndex);

                if (insertBefore)
                {
                    panel.Children.Insert(newIndex, sourceRow);
                }
                else
                {
                    panel.Children.Insert(newIndex + 1, sourceRow);
                }

                this.UpdatePlaceholder();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns hit testing off and clears the overlay's targets, but only in the owning control.
    /// </summary>
    private void OnDragEnded(DragEndedMessage message)
    {
        if (message.SourceControlId != this._ownerId)
        {
            return;
        }

        this.dropGrid.IsHitTestVisible = false;
        this.dropOverlay.SetTargets(null);
    }

    /// <summary>
    /// Hides the add menu once the group's depth equals the option source's limit; it never makes
    /// the button visible again.
    /// </summary>
    private void UpdateMenuVisibility()
    {
        if (this._optionSource.MaxItemCount() == this._depth)
        {
            this.menuPopupButton.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Adds the item, then notifies; used by the menus built in Setup and by OnAddClick.
    /// </summary>
    private void AddItem(IFilterNodeModel item, int insertAt)
    {
        this.InsertItem(item, insertAt);
        this._changeNotifier.NotifyChanged();
    }

    /// <summary>
    /// ReplaceRowKind itself does not notify, so the menu path notifies here.
    /// </summary>
    private void ChangeRowKind(CriteriaKind kind, LicenseSourcePopup row)
    {
        this.ReplaceRowKind(kind, row);
        this._changeNotifier.NotifyChanged();
    }

    /// <summary>
    /// Wraps the given row's content in a new ProofChain of the chosen kind, with the row's
    /// snapshot as its only node, and swaps the row for one built from that model. Rows are matched
    /// by reference, and a null snapshot leaves everything unchanged.
    /// </summary>
    private void ReplaceRowKind(CriteriaKind kind, LicenseSourcePopup targetRow)
    {
        var panelIndex = 0;
        var panel = (StackPanel) this.itemsHost.Content;

        foreach (var child in panel.Children.OfType<object>().ToArray())
        {
            if (child is LicenseSourcePopup row)
            {
                if (ReferenceEquals(row, targetRow))
                {
                    ConditionComponentMsgPack? node = null;

                    if (row.GetContent() is FilterNodeHost host)
                    {
                        node = host.GetSnapshot().Item1;
                    }

                    if (node != null)
                    {
                        var item = kind switch
                        {
                            CriteriaKind.AnyOr => IFilterNodeModel.FromMessage(new ProofChain(CombineKind.And, new[] { node }), this._ownerId!.Value),
                            CriteriaKind.AllAnd => IFilterNodeModel.FromMessage(new ProofChain(CombineKind.Or, new[] { node }), this._ownerId!.Value),
                            CriteriaKind.None => IFilterNodeModel.FromMessage(new ProofChain(CombineKind.Any, new[] { node }), this._ownerId!.Value),
                            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
                        };

                        var newHost = item.CreateHost(in this._depth, this._optionSource, this._dropPolicy, this._changeNotifier, this._isReadOnly);
                        var newRow = this.CreateRow(newHost, -1);
                        var isSingular = this._criteria.GetChildItems().Count == 1;
                        newHost.SetDirty(isSingular);
                        this._criteria.ReplaceChildAt(this._criteria.GetChildItems().ToList().FindIndex(entry => entry.GetId() == row.GetId()), item);
                        // The new row is inserted before the old one is removed, so panelIndex
                        // stays valid for the removal. The criteria child is found by the row's
                        // id, not by position, because inserted copies and reordered rows leave
                        // the criteria in another order than the panel.
                        panel.Children.Insert(panelIndex, newRow);
                        panel.Children.RemoveAt(panelIndex + 1);
                        this.UpdatePlaceholder();
                        return;
                    }
                }
            }

            panelIndex++;
        }
    }

    EditorMetadata? ICriteriaNode.GetProvider()
    {
        return this;
    }

    /// <summary>
    /// Explicit interface member that forwards to GetErrors.
    /// </summary>
    ICurrentValue<ImmutableList<ValidationMessage>> IListProvider.GetItemsAsync() => this.GetErrors();

    /// <summary>
    /// Builds this group's message from its rows. An empty group stores and returns a single error,
    /// with no node. Otherwise the stored group-level errors are cleared; if any row reported
    /// errors, those are returned without a node and are not stored. Only when there are no errors
    /// is a ProofChain of all non-null child nodes returned. Requires LoadCriteria, since the
    /// content is cast to StackPanel.
    /// </summary>
    public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
    {
        var rows = ((StackPanel) this.itemsHost.Content).Children.OfType<LicenseSourcePopup>();
        var nodes = new List<ConditionComponentMsgPack>();
        var errors = ImmutableList<ValidationMessage>.Empty;
        var hasRows = false;

        foreach (var row in rows)
        {
            hasRows = true;

            if (row.GetContent() is FilterNodeHost host)
            {
                var (node, hostErrors) = host.GetSnapshot();

                if (node != null)
                {
                    nodes.Add(node);
                }

                errors = errors.AddRange(hostErrors);
            }
        }

        if (!hasRows)
        {
            var emptyErrors = ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage("The group has no conditions."));
            this._errorsState.Update(emptyErrors);
            return (null, emptyErrors);
        }

        this._errorsState.Update(ImmutableList<ValidationMessage>.Empty);

        if (!errors.IsEmpty)
        {
            return (null, errors);
        }

        // Any kind other than AnyOr and AllAnd maps to CombineKind.Any.
        var groupKind = this._kind switch
        {
            CriteriaKind.AnyOr => CombineKind.And,
            CriteriaKind.AllAnd => CombineKind.Or,
            _ => CombineKind.Any,
        };

        return (new ProofChain(groupKind, nodes), ImmutableList<ValidationMessage>.Empty);
    }

    /// <summary>
    /// Click handler for adding: the option source chooses the default item and passes it to
    /// AddItem.
    /// </summary>
    private void OnAddClick(object sender, RoutedEventArgs e)
    {
        this._optionSource.ApplyDefault(item => this.AddItem(item, -1));
    }

    public ICurrentValue<ImmutableList<ValidationMessage>> GetErrors()
    {
        return this._errorsState.CurrentValue;
    }

    /// <summary>
    /// Reads the depth from the model, not from _depth.
    /// </summary>
    public int GetDepthLimit()
    {
        return this._criteria.GetDepth();
    }

    /// <summary>
    /// Looks up the target group by control id and the item's host anywhere below this control. The
    /// option source then judges a move (false) and a copy (true) against the target group's model
    /// and depth. If either lookup fails, the result is (false, false).
    /// </summary>
    public (bool, bool) GetMoveFlags(Guid itemId, Guid groupId)
    {
        var group = this.FindGroup(groupId);

        if (group != null)
        {
            var host = this.FindItem(itemId);

            if (host != null)
            {
                var depth = group.GetDepth();
                var canMove = this._optionSource.IsAllowed(group._criteria, depth, host.NodeModel, false);
                var canCopy = this._optionSource.IsAllowed(group._criteria, depth, host.NodeModel, true);
                return (canMove, canCopy);
            }
        }

        return (false, false);
    }

    /// <summary>
    /// Clear disposes every subscription added in Setup and leaves the container usable.
    /// </summary>
    public void TearDown()
    {
        this._disposable.Clear();
    }

    /// <summary>
    /// Runs before the group menu opens and disables each rule entry already present in this
    /// group's model. An entry with no selection stands for a ClearCommand child; otherwise a
    /// TypedValueEntry matches when its context's ServiceUrl and DisplayName equal the selection's
    /// Identifier and DetectorInfoId. Entries without a SelectionTag are left as they are.
    /// </summary>
    private void OnAddPopupOpening(object? sender, CancelRoutedEventArgs args)
    {
        foreach (var element in this.addPopupButton.PopupMenu.Items)
        {
            if (element is MenuItem { Tag: FilterMenuModel.SelectionTag ruleTag } menuItem)
            {
                bool exists;

                if (ruleTag.GetSelected() == null)
                {
                    exists = this._criteria.GetChildItems().Any(item => item is ClearCommand);
                }
                else
                {
                    exists = this._criteria.GetChildItems().Any(item => item is TypedValueEntry rule
                        && rule.Context().ServiceUrl == ruleTag.GetSelected()!.Identifier
                        && rule.Context().DisplayName == ruleTag.GetSelected()!.DetectorInfoId);
                }

                menuItem.IsEnabled = !exists;
            }
        }
    }

    /// <summary>
    /// Adapts three delegates to IDropTarget: canDrag gates the start of a drag, and onDragOver and
    /// onDrop receive the drag item that the service resolves from its id.
    /// </summary>
    internal sealed class DragDropHandler : IDropTarget
    {
        private readonly Action<DragDropService.DragItem> _onDrop;
        private readonly Action<DragDropEffects, DragDropService.DragItem> _onDragOver;
        private readonly Func<bool> _canDrag;

        public DragDropHandler(Func<bool> canDrag, Action<DragDropService.DragItem> onDrop, Action<DragDropEffects, DragDropService.DragItem> onDragOver)
        {
            this._canDrag = canDrag;
            this._onDrop = onDrop;
            this._onDragOver = onDragOver;
        }

        /// <summary>
        /// Only DragItemData sources produce data. A new drag item is registered with the service,
        /// its id and the source's ids are serialized into a DataObject, and both Copy and Move are
        /// offered. Any other source, or a disabled drag, gives no data, None and an empty id.
        /// </summary>
        public (object?, DragDropEffects, Guid) GetDragData(object source)
        {
            if (!this._canDrag())
            {
                return (null, DragDropEffects.None, Guid.Empty);
            }

            if (source is DragItemData data)
            {
                var dragItem = DragDropService.CreateItem();
                var dataObject = new DataObject();
                DragDataSerializer.Write(new DragDataSerializer.DragDataPayload
                {
                    ItemId = data.ItemId,
                    OwnerId = data.OwnerId,
                    DragId = dragItem.GetId()
                }, dataObject);
                return (dataObject, DragDropEffects.Copy | DragDropEffects.Move, dragItem.GetId());
            }

            return (null, DragDropEffects.None, Guid.Empty);
        }

        public void ReleaseDrag(Guid dragId)
        {
            // Ids the drag service no longer knows are ignored, both here and in SetDropEffect.
            var dragItem = DragDropService.Find(dragId);

            if (dragItem != null)
            {
                this._onDrop(dragItem);
            }
        }

        /// <summary>
        /// Forwards the current effects to the drag-over callback.
        /// </summary>
        public void SetDropEffect(DragDropEffects effects, Guid dragId)
        {
            var dragItem = DragDropService.Find(dragId);

            if (dragItem != null)
            {
                this._onDragOver(effects, dragItem);
            }
        }
    }
}
