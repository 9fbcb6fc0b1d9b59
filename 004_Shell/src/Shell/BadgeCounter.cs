using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Shows a row of badges, each by its label, with its caption as the tooltip.
    /// </summary>
    public sealed class BadgeCounter : ItemsControl
    {
        public static readonly DependencyProperty BadgeModelsProperty = DependencyProperty.Register(
            nameof(BadgeModels), typeof(BadgeCollection), typeof(BadgeCounter), new PropertyMetadata(null, OnBadgeModelsChanged));

        public BadgeCounter()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Badge.Label)));
            label.SetBinding(ToolTipProperty, new System.Windows.Data.Binding(nameof(Badge.Caption)));
            label.SetValue(MarginProperty, new Thickness(2, 0, 2, 0));
            ItemTemplate = new DataTemplate { VisualTree = label };
        }

        public BadgeCollection? BadgeModels
        {
            get => (BadgeCollection?)GetValue(BadgeModelsProperty);
            set => SetValue(BadgeModelsProperty, value);
        }

        private static void OnBadgeModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BadgeCounter)d).ItemsSource = (e.NewValue as BadgeCollection)?.GetItems();
        }
    }
}
