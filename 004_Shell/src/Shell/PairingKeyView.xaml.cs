/*
 * Hosts a SetUpServiceViewModel for entering a pairing key and a remember-key choice. BindService
 * creates the view model from a service connection and installs a submitter that imports the key
 * into that connection. While the view is active, the key and checkbox are bound to the view
 * model, and each validation state is routed through field-to-control maps into SetValid. SetValid
 * then shows or clears the note and marker for that control.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Console.Windows.Windows;
using Obvilin.Console.Windows.SharedResources;
using Obvilin.Console.Common.Connections;

namespace Shell;

public sealed partial class PairingKeyView
    : ViewModelHostBase
{
    /// <summary>
    /// The note text and the marker for a control are kept in separate maps, and SetValid acts only
    /// on controls present in both.
    /// </summary>
    private readonly Dictionary<Control, ValidationNoteControl> _invalid;
    private readonly Dictionary<Control, ValidationNoteView> _markers;
    private readonly IReadOnlyDictionary<SetUpServiceViewModel.Field, Control> _controlByField;
    private readonly IReadOnlyDictionary<Control, SetUpServiceViewModel.Field> _fieldByControl;
    private IServiceConfigurationConnection? _serviceEndpoint;

    public PairingKeyView()
    {
        InitializeComponent();

        this._invalid = new Dictionary<Control, ValidationNoteControl>
        {
            [this.keyTextBox] = this.validationNote,
        };
        this._markers = new Dictionary<Control, ValidationNoteView>
        {
            [this.keyTextBox] = this.validationMarker,
        };
        // Clears every note at construction, so nothing shows before the first validation state
        // arrives.
        foreach (var control in this._markers.Keys)
        {
            this.SetValid(control, null);
        }

        this._controlByField = new Dictionary<SetUpServiceViewModel.Field, Control>
        {
            [SetUpServiceViewModel.Field.PairingKey] = this.keyTextBox,
        };
        // This is the reverse of the field map; ToDictionary throws if two fields share one
        // control.
        this._fieldByControl = this._controlByField.ToDictionary(keyValue => keyValue.Value, keyValue => keyValue.Key);

        // These bindings and the subscription are set up on every activation, and the subscription
        // is disposed when the view deactivates.
        this.WhenActivated(disposables =>
        {
            _ = this.BindValidation(this.ViewModel!,
                viewModel => viewModel.WhenAnyObservable(v => v.ValidateAndSubmit.IsExecuting),
                view => view.progressBar.IsIndeterminate);
            _ = this.BindValidation(this.ViewModel!,
                viewModel => viewModel.ValidationContext.Selectively(vc => vc[this._fieldByControl[this.keyTextBox]]),
                view => view.keyTextBox.Text);

            _ = this.keyTextBox.Bind(this.ViewModel!, viewModel => viewModel.PairingKey, view => view.Text);
            _ = this.rememberKeyCheckBox.Bind(this.ViewModel!, viewModel => viewModel.RememberPairingKey, view => view.IsChecked);

            // SkipWhile drops states only while IsValid equals its default value. After the first
            // state that passes, all later states flow through, including invalid ones.
            disposables.Add(this.ViewModel!.ValidationContext.SkipWhile(validationState => validationState.IsValid == default).Subscribe(validationState =>
            {
                foreach (var keyValue in validationState)
                {
                    // Fields that have no mapped control are ignored.
                    if (this._controlByField.TryGetValue(keyValue.Key, out var control))
                        this.SetValid(control, keyValue.Value);
                }
            }));
        });
    }

    private void SetValid(Control control, StyledText? validation)
    {
        if (this._invalid.TryGetValue(control, out var invalidText) && this._markers.TryGetValue(control, out var marker))
        {
            marker.ValidationNoteInfo = validation;
            // Hidden, unlike Collapsed, keeps the note's layout space, so the form does not shift
            // when messages appear.
            if (validation is null)
            {
                invalidText.Visibility = Visibility.Hidden;
                invalidText.ValidationNoteInfo = null;
            }
            else
            {
                invalidText.Visibility = Visibility.Visible;
                invalidText.ValidationNoteInfo = validation;
            }
        }
    }

    /// <summary>
    /// An indeterminate checkbox shows an error dialog, a checked one shows a disclaimer, and
    /// unchecking shows nothing.
    /// </summary>
    private void RememberPairingKeyCheckboxChanged(bool? isChecked)
    {
        if (isChecked is not bool isCheckedValue)
        {
            DialogHelper.Show(Lang.LabelPairingRememberPairingKeyError);
            return;
        }

        if (isCheckedValue)
            DialogHelper.Show(Lang.LabelPairingRememberPairingKeyDisclaimer);
    }

    /// <summary>
    /// Replaces any previous view model. This must run before submission, because Submitter
    /// dereferences the stored connection.
    /// </summary>
    public void BindService(IServiceConfigurationConnection serviceEndpoint)
    {
        this._serviceEndpoint = serviceEndpoint;
        this.ViewModel = new(serviceEndpoint);
        this.ViewModel.Submitter = this.Submitter;
        // The status text is a fixed prefix followed by the view model's ServiceName.
        this.statusLabel.Content = "Tu dispositivo " + this.ViewModel.ServiceName;
    }

    /// <summary>
    /// Passes the current key and remember choice to the connection, then always returns null.
    /// </summary>
    private async Task<bool?> Submitter()
    {
        this._serviceEndpoint!.ImportPairingKey(this.ViewModel!.PairingKey, this.ViewModel.RememberPairingKey);
        return null;
    }

    private void ButtonHelpClicked(object? sender, RoutedEventArgs e)
    {
        // Opens the registration view as a modal dialog owned by this view, which closes itself
        // through its completion callback.
        var registerView = new RegisterAccountView();
        registerView.CompletedCallback = () => registerView.Close();
        registerView.Owner = this;
        _ = registerView.ShowDialog();
    }

    private void SetBusy(bool isBusy)
    {
        // While busy, the whole view is disabled and the progress bar is shown.
        this.progressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
        this.IsEnabled = !isBusy;
    }

    private void SetValidPairingKey(bool isActive, TextBox textBox, SetUpServiceViewModel.PairingKeyError? validationResult, ValidationNoteControl note)
    {
        if (validationResult is not null)
        {
            // Every named error maps to the same key; only Empty pairs it with true. Any other
            // value appends its enum name, so an unnamed value X yields the key followed by "X",
            // paired with false.
            var validation = validationResult switch
            {
                SetUpServiceViewModel.PairingKeyError.InvalidFormat =>
                    (LocalizationKeys.LabelValidationWarningInvalidPairingKeyText, false),

                SetUpServiceViewModel.PairingKeyError.Obvilin3LicenseKey =>
                    (LocalizationKeys.LabelValidationWarningInvalidPairingKeyText, false),

                SetUpServiceViewModel.PairingKeyError.Empty =>
                    (LocalizationKeys.LabelValidationWarningInvalidPairingKeyText, true),

                _ =>
                    (LocalizationKeys.LabelValidationWarningInvalidPairingKeyText + validationResult.Value.ToString(), false),
            };

            // The key-and-flag tuple is cast explicitly to StyledText before it is shown.
            this.SetValid(textBox, (StyledText)validation);
        }
        else
        {
            // No error clears both the note and the marker.
            this.SetValid(textBox, null);
        }
    }
}
