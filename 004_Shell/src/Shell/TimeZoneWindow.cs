using System;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// The console's settings: how times are shown (the system's format or the console's, and in
    /// which time zone). A change applies at once through ClockFonts, which stores it.
    /// </summary>
    public sealed class TimeZoneWindow : Window
    {
        private readonly CheckBox useSystemFormat = new CheckBox { Content = nameof(TimeSettings.UseSystemFormat), Margin = new Thickness(8) };
        private readonly ComboBox timeZone = new ComboBox { ItemsSource = Enum.GetValues<TimeReference>(), Margin = new Thickness(8) };

        public TimeZoneWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var current = ClockFonts.GetObservable().CurrentTimeSettings;
            useSystemFormat.IsChecked = current.UseSystemFormat;
            timeZone.SelectedItem = current.TimeZoneToShow;
            useSystemFormat.Click += (_, _) => Apply();
            timeZone.SelectionChanged += (_, _) => Apply();
            Content = new StackPanel { MinWidth = 240, Children = { useSystemFormat, timeZone } };
        }

        private void Apply()
        {
            if (timeZone.SelectedItem is TimeReference zone)
            {
                ClockFonts.Update(new TimeSettings(useSystemFormat.IsChecked == true, zone));
            }
        }
    }
}
