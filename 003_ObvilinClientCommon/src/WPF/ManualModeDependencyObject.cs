namespace Obvilin.ClientCommon.WPF
{
    using System.Windows;

    /// <summary>
    /// Holds whether the settings are in manual mode, for bindings; Shared is the one the
    /// controls use.
    /// </summary>
    public class ManualModeDependencyObject : DependencyObject
    {
        public static readonly DependencyProperty IsManualModeProperty = DependencyProperty.Register(
            "IsManualMode", typeof(bool), typeof(ManualModeDependencyObject), new PropertyMetadata(false));

        public static readonly ManualModeDependencyObject Shared = new ManualModeDependencyObject();

        public bool IsManualMode
        {
            get { return (bool)GetValue(IsManualModeProperty); }
            set { SetValue(IsManualModeProperty, value); }
        }
    }

    /// <summary>
    /// True gives Visible, anything else Collapsed.
    /// </summary>
    public class BooleanToVisibilityCollapsedConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
