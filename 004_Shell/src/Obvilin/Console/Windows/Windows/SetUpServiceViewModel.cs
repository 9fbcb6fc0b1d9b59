/*
 * Validates a pairing key typed by the user and enables a submit command only when validation
 * finds no errors. Each change to PairingKey rebuilds an error dictionary keyed by the validated
 * parameter. An empty or null dictionary lets SubmitCommand run. Submitting is left to the
 * Submitter delegate set by the caller, whose result becomes the command's output.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Windows;

public partial class SetUpServiceViewModel : ReactiveObject, IActivatableViewModel
{
    /// <summary>
    /// Backs ValidationResults and is assigned only once the view model is activated.
    /// </summary>
    ObservableAsPropertyHelper<IReadOnlyDictionary<ValidationParametersAndResults, PairingKeyError>?> _validationResults;
    string _pairingKey;
    bool _rememberPairingKey;

    public SetUpServiceViewModel(IServiceConfigurationConnection startedEndpoint)
    {
        Activator = new();
        ServiceName = "Local";

        this.WhenActivated((System.Reactive.Disposables.CompositeDisposable cd) =>
        {
            var validate = this.WhenAnyValue(static model => model.PairingKey, static pairingStr => 
            {
                var validationResults = new Dictionary<ValidationParametersAndResults, PairingKeyError>();

                // Because null and whitespace are caught here, the regex and GUID checks below
                // never see a null string.
                if(string.IsNullOrWhiteSpace(pairingStr))
                    validationResults[ValidationParametersAndResults.PairingKey] = PairingKeyError.Empty;
                
                if(!validationResults.ContainsKey(ValidationParametersAndResults.PairingKey))
                {
                    // The pattern has no anchors, so a match anywhere passes:
                    // "ABCDEFGH-12345678-ABCDEFGH" passes, "XABCDEFGH-12345678-ABCDEFGH9" also
                    // passes, and lowercase "abcdefgh-12345678-abcdefgh" gets InvalidFormat.
                    if(!Regex.IsMatch(pairingStr, @"[A-Z0123456789]{8}-[A-Z0123456789]{8}-[A-Z0123456789]{8}"))
                        validationResults[ValidationParametersAndResults.PairingKey] = PairingKeyError.InvalidFormat;

                    // Checked after the format test so a GUID-shaped key reports
                    // Obvilin3LicenseKey rather than InvalidFormat.
                    if(Guid.TryParse(pairingStr, out var licenseKey))
                        validationResults[ValidationParametersAndResults.PairingKey] = PairingKeyError.Obvilin3LicenseKey;
                }

                return validationResults;
            }).ToProperty(this, static x => x.ValidationResults, out _validationResults);

            // A null or empty error dictionary enables submitting, and the result is observed on
            // the dispatcher before it reaches the command.
            var canSubmit = this.WhenAnyValue(static x => x.ValidationResults, static a => a?.Count is null or 0).ObserveOnDispatcher();

            // SubmitCommand is created inside activation, so it is null until the view model is
            // first activated.
            SubmitCommand = ReactiveCommand.CreateFromTask(Submit, canSubmit);
        });
    }

    public Func<Task<bool?>>? Submitter { get; set; }

    public ReactiveCommand<Unit, bool?> SubmitCommand { get; private set; }

    /// <summary>
    /// The outcome comes entirely from the Submitter delegate and becomes the value SubmitCommand
    /// produces.
    /// </summary>
    async Task<bool?> Submit() => await Submitter?.Invoke();

    public IReadOnlyDictionary<ValidationParametersAndResults, PairingKeyError>? ValidationResults => _validationResults.Value;

    public string? PairingKey
    {
        get => _pairingKey;
        set => this.RaiseAndSetIfChanged(ref _pairingKey, value);
    }

    public bool RememberPairingKey
    {
        get => _rememberPairingKey;
        set => this.RaiseAndSetIfChanged(ref _rememberPairingKey, value);
    }
    
    public string? ServiceName { get; }

    public ViewModelActivator Activator { get; }

    public enum PairingKeyError
    {
        Empty,
        InvalidFormat,
        Obvilin3LicenseKey,
    }
}
