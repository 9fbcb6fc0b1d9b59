// Stand-in for Actipro's AdvancedTabItem (not the maker's code), written from the callers in this repo.
// A tab of a TabbedMdiHost. Its template (Themes/Generic.xaml) has a close button, PART_CloseButton,
// shown when the document window can close.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking
{
    [TemplatePart(Name = CloseButtonPartName, Type = typeof(ButtonBase))]
    public class AdvancedTabItem : TabItem
    {
        private const string CloseButtonPartName = "PART_CloseButton";

        private ButtonBase? closeButton;
        private DocumentWindow? window;

        static AdvancedTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvancedTabItem), new FrameworkPropertyMetadata(typeof(AdvancedTabItem)));
        }

        internal DocumentWindow? Window
        {
            get => window;
            set
            {
                window = value;
                UpdateCloseButton();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (closeButton != null)
                closeButton.Click -= OnCloseButtonClick;
            closeButton = GetTemplateChild(CloseButtonPartName) as ButtonBase;
            if (closeButton != null)
                closeButton.Click += OnCloseButtonClick;
            UpdateCloseButton();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Middle && !e.Handled && window != null)
            {
                e.Handled = true;
                window.RequestCloseByUser();
            }
        }

        internal void UpdateCloseButton()
        {
            if (closeButton != null)
                closeButton.Visibility = window != null && window.CanClose ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            window?.RequestCloseByUser();
        }
    }
}
