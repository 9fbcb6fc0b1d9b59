/*
 * Collects an email address and an account validation code, validates both reactively and runs an
 * activation request through an interaction whose handler supplies the outcome. While the view
 * model is active, any change to either field, or a call to CauseValidation, rebuilds the
 * validation report. The report gates ActivateCommand. The command's boolean result tells success,
 * failure or no outcome.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.Immutable;
using System.Linq;
using Obvilin.Backend.Client;

namespace Obvilin.Console.Windows.Windows;
public partial class AccountEmailValidateViewModel : ReactiveObject, IActivatableViewModel
{
    public AccountEmailValidateViewModel()
    {
        Activator = new ViewModelActivator();

        // The validation pipeline and the command are built on each activation and the command is
        // disposed on deactivation, so ActivateCommand is null until the view model is first
        // activated.
        this.WhenActivated(cd =>
        {
            // The hidden counter is watched alongside the two fields so that CauseValidation can
            // force a fresh report even when neither text value has changed.
            var validationResults = this.WhenAnyValue(static x => x.Email, static x => x.AccountValidationCode, static x => x.CausedValidationCounter, (a, b, c) => 
            {
                var results = new Dictionary<ValidationTarget, ValidationError2>();
                var validationParams = new HashSet<ValidationTarget>();

                // Null, empty or whitespace-only input records an Empty error, but only non-empty
                // input marks the target as validated: "" gives an error without the target, while
                // "  " gives both the error and the target.
                void TryValidate(string? value, ValidationTarget validationParam)
                {
                    if(string.IsNullOrWhiteSpace(value))
                        results[validationParam] = ValidationError2.Empty;

                    if(!string.IsNullOrEmpty(value))
                        validationParams.Add(validationParam);
                }

                // Both entries set the flag, so both targets pass through TryValidate on every
                // run.
                var validationStructs = new (string? Value, ValidationTarget ValidationParam, bool AddToValidationParams)[]
                {
                    (a, ValidationTarget.Email, true),
                    (b, ValidationTarget.AccountValidationCode, true),
                };

                foreach(var validationStruct in validationStructs)
                {
                    if(validationStruct.AddToValidationParams)
                        TryValidate(validationStruct.Value, validationStruct.ValidationParam);
                }

                return new ValidationReport<ValidationTarget, ValidationError2>(results, validationParams.ToImmutableHashSet(), null);
            }).ToPropertyEx(this, static x => x.ValidationResults);

            // With skipInitial set, no value is produced until ValidationResults changes, and a
            // null report counts as not allowed to activate.
            var canActivate = this.ObservableForProperty(static x => x.ValidationResults, false, true).Select(static a => a.Value?.Success ?? false);

            ActivateCommand = ReactiveCommand.CreateFromTask<ActivateRequest?, bool?>(async specificParameters =>
            {
                // A null command parameter falls back to the current Email and
                // AccountValidationCode values.
                switch(await ActivateInteraction.Handle(specificParameters ?? new(Email, AccountValidationCode)))
                {
                case DirectoryAccountValidateEmailOutcome.Success:
                    return true;
                case null:
                    return null;
                default:
                    return false;
                }
            }, canActivate).DisposeWith(cd);
        });
    }

    public ReactiveCommand<ActivateRequest?, bool?> ActivateCommand { get; private set; }

    public Interaction<ActivateRequest, DirectoryAccountValidateEmailOutcome?> ActivateInteraction { get; } = new();

    public Action<CompletionResult?>? WhenDoneAction { get; set; }

    [Reactive]
    public string? Email { get; set; }

    [Reactive]
    public string? AccountValidationCode { get; set; }

    public ViewModelActivator Activator { get; }

    /// <summary>
    /// Only CauseValidation changes this value, and each increment is a new value, so the
    /// validation pipeline always runs again.
    /// </summary>
    [Reactive]
    int CausedValidationCounter { get; set; }

    [ObservableAsProperty]
    public ValidationReport<ValidationTarget, ValidationError2>? ValidationResults { get; }

    public void CauseValidation() => ++CausedValidationCounter;

    public sealed record ActivateRequest(string? Email, string? AccountValidationCode);

    public enum ValidationError2
    {
        Empty,
        Invalid,
        ShorterThanMin,
        LongerThanMax,
        DoesNotMatch,
        ConflictWithOtherUser,
        ConflictWithAccount,
    }
}
