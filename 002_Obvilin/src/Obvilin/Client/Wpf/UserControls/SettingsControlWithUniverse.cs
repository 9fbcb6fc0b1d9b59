namespace Obvilin.Client.Wpf.UserControls
{
  /// <summary>
  /// The settings controls' XAML roots name the base class in this namespace
  /// (local:SettingsControlWithUniverse); it is the one in Obvilin.Client.Wpf.
  /// </summary>
  public class SettingsControlWithUniverse : Obvilin.Client.Wpf.SettingsControlWithUniverse
  {
  }
}
