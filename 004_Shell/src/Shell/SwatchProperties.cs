using System.Windows;
using System.Windows.Media;

namespace Shell
{
    /// <summary>
    /// The colour a swatch button stands for; transparent for the buttons that stand for none.
    /// </summary>
    public static class SwatchProperties
    {
        public static readonly DependencyProperty SwatchColorProperty =
            DependencyProperty.RegisterAttached("SwatchColor", typeof(Color), typeof(SwatchProperties), new PropertyMetadata(Colors.Transparent));

        public static Color GetSwatchColor(DependencyObject element) => (Color)element.GetValue(SwatchColorProperty);

        public static void SetSwatchColor(DependencyObject element, Color value) => element.SetValue(SwatchColorProperty, value);
    }
}
