/*
 * Places a help button in the window chrome's title bar and adjusts the window's system menu.
 * Setting HelpButtonTopic to a non-null string builds a template with a window-wide HelpButton
 * bound to that topic, and setting it to null removes the template. InitializeChrome turns on
 * outer glow and hooks system-menu opening so the menu is anchored to its window and one item is
 * shown in bold, chosen by an integer in the menu's Tag. ApplyChromeToWindow looks up a window's
 * chrome and, unless its HasOuterGlow is false, makes the owned system-menu window neither
 * focusable nor a tab stop.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Themes;

namespace Shell
{
    internal abstract class HelpAwareWindowChrome
        : WindowChrome
    {
        protected HelpAwareWindowChrome() { }

        public static readonly DependencyProperty HelpButtonTopicProperty = DependencyProperty.Register(
            nameof(HelpButtonTopic), typeof(string), typeof(HelpAwareWindowChrome), new UIPropertyMetadata(null, OnHelpButtonTopicChanged));

        private static void OnHelpButtonTopicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static property callback forwards to the instance handler only when the changed
            // object is this chrome type.
            if (d is HelpAwareWindowChrome that)
                that.OnHelpButtonTopicChanged();
        }

        private void OnHelpButtonTopicChanged()
        {
            if (this.HelpButtonTopic is not null)
            {
                // The template is built in code as a Grid root holding one HelpButton that is
                // marked as the window-wide help button.
                var template = new DataTemplate();
                var root = new FrameworkElementFactory(typeof(Grid));
                var telephone = new FrameworkElementFactory(typeof(HelpButton));

                telephone.SetValue(HelpButton.IsWindowWideHelpButtonProperty, true);
                // The button's topic is bound one way to this chrome's HelpButtonTopic rather than
                // copied, so it reads the current value.
                telephone.SetBinding(HelpButton.HelpTopicIDProperty, new System.Windows.Data.Binding(nameof(this.HelpButtonTopic)) { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
                root.AppendChild(telephone);
                template.VisualTree = root;
                this.TitleBarRightContentTemplate = template;
            }
            else
            {
                this.TitleBarRightContentTemplate = null;
            }
        }

        public string HelpButtonTopic
        {
            get => (string)this.GetValue(HelpButtonTopicProperty);
            set => this.SetValue(HelpButtonTopicProperty, value);
        }

        protected void InitializeChrome(ChromeMode windowType)
        {
            var currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.HasOuterGlow = true;

            this.WindowSystemMenuOpening += OnWindowSystemMenuOpening;
            // The local handler captures windowType, so each chrome keeps the mode it was
            // initialized with.
            void OnWindowSystemMenuOpening(object? sender, ActiproSoftware.Windows.Controls.ContextMenuOpeningEventArgs e)
            {
                var owner = e.Source as Window;
                if (owner is not null)
                {
                    e.Menu.PlacementTarget = owner;
                }
                // A Tag that is not an int counts as 0, which bolds nothing.
                var resultingType = 0;
                if (e.Menu.Tag is int tagint)
                {
                    resultingType = tagint;
                }

                if (owner is not null && (resultingType == 2 || resultingType == 3))
                {
                    // Tag 3 bolds Close; Tag 2 bolds Restore on a maximized window and Maximize
                    // otherwise, so Tag 2 on a maximized window bolds Restore. If no item carries
                    // that command, no item is bolded.
                    ICommand boldMatch = resultingType == 3 ?
                        WindowChrome.CloseCommand :
                        owner.WindowState == WindowState.Maximized ?
                            WindowChrome.RestoreCommand :
                            WindowChrome.MaximizeCommand;
                    if (e.Menu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Command == boldMatch) is MenuItem menuItem)
                    {
                        menuItem.FontWeight = FontWeights.Bold;
                    }
                }

                if (windowType == ChromeMode.Continuous)
                {
                    _ = e.Menu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Command == WindowChrome.CloseCommand);
                }
            }
        }

        public static void ApplyChromeToWindow(Window windowv)
        {
            if (windowv is Window window && WindowChrome.GetChrome(window) is HelpAwareWindowChrome chromableWindow)
            {
                // A null HasOuterGlow is treated as true.
                if (chromableWindow.HasOuterGlow ?? true)
                {
                    // The system-menu window is found among the owned windows by a type name
                    // containing "SystemMenuWindow", and only the first match is changed.
                    var window2 = window.OwnedWindows.OfType<Window>().FirstOrDefault(x => x.GetType().FullName!.Contains("SystemMenuWindow"));
                    window2?.SetValue(UIElement.FocusableProperty, false);
                    window2?.SetValue(Control.IsTabStopProperty, false);
                }
            }
        }
    }
}
