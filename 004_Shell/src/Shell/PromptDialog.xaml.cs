/*
 * A text-prompt window that reports its result through a callback. ShowPrompt stores the callback
 * and sets the message label from the button caption. Accept then passes the typed text, and
 * cancel passes null, so ShowPrompt must run before either button is clicked.
 */
namespace Shell;

using System;
using System.Windows;
using System.Windows.Controls;

public sealed partial class PromptDialog : Window
{
    private Action<string?> onFinished = null!;

    public PromptDialog()
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        InputBox.Focus();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        onFinished(null);
    }

    private void OnAcceptClick(object sender, RoutedEventArgs e)
    {
        onFinished(InputBox.Text);
    }

    public void ShowPrompt(string caption, string buttonCaption, Action<string?> onFinished)
    {
        this.onFinished = onFinished;

        // A button caption that matches neither table entry leaves the label's content unchanged.
        if (buttonCaption == StringTable.Lookup(-274446029))
        {
            MessageLabel.Content = StringTable.Lookup(-274445985);
        }
        else if (buttonCaption == StringTable.Lookup(-274445953))
        {
            MessageLabel.Content = StringTable.Lookup(-274445942);
        }
    }
}
