#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The service's SMTP settings as a form: loaded from the service's settings, validated, saved
    /// through the view's saver either at once or after the service has mailed a code to a
    /// verification address and the code was entered.
    /// </summary>
    public sealed class SMTPSettingsViewModel : ReactiveObject
    {
        /// <summary>
        /// The validated fields.
        /// </summary>
        public enum SmtpSettingsViewModel
        {
            Host,
            Username,
            Password
        }

        public enum SmtpFieldError
        {
            Empty,
            Invalid,
            ShorterThanMin,
            LongerThanMax
        }

        /// <summary>
        /// The longest host name DNS allows.
        /// </summary>
        private const int MaxHostLength = 255;

        private string? expectedCode;

        public SMTPSettingsViewModel(ICurrentValue<DependencyHub> sessions, ICurrentValue<AvailableObvilinService> selection, ICurrentValue<IObservable<BlipVerifySMTPResponseMessageFromService>> verifyResponses, ICurrentValue<IServiceConfigurationConnection> messages, Lifetime context)
        {
            // Each value the service reports fills the form and ends the save that led to it. The
            // password is stored encrypted, so it is entered again for each save.
            context.DisposeAtEnd(sessions.AsObservable()
                .Where(hub => hub?.GetRoot() != null)
                .Select(hub => (IObservable<Obvilin.BlipData.Common.SMTPSettings>)hub.GetRoot().Configuration.Settings.SMTPSettings)
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(settings =>
                {
                    SavingOperation?.Dispose();
                    SavingOperation = null;
                    Host = settings?.Host;
                    Port = (ushort)(settings?.Port ?? 25);
                    TLSMode = SMTPConstants.TryParse(settings?.TLSMode) ?? SMTPTLSMode.NoTLS;
                    Username = settings?.Username;
                    SendFrom = settings?.SendFrom;
                }));

            // The service's answer to the pending verification: a mailed code to wait for, or the
            // error it met.
            context.DisposeAtEnd(verifyResponses.AsObservable()
                .Select(responses => responses ?? Observable.Never<BlipVerifySMTPResponseMessageFromService>())
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(response =>
                {
                    var operation = CurrentVerifyInfo;
                    if (operation is null || operation.GetToken() != response.VerificationID)
                    {
                        return;
                    }
                    operation.GetTracking().Dispose();
                    if (response.ErrorMessage != null || response.VerificationCode == null)
                    {
                        CurrentVerifyInfo = null;
                        expectedCode = null;
                        CurrentVerificationState = new VerificationState(false, operation.GetRecipient(), response.ProtocolLog ?? string.Empty, response.ErrorMessage);
                        return;
                    }
                    expectedCode = response.VerificationCode;
                    CurrentVerificationState = new VerificationState(true, operation.GetRecipient(), response.ProtocolLog ?? string.Empty, null);
                }));

            this.WhenAnyValue(x => x.Host, x => x.Username, x => x.Password, x => x.CausedValidationCounter,
                    (host, username, password, _) =>
                    {
                        var errors = new Dictionary<SmtpSettingsViewModel, SmtpFieldError>();
                        var filledFields = new HashSet<SmtpSettingsViewModel>();
                        foreach ((string? text, SmtpSettingsViewModel field) in new[] { (host, SmtpSettingsViewModel.Host), (username, SmtpSettingsViewModel.Username), (password, SmtpSettingsViewModel.Password) })
                        {
                            if (string.IsNullOrWhiteSpace(text))
                            {
                                errors[field] = SmtpFieldError.Empty;
                            }
                            else
                            {
                                filledFields.Add(field);
                            }
                        }
                        if (host != null && host.Length > MaxHostLength)
                        {
                            errors[SmtpSettingsViewModel.Host] = SmtpFieldError.LongerThanMax;
                        }
                        return new ValidationReport<SmtpSettingsViewModel, SmtpFieldError>(errors, filledFields.ToImmutableHashSet(), null);
                    })
                .ToPropertyEx(this, x => x.ValidationResults);

            var canSave = this.WhenAnyValue(x => x.ValidationResults).Select(report => report != null && report.Errors.Count == 0);
            SaveCommand = ReactiveCommand.CreateFromTask(() => Saver!(new SaveRequest(EnteredSettings(), null)), canSave);
            VerifyCommand = ReactiveCommand.CreateFromTask(() => Saver!(new SaveRequest(EnteredSettings(), VerificationAddress)),
                canSave.CombineLatest(this.WhenAnyValue(x => x.VerificationAddress), (valid, address) => valid && address != null && EmailValidator.EmailAddressLooksActual(address)));
        }

        [Reactive]
        public string? Host { get; set; }

        [Reactive]
        public ushort Port { get; set; } = 25;

        [Reactive]
        public SMTPTLSMode TLSMode { get; set; }

        [Reactive]
        public string? Username { get; set; }

        [Reactive]
        public string? Password { get; set; }

        [Reactive]
        public string? SendFrom { get; set; }

        /// <summary>
        /// Where the service mails the verification code.
        /// </summary>
        [Reactive]
        public string? VerificationAddress { get; set; }

        [Reactive]
        public int CausedValidationCounter { get; set; }

        [ObservableAsProperty]
        public ValidationReport<SmtpSettingsViewModel, SmtpFieldError>? ValidationResults { get; }

        /// <summary>
        /// Null while no verification is pending or failed.
        /// </summary>
        [Reactive]
        public VerificationState? CurrentVerificationState { get; set; }

        public VerificationOperation? CurrentVerifyInfo { get; set; }

        public TrackingHandle? SavingOperation { get; set; }

        public Func<SaveRequest, Task>? Saver { get; set; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public ReactiveCommand<Unit, Unit> VerifyCommand { get; }

        public void CauseValidation()
        {
            CausedValidationCounter++;
        }

        /// <summary>
        /// Drops the pending or failed verification; nothing is saved.
        /// </summary>
        public void AbandonVerify()
        {
            CurrentVerifyInfo?.GetTracking().Dispose();
            CurrentVerifyInfo = null;
            expectedCode = null;
            CurrentVerificationState = null;
        }

        /// <summary>
        /// The code the service mailed saves the settings held by the verification.
        /// </summary>
        public void ConsiderVerificationCode(string code)
        {
            var operation = CurrentVerifyInfo;
            if (operation is null || expectedCode is null || code != expectedCode)
            {
                return;
            }
            CurrentVerifyInfo = null;
            expectedCode = null;
            CurrentVerificationState = null;
            operation.Complete();
        }

        private ClientIdentity EnteredSettings()
            => new ClientIdentity(Host!, Port, TLSMode, Username!, Password!, SendFrom!, Guid.Empty);
    }
}
