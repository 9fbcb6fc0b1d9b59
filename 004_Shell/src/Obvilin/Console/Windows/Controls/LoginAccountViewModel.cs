/*
 * Backs a login form: callers set reactive input properties, and on each activation the view model
 * derives a validation report, an effective login alternative, a combined email-and-discriminator
 * string and two visibility flags from them. A non-null LoginVerification switches the form into a
 * mode where email is neither required, checked nor shown, and the login alternative comes from
 * that object. CauseValidation forces a fresh report without any input changing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Obvilin.Console.Windows.Controls
{
    public partial class LoginAccountViewModel : ReactiveObject, IActivatableViewModel
    {
        public LoginAccountViewModel()
        {
            Activator = new ViewModelActivator();

            // The pattern is built once per instance and shared by every validation pass across
            // activations.
            var twoFactorAuthRegex = new Regex(StringTable.Lookup(-274405910));
            // The derived properties are only wired up while the view is active, so
            // ValidationResults and the other derived properties stay at their defaults until the
            // first activation.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Any of these eight values changing rebuilds the whole report;
                // CausedValidationCounter is included only so that bumping it re-runs validation.
                this.WhenAnyValue(
                    x => x.Email,
                    x => x.Password,
                    x => x.RequiresDiscriminator,
                    x => x.RequiresTwoFactorAuth,
                    x => x.TwoFactorAuth,
                    x => x.LoginAlternative,
                    x => x.LoginVerification,
                    x => x.CausedValidationCounter,
                    (email, password, requiresDiscriminator, requiresTwoFactorAuth, twoFactorAuth, loginAlternative, loginVerification, causedValidationCounter) =>
                    {
                        // Keyed by field, so a later check on the same field replaces an earlier
                        // failure.
                        var errors = new Dictionary<LoginRequest, ValidationFailure>();
                        // Only validate these requried fields if they're currently required!
                        var requiredFields = new HashSet<LoginRequest>();
                        // A present LoginVerification means the account is already identified, so
                        // email stops being required and the email and discriminator checks below
                        // are skipped.
                        var upsertUser = loginVerification is not null;
                        foreach ((string? text, LoginRequest viewModelMember, bool isRequired) in new (string? text, LoginRequest viewModelMember, bool isRequired)[] {
                            (email, LoginRequest.Email, !upsertUser),
                            (password, LoginRequest.Password, true) })
                        {
                            if (isRequired)
                            {
                                // Whitespace-only text fails here but still passes the non-empty
                                // test below, so "  " yields both an Empty error and a
                                // required-field entry, while null or "" yields only the error.
                                if (string.IsNullOrWhiteSpace(text))
                                {
                                    errors[viewModelMember] = ValidationFailure.Empty;
                                }
                                if (!string.IsNullOrEmpty(text))
                                {
                                    requiredFields.Add(viewModelMember);
                                }
                            }
                        }
                        if (requiresTwoFactorAuth)
                        {
                            if (string.IsNullOrEmpty(twoFactorAuth))
                            {
                                errors[LoginRequest.TwoFactorAuth] = ValidationFailure.Empty;
                            }
                            else
                            {
                                // A code that fails the pattern is still recorded as required,
                                // alongside its Invalid failure.
                                if (!twoFactorAuthRegex.IsMatch(twoFactorAuth))
                                {
                                    errors[LoginRequest.TwoFactorAuth] = ValidationFailure.Invalid;
                                }
                                requiredFields.Add(LoginRequest.TwoFactorAuth);
                            }
                        }
                        if (!upsertUser)
                        {
                            if (requiresDiscriminator)
                            {
                                if (string.IsNullOrEmpty(loginAlternative))
                                {
                                    errors[LoginRequest.LoginAlternative] = ValidationFailure.Empty;
                                }
                                else
                                {
                                    requiredFields.Add(LoginRequest.LoginAlternative);
                                }
                            }
                            // A null email was already flagged Empty above; an Invalid result here
                            // overwrites that key.
                            if (email is not null && !EmailValidator.EmailAddressLooksActual(email))
                            {
                                errors[LoginRequest.Email] = ValidationFailure.Invalid;
                            }
                        }
                        // The required set is frozen into an immutable snapshot so later passes
                        // cannot alter a published report.
                        return new ValidationReport<LoginRequest, ValidationFailure>(errors, requiredFields.ToImmutableHashSet(), null);
                    }).ToPropertyEx(this, x => x.ValidationResults);
                // The verification's own alternative wins over the user's selection whenever
                // verification info exists.
                this.WhenAnyValue(
                    x => x.LoginVerification,
                    x => x.LoginAlternative,
                    static (loginVerification, loginAlternative) => loginVerification is null ? loginAlternative : loginVerification.GetLoginAlternative())
                .ToPropertyEx(this, x => x.EffectiveLoginAlternative);
                // Null parts are replaced with a lookup string before joining, so the result is
                // never null once computed.
                this.WhenAnyValue(
                    x => x.Email,
                    x => x.LoginAlternative,
                    static (email, loginAlternative) => (email ?? StringTable.Lookup(-274409472)) + StringTable.Lookup(-274344407) + (loginAlternative ?? StringTable.Lookup(-274409472)))
                .ToPropertyEx(this, x => x.FusedEmailDiscriminator);
                // Example: RequiresDiscriminator true with LoginVerification set gives false,
                // since the alternative is then fixed by the verification.
                this.WhenAnyValue(
                    x => x.RequiresDiscriminator,
                    x => x.LoginVerification,
                    static (requiresDiscriminator, loginVerification) => requiresDiscriminator && loginVerification is null)
                .ToPropertyEx(this, x => x.LoginAlternativeIsVisible);
                this.WhenAnyValue<LoginAccountViewModel, bool, LoginVerificationInfo?>(
                    x => x.LoginVerification,
                    static loginVerification => loginVerification is null)
                .ToPropertyEx(this, x => x.EmailAddressIsVisible);
            });
        }

        [Reactive]
        public bool RequiresDiscriminator { get; set; }

        [Reactive]
        public bool RequiresTwoFactorAuth { get; set; }

        [Reactive]
        public string? Email { get; set; }

        [ObservableAsProperty]
        public string? FusedEmailDiscriminator { get; }

        [Reactive]
        public string? Password { get; set; }

        [Reactive]
        public string? TwoFactorAuth { get; set; }

        [Reactive]
        public string? EmailForRequiresDiscriminator { get; set; }

        [Reactive]
        public string? FusedForRequiresTwoFactorAuth { get; set; }

        [Reactive]
        public IReadOnlyList<IdentifiedLabel>? AvailableLoginAlternatives { get; set; }

        [Reactive]
        public string? LoginAlternative { get; set; }

        [ObservableAsProperty]
        public string? EffectiveLoginAlternative { get; }

        [ObservableAsProperty]
        public bool EmailAddressIsVisible { get; }

        [ObservableAsProperty]
        public bool LoginAlternativeIsVisible { get; }

        /// <summary>
        /// Setting or clearing this re-runs validation and flips both visibility flags.
        /// </summary>
        [Reactive]
        internal LoginVerificationInfo? LoginVerification { get; set; }

        /// <summary>
        /// Drives the WhenActivated block in the constructor.
        /// </summary>
        public ViewModelActivator Activator { get; }

        /// <summary>
        /// Its value is never read for meaning; only its changes matter.
        /// </summary>
        [Reactive]
        private int CausedValidationCounter { get; set; }

        /// <summary>
        /// Holds the latest report from the validation pipeline; null before first activation.
        /// </summary>
        [ObservableAsProperty]
        public ValidationReport<LoginRequest, ValidationFailure>? ValidationResults { get; }

        /// <summary>
        /// Only Empty and Invalid are produced by the validation in this class.
        /// </summary>
        public enum ValidationFailure
        {
            Empty,
            Invalid,
            ShorterThanMin,
            LongerThanMax,
            DoesNotMatch,
            ConflictWithOtherUser,
            ConflictWithAccount
        }

        /// <summary>
        /// Incrementing changes a watched value, which makes the pipeline emit a new report even
        /// when no input changed.
        /// </summary>
        public void CauseValidation()
        {
            CausedValidationCounter++;
        }
    }
}
