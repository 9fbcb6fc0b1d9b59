namespace Obvilin.ClientCommon.WPF
{
    using System.Windows;
    using ActiproSoftware.Windows.Themes;

    public static class ThemeExtensions
    {
        /// <summary>
        /// Gives an Actipro control the one theme the screens of this library use.
        /// </summary>
        public static void SetConsistentTheme(this DependencyObject control)
        {
            ThemeManager.SetTheme(control, ThemeName.Office2010Silver.ToString());
        }
    }
}
