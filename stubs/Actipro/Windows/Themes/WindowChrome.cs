// Stand-in for Actipro's WindowChrome (not the maker's code), written from the callers in this repo.
// A plain object attached to a Window with WindowChrome.SetChrome. It sets the window icon, handles the
// close/restore/maximize commands, and on Alt+Space shows its own system menu, raising
// WindowSystemMenuOpening first. It does not draw a custom title bar, so HasOuterGlow and
// TitleBarRightContentTemplate are only stored.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls;

namespace ActiproSoftware.Windows.Themes
{
    public class WindowChrome : DependencyObject
    {
        public static readonly DependencyProperty ChromeProperty = DependencyProperty.RegisterAttached(
            "Chrome", typeof(WindowChrome), typeof(WindowChrome), new PropertyMetadata(null, OnChromeChanged));

        public static readonly DependencyProperty HasOuterGlowProperty = DependencyProperty.Register(
            nameof(HasOuterGlow), typeof(bool?), typeof(WindowChrome), new PropertyMetadata(null));

        public static readonly DependencyProperty HasIconProperty = DependencyProperty.Register(
            nameof(HasIcon), typeof(bool), typeof(WindowChrome), new PropertyMetadata(false, OnIconChanged));

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource), typeof(ImageSource), typeof(WindowChrome), new PropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty TitleBarRightContentTemplateProperty = DependencyProperty.Register(
            nameof(TitleBarRightContentTemplate), typeof(DataTemplate), typeof(WindowChrome), new PropertyMetadata(null));

        public static RoutedCommand CloseCommand { get; } = new RoutedCommand("Close", typeof(WindowChrome));

        public static RoutedCommand RestoreCommand { get; } = new RoutedCommand("Restore", typeof(WindowChrome));

        public static RoutedCommand MaximizeCommand { get; } = new RoutedCommand("Maximize", typeof(WindowChrome));

        private Window? window;
        private CommandBinding[]? bindings;

        /// <summary>Raised before the chrome's system menu opens; handlers may change the menu.</summary>
        public event EventHandler<ContextMenuOpeningEventArgs>? WindowSystemMenuOpening;

        public bool? HasOuterGlow
        {
            get => (bool?)GetValue(HasOuterGlowProperty);
            set => SetValue(HasOuterGlowProperty, value);
        }

        /// <summary>When true, <see cref="IconSource"/> becomes the window's icon.</summary>
        public bool HasIcon
        {
            get => (bool)GetValue(HasIconProperty);
            set => SetValue(HasIconProperty, value);
        }

        public ImageSource? IconSource
        {
            get => (ImageSource?)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public DataTemplate? TitleBarRightContentTemplate
        {
            get => (DataTemplate?)GetValue(TitleBarRightContentTemplateProperty);
            set => SetValue(TitleBarRightContentTemplateProperty, value);
        }

        public static WindowChrome? GetChrome(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            return (WindowChrome?)window.GetValue(ChromeProperty);
        }

        public static void SetChrome(Window window, WindowChrome? value)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            window.SetValue(ChromeProperty, value);
        }

        private static void OnChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Window target)
                return;
            (e.OldValue as WindowChrome)?.Detach();
            (e.NewValue as WindowChrome)?.Attach(target);
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowChrome)d).ApplyIcon();
        }

        private void Attach(Window target)
        {
            if (window != null)
                throw new InvalidOperationException("A WindowChrome can be attached to one window at a time.");
            window = target;
            bindings = new[]
            {
                new CommandBinding(CloseCommand, (s, e) => window?.Close()),
                new CommandBinding(RestoreCommand, (s, e) => { if (window != null) window.WindowState = WindowState.Normal; },
                    (s, e) => e.CanExecute = window != null && window.WindowState != WindowState.Normal),
                new CommandBinding(MaximizeCommand, (s, e) => { if (window != null) window.WindowState = WindowState.Maximized; },
                    (s, e) => e.CanExecute = window != null && window.WindowState != WindowState.Maximized),
            };
            window.CommandBindings.AddRange(bindings);
            window.PreviewKeyDown += OnWindowPreviewKeyDown;
            ApplyIcon();
        }

        private void Detach()
        {
            if (window == null)
                return;
            foreach (var binding in bindings ?? Array.Empty<CommandBinding>())
                window.CommandBindings.Remove(binding);
            window.PreviewKeyDown -= OnWindowPreviewKeyDown;
            bindings = null;
            window = null;
        }

        private void ApplyIcon()
        {
            if (window != null && HasIcon && IconSource != null)
                window.Icon = IconSource;
        }

        private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (window == null || e.Key != Key.System || e.SystemKey != Key.Space || Keyboard.Modifiers != ModifierKeys.Alt)
                return;

            var menu = new ContextMenu();
            menu.Items.Add(new MenuItem { Header = "Restore", Command = RestoreCommand, CommandTarget = window });
            menu.Items.Add(new MenuItem { Header = "Maximize", Command = MaximizeCommand, CommandTarget = window });
            menu.Items.Add(new Separator());
            menu.Items.Add(new MenuItem { Header = "Close", Command = CloseCommand, CommandTarget = window, InputGestureText = "Alt+F4" });
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            menu.PlacementTarget = window;

            WindowSystemMenuOpening?.Invoke(this, new ContextMenuOpeningEventArgs(menu, window));
            menu.IsOpen = true;
            e.Handled = true;
        }
    }
}
