/*
 * Lets the user toggle logging flags. On load it builds one checkbox per known flag, checked if
 * the app currently has that flag. OK writes the choices back to the app, and Cancel closes
 * without saving.
 */
namespace Shell;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;

public sealed partial class TagSelectionWindow : Window
{
  /// <summary>
  /// Maps each flag name to its checkbox. A name listed twice keeps only its last checkbox here,
  /// though both appear in the panel.
  /// </summary>
  private readonly Dictionary<string, CheckBox> checkBoxes = new Dictionary<string, CheckBox>();

  public TagSelectionWindow() => this.InitializeComponent();

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    HelpAwareWindowChrome.ApplyChromeToWindow(this);
    ImmutableHashSet<string> expandedEntries = App.Current().GetLoggingFlags();
    string[] entryNames = Obvilin.Known.LoggingFlags.AllFlags;
    this.EntryPanel.Children.Clear();
    foreach (string entryName in entryNames)
    {
      CheckBox checkBox = new CheckBox();
      checkBox.IsChecked = expandedEntries.Contains(entryName);
      checkBox.Content = entryName;
      this.EntryPanel.Children.Add(checkBox);
      this.checkBoxes[entryName] = checkBox;
    }
  }

  private void OnOkClick(object sender, RoutedEventArgs e)
  {
    // Starts from the app's current set, so flags not shown as checkboxes are kept. For example,
    // {A, X} with A unchecked and B checked becomes {X, B}.
    ImmutableHashSet<string> source = App.Current().GetLoggingFlags();
    foreach ((string entryName, CheckBox checkBox) in this.checkBoxes)
    {
      // A null IsChecked counts as unchecked, so the flag is removed.
      source = checkBox.IsChecked.GetValueOrDefault() ? source.Add(entryName) : source.Remove(entryName);
    }
    App.Current().SetLoggingFlags(source);
    this.Close();
  }

  private void OnCancelClick(object sender, RoutedEventArgs e) => this.Close();
}
