/*
 * A user control wrapping an inner button that opens help through the application pipeline, either
 * for one topic or in general. Its dependency properties drive the inner button's command, tooltip
 * and style, and each change callback reruns the matching Initialize method. The constructor also
 * runs all three once. When IsWindowWideHelpButton is true, the control adds a Help command
 * binding to its containing window and moves it when its visual parent changes. The Help command
 * anywhere in that window then opens help through this button. The stored window and binding pair
 * is what lets the earlier binding be removed.
 */
using ActiproSoftware.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shell
{
    public sealed partial class HelpButton : UserControl
    {
        /// <summary>
        /// Style resource key used as the property's default and as the fallback when
        /// HelpButtonStyle is null.
        /// </summary>
        private static readonly object DEFAULT_VALUE_HelpButtonStyle = Common.get("[C878D241ACCC4A64A9B0F4B7449CC201]HelpButtonStyle");
        public static readonly DependencyProperty HelpButtonStyleProperty = DependencyProperty.Register(Common.get("[D5CB9018D8FB43F68C077B78B5551EAE]HelpButtonStyle"), typeof(string), typeof(HelpButton), new UIPropertyMetadata(DEFAULT_VALUE_HelpButtonStyle, OnHelpButtonStyleChanged));

        public static readonly DependencyProperty IsWindowWideHelpButtonProperty = DependencyProperty.Register(Common.get("[EC52F47A2CE6429C9A7FB51AC35D2CF8]IsWindowWideHelpButton"), typeof(bool), typeof(HelpButton), new PropertyMetadata(false));

        public static readonly DependencyProperty HelpTopicIDProperty = DependencyProperty.Register(Common.get("[7EE59B1E69CB448C85B65DC47BD9B18]HelpTopicID"), typeof(string), typeof(HelpButton), new UIPropertyMetadata(null, OnHelpTopicIDChanged));

        public static readonly DependencyProperty HelpTopicLabelProperty = DependencyProperty.Register(Common.get("[75A947F5DA9B4B1595118474B0FFAE65]HelpTopicLabel"), typeof(string), typeof(HelpButton), new UIPropertyMetadata(null, OnHelpTopicLabelChanged));

        /// <summary>
        /// The window and binding this control added, or null when none is attached; keeping both
        /// lets exactly that binding be removed later.
        /// </summary>
        private (Window, CommandBinding)? HelpCommandBinding;

        public HelpButton()
        {
            // Must come first, because the Initialize methods below use InnerButton, which the
            // markup creates.
            InitializeComponent();
            InitializeHelpTopicID();
            InitializeHelpTopicLabel();
            InitializeHelpButtonStyle();
        }

        private void InitializeHelpButtonStyle()
        {
            // A resource reference resolves the key dynamically, so the style follows later
            // changes to the resource.
            InnerButton.SetResourceReference(StyleProperty, HelpButtonStyle ?? DEFAULT_VALUE_HelpButtonStyle);
        }

        public void OpenHelp()
        {
            // Goes through the inner button, so its current command runs, subject to whatever
            // ButtonExtensions.InvokeIfEnabled checks.
            ButtonExtensions.InvokeIfEnabled(InnerButton);
        }

        public string HelpButtonStyle
        {
            get => (string)GetValue(HelpButtonStyleProperty);
            set => SetValue(HelpButtonStyleProperty, value);
        }

        private static void OnHelpButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HelpButton button)
                button.InitializeHelpButtonStyle();
        }

        public bool IsWindowWideHelpButton
        {
            get => (bool)GetValue(IsWindowWideHelpButtonProperty);
            set => SetValue(IsWindowWideHelpButtonProperty, value);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // The flag is read only here, so changing it later does not add or remove a binding
            // until the next parent change.
            if (!IsWindowWideHelpButton)
                return;

            var newWindow = Window.GetWindow(this);
            if (newWindow is not null)
            {
                if (HelpCommandBinding is (var oldWindow, var oldBinding))
                {
                    // Re-parenting within the same window keeps the existing binding, so no
                    // duplicate is added.
                    if (newWindow == oldWindow)
                        return;

                    // The old window's binding is removed before the new one is added, so at most
                    // one window holds a binding from this control.
                    oldWindow.CommandBindings.Remove(oldBinding);
                }

                var newBinding = new CommandBinding(ApplicationCommands.Help, OnHelpCommandExecuted);
                newWindow.CommandBindings.Add(newBinding);
                HelpCommandBinding = (newWindow, newBinding);
            }
            else
            {
                // With no containing window, any earlier binding is removed so that window no
                // longer opens help through this control.
                if (HelpCommandBinding is (var window, var binding))
                {
                    window.CommandBindings.Remove(binding);
                    HelpCommandBinding = null;
                }
            }
        }

        public string HelpTopicID
        {
            get => (string)GetValue(HelpTopicIDProperty);
            set => SetValue(HelpTopicIDProperty, value);
        }

        private static void OnHelpTopicIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HelpButton button)
                button.InitializeHelpTopicID();
        }

        private void InitializeHelpTopicID()
        {
            var topicID = HelpTopicID;
            // Each change replaces the command. A null ID opens general help; any other value,
            // even an empty string, is passed to ShowHelpTopic.
            InnerButton.Command = topicID switch
            {
                not null => new DelegateCommand<object>(_ => App.Current().GetPipeline().ShowHelpTopic(topicID)),
                _ => new DelegateCommand<object>(_ => App.Current().GetPipeline().ShowHelp()),
            };
        }

        public string HelpTopicLabel
        {
            get => (string)GetValue(HelpTopicLabelProperty);
            set => SetValue(HelpTopicLabelProperty, value);
        }

        private static void OnHelpTopicLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HelpButton button)
                button.InitializeHelpTopicLabel();
        }

        private void InitializeHelpTopicLabel()
        {
            // A non-null label is appended to the prefix, so "Print" gives "Help: Print"; null
            // gives just "Help".
            InnerButton.ToolTip = HelpTopicLabel is not null ? Common.get("[C36E8E0E60B645E09AA41208D6077EC6]Help: ") + HelpTopicLabel : Common.get("[D243101C3F8648B0AE74AA4AD8CC4C01]Help");
        }

        private void OnHelpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenHelp();
            // Marking it handled stops other Executed handlers further along the route from also
            // acting on this Help command.
            e.Handled = true;
        }
    }
}
