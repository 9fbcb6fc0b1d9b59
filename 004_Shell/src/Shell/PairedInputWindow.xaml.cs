/*
 * Runs a two-field input dialog that requires either both fields filled or both left blank. Each
 * text change in either box reruns one validation pass, which marks the blank partner field and
 * its note and enables Submit only when neither field is flagged. Submit hands both texts to
 * SubmitAction and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Shell;

/// <nodoc/>
public sealed partial class PairedInputWindow
{
    /// <summary>
    /// The callback called with the entered values when the dialog is submitted.
    /// </summary>
    /// <returns>
    /// The callback.
    /// </returns>
    public Action<string?, string?> SubmitAction { get; set; }
    /// <nodoc/>
    public PairedInputWindow()
    {
        InitializeComponent();
        FirstTextBox.TextChanged += FirstTextBox_OnTextChanged;
        SecondTextBox.TextChanged += SecondTextBox_OnTextChanged;
        // Validates once at construction so the Submit button starts in the right state before any
        // typing.
        ValidateInput();
    }

    private void SecondTextBox_OnTextChanged(object a, TextChangedEventArgs b) => ValidateInput();
    private void FirstTextBox_OnTextChanged(object a, TextChangedEventArgs b) => ValidateInput();

    private void ValidateInput()
    {
        ValidationStatus firstNote = null;
        ValidationStatus secondNote = null;

        // Only a half-filled pair is flagged, and only on its blank side; two blank fields produce
        // no notes.
        if(IsBlank(SecondTextBox))
        {
            if(!IsBlank(FirstTextBox))
            {
                secondNote = new ValidationStatus(StringTable.Lookup(-274441976), false);
            }
        }
        else
        {
            if(IsBlank(FirstTextBox))
            {
                firstNote = new ValidationStatus(StringTable.Lookup(-274441976), false);
            }
        }

        FirstField.ValidationNoteInfo = firstNote;
        FirstFieldNote.ValidationNoteInfo = firstNote;
        SecondField.ValidationNoteInfo = secondNote;
        SecondFieldNote.ValidationNoteInfo = secondNote;

        // Refresh runs after the notes are assigned so the fields redraw with the new state.
        SubmitButton.IsEnabled = firstNote == null && secondNote == null;
        FirstField.Refresh();
        SecondField.Refresh();
    }

    private void Help_1_OnClick(object a, RoutedEventArgs b) => ExternalLauncher.TryOpenUrl(StringTable.Lookup(-274441948), false);
    private void Help_2_OnClick(object a, RoutedEventArgs b) => ExternalLauncher.TryOpenUrl(StringTable.Lookup(-274441915), false);

    private void ButtonCancelOnClick(object a, RoutedEventArgs b) => Close();

    private void ButtonSubmitOnClick(object a, RoutedEventArgs b)
    {
        SubmitAction(GetTextOrNull(FirstTextBox), GetTextOrNull(SecondTextBox));
        Close();
    }

    private void Window_OnLoaded(object a, RoutedEventArgs b) => HelpAwareWindowChrome.ApplyChromeToWindow(this);

    internal static bool IsBlank(TextBox a) => a.Text.Trim().Length == 0;
    /// <summary>
    /// Only an exactly empty string becomes null; whitespace-only text is blank to IsBlank but is
    /// still passed through unchanged.
    /// </summary>
    internal static string? GetTextOrNull(TextBox a) { if(!(a.Text == string.Empty))return a.Text;return null; }
}
