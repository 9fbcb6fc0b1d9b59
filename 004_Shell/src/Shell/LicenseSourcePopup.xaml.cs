using ActiproSoftware.Windows.Controls;

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    public sealed partial class LicenseSourcePopup : UserControl
    {
        public LicenseSourcePopup()
        {
            InitializeComponent();
            // The select button stays disabled until Attach supplies an ID and a confirm action.
            SelectButton.IsEnabled = false;
            ActionPanel.Visibility = Visibility.Collapsed;
            SummaryPanel.Visibility = Visibility.Collapsed;
        }

        public void SetId(Guid actionID)
        {
            _requestedActionID = actionID;
        }

        public void SetContent(UIElement inner)
        {
            ContentHost.Content = inner;
        }

        internal void BindLicenseSource(IListProvider listProvider)
        {
            _listProvider = listProvider;
            // Items are marshalled to the dispatcher because UpdateSources touches controls; each
            // call replaces the earlier subscription without disposing it.
            _disposable = _listProvider.GetItemsAsync().ObserveOnDispatcher().Subscribe(UpdateSources);
        }

        public void HideSelectButton()
        {
            SelectButton.Visibility = Visibility.Collapsed;
        }

        public void UpdateSources(ImmutableList<ValidationMessage> invalidInput)
        {
            // Read-only hides the popup and select panel but still runs the error handling below.
            if (IsReadOnly)
            {
                SourcePopupButton.Visibility = Visibility.Collapsed;
                ReadOnlyPanel.Visibility = Visibility.Collapsed;
            }

            // An empty list clears the tooltip and re-enables the popup; ClearSources relies on
            // this.
            if (invalidInput.IsEmpty)
            {
                SourcePopupButton.IsEnabled = true;
                ToolTipLabel.ToolTip = null;
                ToolTipLabel.Visibility = Visibility.Collapsed;
                return;
            }

            SourcePopupButton.IsEnabled = false;
            // All error messages are joined one per line into a single tooltip.
            ToolTipLabel.ToolTip = string.Join(Environment.NewLine, invalidInput.Select(x => x.GetText()));
            ToolTipLabel.Visibility = Visibility.Visible;
        }

        public UIElement? GetContent()
        {
            return ContentHost.Content as UIElement;
        }

        public Guid GetId() => _actionID;

        private void SetActionID(Guid actionID)
        {
            _actionID = actionID;
        }

        private Guid? _requestedActionID;

        private Guid _actionID = Guid.Empty;

        private IDisposable? _disposable;

        private IListProvider _listProvider;

        public void Attach(Guid id, Action confirm)
        {
            SetActionID(id);

            SelectButton.IsEnabled = true;
            _commandConfirm = confirm;
            SelectButton.GotKeyboardFocus += (_, _) => { _keyboardFocus = true; HighlightIfFocused(); };
            SelectButton.LostKeyboardFocus += (_, _) => { _keyboardFocus = false; HighlightIfFocused(); };
            SelectButton.MouseEnter += (_, _) => { _mouseHover = true; HighlightIfFocused(); };
            SelectButton.MouseLeave += (_, _) => { _mouseHover = false; HighlightIfFocused(); };
            SelectButton.Click += (_, _) => { _commandConfirm?.Invoke(); };
        }

        public void ConfigurePopup(Action<PopupButton> showPopup)
        {
        }

        private void HighlightIfFocused()
        {
            // Highlight holds while the pointer is over the button or it has keyboard focus, and
            // clears only when both are gone.
            var highlight = _mouseHover || _keyboardFocus;

            if (highlight)
            {
                // Alpha 20 of 255 gives a faint red tint on the whole control, not on the button.
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 200, 0, 0));
                return;
            }
            Background = null;
        }

        private bool _mouseHover;
        private bool _keyboardFocus;
        private Action? _commandConfirm;

        public void SetButtonAction(Action action)
        {
            ActionButton.IsEnabled = true;
            ActionPanel.Visibility = Visibility.Visible;
            _commandEdit = action;
            // The handler is added on every call, so repeated calls invoke the action more than
            // once.
            ActionButton.Click += ActionButton_Click;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            _commandEdit?.Invoke();
        }

        public bool IsReadOnly { get; set; }

        private Action _commandEdit;

        public void SetParent(CriteriaGroupView parent)
        {
            _parent = new(parent);
        }

        /// <summary>
        /// Parent is held weakly; once the view is collected this returns null.
        /// </summary>
        public new CriteriaGroupView? Parent
        {
            get
            {
                if (_parent.TryGetTarget(out var parent))
                {
                    return parent;
                }
                return null;
            }
        }

        public Guid? GetParentId() => _parentActionID;

        private void SetParentActionID(Guid? parentActionID)
        {
            _parentActionID = parentActionID;
        }

        private Guid? _parentActionID;

        public void ClearSources()
        {
            UpdateSources(ImmutableList<ValidationMessage>.Empty);
        }

        public void BindAssignments(IChangeNotifier notifier)
        {
            // The subscription is never disposed and callbacks run on whatever thread the notifier
            // uses.
            notifier.GetAssignments().Subscribe(UpdateAssignments);
        }

        private void UpdateAssignments(ImmutableList<LicenseAssignment> assignments)
        {
            if (assignments.IsEmpty)
            {
                ItemsGrid.Visibility = Visibility.Collapsed;
                return;
            }

            // An assignment matches when its source IDs include this control's ID, which stays
            // Guid.Empty until Attach sets it.
            var matching = assignments.Where(IsAssignedHere).ToArray();
            ItemsGrid.Visibility = CollectionHelper.HasItems(matching) ? Visibility.Visible : Visibility.Collapsed;
            // Labels are concatenated without a separator.
            ContentLabel.Content = string.Join(string.Empty, matching.Select(x => x.GetLabel()));
        }

        private bool IsAssignedHere(LicenseAssignment assignment)
        {
            return assignment.GetNodeIds().Contains(GetId());
        }

        private WeakReference<CriteriaGroupView> _parent = new(null);
    }
}
