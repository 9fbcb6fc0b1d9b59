using System;
using System.Windows;
using Obvilin.Shared.Wpf;
using Obvilin.Client.Wpf;

namespace Obvilin.ClientCommon.WPF
{
  /// <summary>
  /// Interaction logic for EditDescriptionWindow.xaml
  /// </summary>
  public partial class EditDescriptionWindow : Window
  {
    private string _subject;
    private string _initialText;
    private Predicate<string> _validate;
    private Action<string> _commit;

    public EditDescriptionWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Call before ShowDialog. Setting Text fires TextChanged, which calls _validate, so validate
    /// must be assigned first, as here, and must not be null.
    /// </summary>
    public void SetParameters(string subject, string initialText, Predicate<string> validate, Action<string> commit)
    {
      _subject = subject;
      _initialText = initialText;
      _validate = validate;
      _commit = commit;

      labelEditDescription.Content = "Edit " + subject + ":";
      textEdit.Text = initialText;

      // Selecting all lets typing replace the initial text at once.
      textEdit.SelectAll();
      textEdit.Focus();
    }


    private void TextEdit_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // Can the text be converted into a valid value?
      bool canCommit = _validate(textEdit.Text);

      // Enable the save button accordingly.
      buttonSave.IsEnabled = canCommit;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.SetObvilinIcon();
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    // We use the Dispatcher.BeginInvoke trick so that the Window shows up as 
    // closed before the commit runs.
    private void buttonSave_Click(object sender, RoutedEventArgs e)
    {
      // BeginInvoke queues the commit behind Close, so the window is already closed when the
      // caller receives the text. The text is captured when the queued call runs, after Close.
      Dispatcher.BeginInvoke(new Action(() => _commit(textEdit.Text)));
      Close();
    }
  }
}
