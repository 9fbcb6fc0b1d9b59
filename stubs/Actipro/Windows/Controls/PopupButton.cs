// Stand-in for Actipro's PopupButton (not the maker's code), written from the callers in this repo.
// A Button that, when clicked or when IsPopupOpen is set, opens PopupMenu (a ContextMenu) or else a
// Popup holding PopupContent under itself. PopupOpening can cancel the opening; PopupClosed follows
// every close.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>How the button part and the popup part of a <see cref="PopupButton"/> relate.</summary>
    public enum PopupButtonDisplayMode
    {
        /// <summary>One button; a click opens the popup.</summary>
        Merged,

        /// <summary>The button only opens the popup. In the stand-in this behaves as <see cref="Merged"/>.</summary>
        PopupOnly,
    }

    public class PopupButton : Button
    {
        public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupOpening), RoutingStrategy.Direct, typeof(EventHandler<CancelRoutedEventArgs>), typeof(PopupButton));

        public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupClosed), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupButton));

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            nameof(PopupContent), typeof(object), typeof(PopupButton), new PropertyMetadata(null, OnPopupContentChanged));

        public static readonly DependencyProperty PopupMenuProperty = DependencyProperty.Register(
            nameof(PopupMenu), typeof(ContextMenu), typeof(PopupButton), new PropertyMetadata(null, OnPopupMenuChanged));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(
            nameof(DisplayMode), typeof(PopupButtonDisplayMode), typeof(PopupButton), new PropertyMetadata(PopupButtonDisplayMode.Merged));

        private readonly Popup popup;
        private int lastClosedTick;

        public PopupButton()
        {
            popup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            popup.Closed += OnPopupOrMenuClosed;
            AddLogicalChild(popup);
        }

        public event EventHandler<CancelRoutedEventArgs> PopupOpening
        {
            add => AddHandler(PopupOpeningEvent, value);
            remove => RemoveHandler(PopupOpeningEvent, value);
        }

        public event RoutedEventHandler PopupClosed
        {
            add => AddHandler(PopupClosedEvent, value);
            remove => RemoveHandler(PopupClosedEvent, value);
        }

        /// <summary>Shown in a popup under the button when there is no <see cref="PopupMenu"/>.</summary>
        public object? PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        /// <summary>When set, opened under the button instead of <see cref="PopupContent"/>.</summary>
        public ContextMenu? PopupMenu
        {
            get => (ContextMenu?)GetValue(PopupMenuProperty);
            set => SetValue(PopupMenuProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public PopupButtonDisplayMode DisplayMode
        {
            get => (PopupButtonDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                var baseChildren = base.LogicalChildren;
                if (baseChildren != null)
                {
                    while (baseChildren.MoveNext())
                        children.Add(baseChildren.Current);
                }
                children.Add(popup);
                return children.GetEnumerator();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            // A click that lands on the button also closed the popup a moment ago (StaysOpen=false);
            // it must not reopen it.
            if (!IsPopupOpen && unchecked(Environment.TickCount - lastClosedTick) < 250)
                return;
            SetCurrentValue(IsPopupOpenProperty, !IsPopupOpen);
        }

        private static void OnPopupContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            if (e.NewValue == null)
            {
                button.popup.Child = null;
                return;
            }
            button.popup.Child = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Child = e.NewValue as UIElement ?? new ContentPresenter { Content = e.NewValue },
            };
        }

        private static void OnPopupMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            if (e.OldValue is ContextMenu oldMenu)
            {
                oldMenu.Closed -= button.OnPopupOrMenuClosed;
                oldMenu.IsOpen = false;
            }
            if (e.NewValue is ContextMenu newMenu)
                newMenu.Closed += button.OnPopupOrMenuClosed;
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            if ((bool)e.NewValue)
                button.Open();
            else
                button.Close();
        }

        private void Open()
        {
            var args = new CancelRoutedEventArgs(PopupOpeningEvent, this);
            RaiseEvent(args);
            var menu = PopupMenu;
            if (args.Cancel || (menu == null && PopupContent == null))
            {
                SetCurrentValue(IsPopupOpenProperty, false);
                return;
            }

            if (menu != null)
            {
                menu.PlacementTarget = this;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
            else
            {
                popup.IsOpen = true;
            }
        }

        private void Close()
        {
            if (PopupMenu is ContextMenu menu && menu.IsOpen)
                menu.IsOpen = false;
            if (popup.IsOpen)
                popup.IsOpen = false;
            lastClosedTick = Environment.TickCount;
            RaiseEvent(new RoutedEventArgs(PopupClosedEvent, this));
        }

        private void OnPopupOrMenuClosed(object? sender, EventArgs e)
        {
            lastClosedTick = Environment.TickCount;
            if (IsPopupOpen)
                SetCurrentValue(IsPopupOpenProperty, false);
        }
    }
}
