/*
 * Backs an account-registration form by turning six bindable inputs into a per-field error report
 * and gating a submit command on that report. Validation, the report property and the command are
 * all built inside WhenActivated, so SubmitCommand stays null until the view model is first
 * activated. Any watched input change rebuilds the report, and the submit button is enabled only
 * when the report succeeds and AcceptTerms is true. The caller supplies Submitter, which the
 * command awaits for the creation outcome, and can call CauseValidation to rebuild the report with
 * unchanged inputs.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.Immutable;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using Obvilin.Backend.Client;

namespace Obvilin.Console.Windows.Controls
{
    public partial class RegisterAccountViewModel : ReactiveObject, IActivatableViewModel
    {
        /// <summary>
        /// Each field carries at most one of these errors, and later checks in the validation
        /// lambda overwrite earlier ones, so DoesNotMatch wins over Invalid, Invalid over a length
        /// error, and a length error over Empty.
        /// </summary>
        public enum ValidationError2
        {
            Empty,
            Invalid,
            ShorterThanMin,
            LongerThanMax,
            DoesNotMatch
        }

        private static readonly Regex _emailAddressRegex = new Regex("^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,}$");

        private string _name;
        private string _email;
        private string _emailConfirm;
        private string _password;
        private string _passwordConfirm;
        private bool _acceptTerms;

        public string Name { get { return _name; } set { this.RaiseAndSetIfChanged(ref _name, value); } }
        public string Email { get { return _email; } set { this.RaiseAndSetIfChanged(ref _email, value); } }
        public string EmailConfirm { get { return _emailConfirm; } set { this.RaiseAndSetIfChanged(ref _emailConfirm, value); } }
        public string Password { get { return _password; } set { this.RaiseAndSetIfChanged(ref _password, value); } }
        public string PasswordConfirm { get { return _passwordConfirm; } set { this.RaiseAndSetIfChanged(ref _passwordConfirm, value); } }
        public bool AcceptTerms { get { return _acceptTerms; } set { this.RaiseAndSetIfChanged(ref _acceptTerms, value); } }

        private int _causedValidationCounter;
        /// <summary>
        /// Exists only so that changing it re-runs the validation lambda, which receives the value
        /// but never reads it.
        /// </summary>
        private int CausedValidationCounter { get { return _causedValidationCounter; } set { this.RaiseAndSetIfChanged(ref _causedValidationCounter, value); } }

        /// <summary>
        /// Must be assigned before SubmitCommand executes, because Submit invokes it directly.
        /// </summary>
        public Func<Task<DirectoryAccountCreateOutcome?>> Submitter { get; set; }
        public ReactiveCommand<Unit, DirectoryAccountCreateOutcome?> SubmitCommand { get; private set; }
        private async Task<DirectoryAccountCreateOutcome?> Submit() => await Submitter();

        /// <summary>
        /// The ReactiveUI.Fody weaver backs this with the ToPropertyEx call below, so it has no
        /// value before activation.
        /// </summary>
        [ObservableAsProperty]
        public ValidationReport<ValidationField, ValidationError2> ValidationResults { get; }

        public ViewModelActivator Activator { get; }

        public RegisterAccountViewModel()
        {
            this.Activator = new ViewModelActivator();

            // Everything inside runs again on each activation, including creating a new
            // SubmitCommand instance.
            this.WhenActivated((CompositeDisposable cd) =>
            {
                // Validation results of the fields
                this.WhenAnyValue(
                    x => x.Name,
                    x => x.Email,
                    x => x.EmailConfirm,
                    x => x.Password,
                    x => x.PasswordConfirm,
                    x => x.AcceptTerms,
                    x => x.CausedValidationCounter,
                    (name, email, emailConfirm, password, passwordConfirm, acceptTerms, validationCounter) =>
                    {
                        // Holds only failing fields, each mapped to its last-assigned error; a
                        // field missing from the map passed.
                        var results = new Dictionary<ValidationField, ValidationError2>();

                        var causedValidations = new HashSet<ValidationField>();

                        // Mark fields as empty
                        foreach (var (field, fieldEnum) in new (string, ValidationField)[]
                        {
                            (name, ValidationField.Name),
                            (email, ValidationField.Email),
                            (emailConfirm, ValidationField.EmailConfirm),
                            (password, ValidationField.Password),
                            (passwordConfirm, ValidationField.PasswordConfirm)
                        })
                        {
                            // Null or whitespace counts as Empty, while only null or empty text
                            // stays out of causedValidations, so a field holding just spaces is
                            // both Empty and caused.
                            if (string.IsNullOrWhiteSpace(field)) { results[fieldEnum] = ValidationError2.Empty; }
                            if (!string.IsNullOrEmpty(field)) { causedValidations.Add(fieldEnum); }
                        }

                        // Mark fields as too long or too short
                        foreach (var (field, fieldEnum, minLength, maxLength) in new (string, ValidationField, int, int)[]
                        {
                            (name, ValidationField.Name, 0, 100),
                            (email, ValidationField.Email, 0, 100),
                            (emailConfirm, ValidationField.EmailConfirm, 0, 100),
                            (password, ValidationField.Password, 6, 500),
                            (passwordConfirm, ValidationField.PasswordConfirm, 6, 500)
                        })
                        {
                            if (field != null)
                            {
                                // This overwrites Empty, so a Password of three spaces ends as
                                // ShorterThanMin (3 < 6); with a minimum of 0, the first three
                                // fields can only fail on their maximum of 100.
                                if (field.Length < minLength) { results[fieldEnum] = ValidationError2.ShorterThanMin; }
                                else if (field.Length > maxLength) { results[fieldEnum] = ValidationError2.LongerThanMax; }
                            }
                        }

                        // Mark e-mail fields as invalid
                        if (email != null && !EmailValidator.EmailAddressLooksActual(email)) { results[ValidationField.Email] = ValidationError2.Invalid; }
                        // Replaces any length or Empty error on the e-mail fields, so an overlong
                        // address that also fails EmailValidator reports Invalid.
                        if (emailConfirm != null && !EmailValidator.EmailAddressLooksActual(emailConfirm)) { results[ValidationField.EmailConfirm] = ValidationError2.Invalid; }

                        // Mark fields as not matching
                        foreach (var (field1, field2, fieldEnum1, fieldEnum2) in new (string, string, ValidationField, ValidationField)[]
                        {
                            (email, emailConfirm, ValidationField.Email, ValidationField.EmailConfirm),
                            (password, passwordConfirm, ValidationField.Password, ValidationField.PasswordConfirm)
                        })
                        {
                            if (field1 != null && field2 != null)
                            {
                                // Only the confirming field is flagged, and this replaces any
                                // earlier error on it: Password "abc" with confirmation "abcd"
                                // leaves Password as ShorterThanMin and PasswordConfirm as
                                // DoesNotMatch.
                                if (field1 != field2) { results[fieldEnum2] = ValidationError2.DoesNotMatch; }
                            }
                        }


                        // ToImmutableHashSet copies the caused fields, so the report does not
                        // share the HashSet built in this run.
                        return new ValidationReport<ValidationField, ValidationError2>(results, causedValidations.ToImmutableHashSet(), null);
                    }
                ).ToPropertyEx(this, x => x.ValidationResults);


                // Enable submit button if form is valid (updates when caused validation counter changes, but doesn't listen to it)
                var canSubmit = this.WhenAnyValue(x => x.ValidationResults, x => x.AcceptTerms, (validationResults, acceptTerms) =>
                {
                    // While no report exists the ?. yields null, which == true turns into false,
                    // keeping the button disabled.
                    return validationResults?.Success == true && acceptTerms;
                })
                .ObserveOnDispatcher();


                // Create the submit command
                SubmitCommand = ReactiveCommand.CreateFromTask(Submit, canSubmit);
            });
        }

        /// <summary>
        /// Lets the caller request a fresh validation report without editing any input.
        /// </summary>
        public void CauseValidation()
        {
            // Changing this watched property makes WhenAnyValue emit again, so a new report is
            // published even though no input changed.
            CausedValidationCounter += 1;
        }
    }
}
