/*
 * Edits a node's nickname, notes and display color, binding them to the view model and locking
 * them while it reports read-only. Color swatch radio buttons are indexed by their RRGGBB hex
 * string, and checking one writes that hex, or null, to ViewColorHex. Changes to ViewColorHex flow
 * back through SelectColor, which checks the matching swatch or shows the custom button. Clipboard
 * paste and a Ctrl-click color dialog enter through the same SelectColor path. SetColor writes
 * only when the value differs, so this two-way flow settles after one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell;

public sealed partial class NodeIdentitySettingsView : ViewBase
{
    /// <summary>
    /// Keys are six-digit RRGGBB strings without alpha; if two swatches share a color, the later
    /// one wins.
    /// </summary>
    private readonly Dictionary<string, RadioButton> _swatches = new(StringComparer.OrdinalIgnoreCase);

    public NodeIdentitySettingsView()
    {
        InitializeComponent();

        // Swatches must be indexed before activation pushes the view model's current color into
        // SelectColor.
        InitializeSwatches();

        this.WhenActivated(WhenActivated);
    }

    private void InitializeSwatches()
    {
        foreach (var radioButton in swatchPanel.Children.OfType<RadioButton>())
        {
            var color = GetHexColor(radioButton);

            if (color is not null)
            {
                _swatches[color] = radioButton;
            }
        }

        // A button whose swatch color is Transparent yields null here, which clears the color.
        foreach (var radioButton in new[] { noneButton, customButton }.Concat(_swatches.Values))
        {
            radioButton.Checked += (_, _) =>
            {
                var color = GetHexColor(radioButton);

                SetColor(color);
            };
        }
    }

    private static string? GetHexColor(RadioButton radioButton)
    {
        var color = SwatchProperties.GetSwatchColor(radioButton);

        if (color != Colors.Transparent)
        {
            return GetHexColor(color);
        }

        return null;
    }

    /// <summary>
    /// Alpha is dropped, so R=255, G=128, B=0 gives "FF8000".
    /// </summary>
    private static string GetHexColor(Color color) => $"{color.R:X2}{color.G:X2}{color.B:X2}";

    private void SwatchPanel_OnExecuted(object sender, ExecutedRoutedEventArgs eventArgs)
    {
        // Text longer than seven characters after trimming is never parsed, and a Transparent
        // parse result is treated as no color.
        eventArgs.Handled = true;

        if (Clipboard.ContainsText())
        {
            var text = Clipboard.GetText();

            if (text != null)
            {
                text = text.Trim();

                if (text.Length <= 7)
                {
                    var color = ColorConversion.HexColor.ParseColor(text);

                    if (color != Colors.Transparent)
                    {
                        SelectColor(color);
                    }
                }
            }
        }
    }

    private void SelectColor(Color color)
    {
        var colorHex = GetHexColor(color);

        SelectColor(color, colorHex);
    }

    private void SetColor(string? color)
    {
        if (ViewModel.ViewColorHex != color)
        {
            ViewModel.ViewColorHex = color;
        }
    }

    private void Reset()
    {
        noneButton.IsChecked = true;
        SetColor(null);
    }

    private void SelectColor(Color color, string? colorHex)
    {
        // Finds the swatch with exactly this hex; only unmatched colors fall through to the custom
        // button.
        foreach (var (colorHex2, radioButton) in _swatches)
        {
            if (colorHex2 == colorHex)
            {
                radioButton.IsChecked = true;
                // Set explicitly because Checked does not fire again on an already checked button.
                SetColor(colorHex2);

                customButton.Visibility = Visibility.Collapsed;

                return;
            }
        }

        // The custom button's color is set before checking it, so its Checked handler reads the
        // new color.
        SwatchProperties.SetSwatchColor(customButton, color);
        customButton.Visibility = Visibility.Visible;

        customButton.IsChecked = true;
        // Needed because the custom button may already be checked, in which case its Checked
        // handler does not run.
        SetColor(colorHex);
    }

    private void SelectColor(string color)
    {
        var swatchColor = ColorConversion.HexColor.ParseColor(color);

        if (swatchColor != Colors.Transparent)
        {
            SelectColor(swatchColor);
        }
        else
        {
            // A Transparent parse result, which is also how an unparsable value is treated here,
            // resets the selection to none with a null color.
            Reset();
        }
    }

    private void CustomColorSwatch_OnUnchecked(object sender, RoutedEventArgs eventArgs)
    {
    }

    private void CustomColorSwatch_OnChecked(object sender, RoutedEventArgs eventArgs)
    {
        // Only a Ctrl-held check opens the picker; a plain check just reselects the custom
        // button's current color.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            eventArgs.Handled = true;

            var colorDialog = new System.Windows.Forms.ColorDialog();

            colorDialog.AllowFullOpen = true;
            colorDialog.SolidColorOnly = true;
            colorDialog.AnyColor = true;
            colorDialog.FullOpen = true;

            var window = Window.GetWindow(this);

            if (window is not null)
            {
                // Without a window or its handle the dialog is not shown and the color stays
                // unchanged.
                var windowHandle = WindowOwnerHelper.FromWindow(window);

                if (windowHandle is not null)
                {
                    if (colorDialog.ShowDialog(windowHandle) == System.Windows.Forms.DialogResult.OK)
                    {
                        var color = colorDialog.Color;

                        // The dialog's color is reduced to RGB, so any alpha is discarded.
                        SelectColor(Color.FromRgb(color.R, color.G, color.B));
                    }
                }
            }
        }
    }

    private void WhenActivated(CompositeDisposable disposables)
    {
        // While read-only, saving and editing of all three fields are disabled.
        ViewModel.IsReadOnly.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(value => SetIsReadOnlyStates(value)).DisposeWith(disposables);

        this.Bind(ViewModel,
            viewModel => viewModel.ViewNickname,
            control => control.NicknameTextBox.Text).DisposeWith(disposables);

        this.Bind(ViewModel,
            viewModel => viewModel.ViewNotes,
            control => control.NotesTextBox.Text).DisposeWith(disposables);

        // Each view model color change reselects the matching swatch or custom color.
        this.WhenAnyValue(view => view.ViewModel.ViewColorHex)
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(color => SelectColor(color));

        this.BindCommand(ViewModel,
            viewModel => viewModel.SavingCommand,
            control => control.SaveButton).DisposeWith(disposables);

        this.BindCommand(ViewModel,
            viewModel => viewModel.UndoCommand,
            control => control.UndoButton).DisposeWith(disposables);
    }

    private void SetIsReadOnlyStates(bool value)
    {
        SaveButton.IsEnabled = !value;
        NicknameTextBox.IsReadOnly = value;
        NotesTextBox.IsReadOnly = value;
        colorPanel.IsEnabled = !value;
    }
}
