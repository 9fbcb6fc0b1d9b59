using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// A hint for an entry box, shown as its tooltip.
    /// </summary>
    public static class HintProperties
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(string), typeof(HintProperties), new PropertyMetadata(null, OnHintChanged));

        public static void SetHint(DependencyObject element, string? value) => element.SetValue(HintProperty, value);

        public static string? GetHint(DependencyObject element) => (string?)element.GetValue(HintProperty);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                element.ToolTip = e.NewValue;
            }
        }
    }
}
