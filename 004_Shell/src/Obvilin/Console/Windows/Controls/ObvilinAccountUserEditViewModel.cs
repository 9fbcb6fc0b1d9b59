/*
 * Backs an editor that adds a new user to an account or edits an existing one. The constructor
 * picks add mode when no user is given; otherwise it copies that user's name, email, superuser
 * flag and two-factor state. It also records the account's service nodes, tie-breaker mode and the
 * license-group, tag and service presence maps. The discard, revert and save callbacks go into a
 * CommandContext whose OnActivated handler is registered with the view model's activator.
 * CommandContext.BuildValidationResults turns the field values into a ValidationReport of
 * per-field errors, filled fields and a hash token, checking required fields, lengths, password
 * matches and email conflicts. MarkAsInitialState snapshots the combined equality token, and
 * EqualityTokenHelpers.AreTokensDifferent compares two tokens by hash value.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Console.Windows.Controls
{
    public partial class ObvilinAccountUserEditViewModel : ReactiveObject, IActivatableViewModel
    {
        /// <summary>
        /// Set only in the constructor: the edited user's UserID, or null in add mode.
        /// IsNotExistingUser reads it to leave that user out of the email conflict check.
        /// </summary>
        private readonly Guid? existingUserId;

        /// <summary>
        /// The user's name as it was at construction; it stays fixed while Name is edited, and it
        /// is null in add mode.
        /// </summary>
        private readonly string? originalName;

        /// <summary>
        /// Taken once from the edited account in the constructor and exposed unchanged through
        /// ServiceNodes.
        /// </summary>
        private readonly IObservableCache<ServiceNode, Guid> serviceNodes;

        private string? name;

        private string? email;

        private string? initialPassword;

        private string? initialPasswordConfirm;

        private bool doChangePassword;

        private string? changePassword;

        private string? changePasswordConfirm;

        private bool isSuperadmin;

        private bool disableTwoFactorAuth;

        /// <summary>
        /// The three presence maps are filled in the constructor through their reactive properties,
        /// not directly.
        /// </summary>
        private IReadOnlyDictionary<Guid, AuthTicket> servicePresences;

        private IReadOnlyDictionary<Guid, AuthTicket> licenseGroupPresences;

        private IReadOnlyDictionary<Guid, AuthTicket> tagPresences;

        private ReactiveCommand<Unit, Unit> discardAddCommand;

        private ReactiveCommand<Unit, Unit> revertChangesCommand;

        private ReactiveCommand<Unit, Unit> saveChangesCommand;

        /// <summary>
        /// Changed only by CauseValidation; BuildValidationResults takes a counter value as a
        /// parameter.
        /// </summary>
        private int causedValidationCounter;

        private bool isProtectedFromDemotionDeletion;

        /// <summary>
        /// Null until MarkAsInitialState copies the combined token into it.
        /// </summary>
        private EqualityToken? initialStateEqualityToken;

        private IReadOnlyList<ObvilinAccountLicenseGroupPresenceEditorViewModel>? licenseGroupPresenceEditorViewModels;

        private IReadOnlyList<ObvilinAccountTagPresenceEditorViewModel>? tagPresenceEditorViewModels;

        private IReadOnlyList<ObvilinAccountServicePresenceEditorViewModel>? servicePresenceEditorViewModels;

        /// <summary>
        /// These helper fields are not set by the constructor; while a helper is null, its matching
        /// property getter returns null instead of reading Value.
        /// </summary>
        private ObservableAsPropertyHelper<ValidationReport<ValidationField, ValidationError2>?>? validationResults;

        private ObservableAsPropertyHelper<EqualityToken?>? licenseGroupPresenceEditorViewModelsEqualityToken;

        private ObservableAsPropertyHelper<EqualityToken?>? combinedCurrentEqualityToken;

        private ObservableAsPropertyHelper<EqualityToken?>? tagPresenceEditorViewModelsEqualityToken;

        private ObservableAsPropertyHelper<EqualityToken?>? servicePresenceEditorViewModelsEqualityToken;

        internal ObvilinAccountUserEditViewModel(UserViewModel? userViewModel, IReadOnlyDictionary<Guid, AuthTicket> licenseGroupPresences, IReadOnlyDictionary<Guid, AuthTicket> tagPresences, IReadOnlyDictionary<Guid, AuthTicket> servicePresences, EditedAccount currentEditedObvilinAccount, Action discarder, Action reverter, Func<Task<Guid?>> saver)
        {
            // The context gets all three callbacks and a back reference here, before its
            // OnActivated handler is registered at the end of the constructor.
            CommandContext commandContext = new();
            commandContext.discarder = discarder;
            commandContext.reverter = reverter;
            commandContext.saver = saver;
            commandContext.viewModel = this;

            Activator = new();

            serviceNodes = currentEditedObvilinAccount.GetServiceNodes();

            if (userViewModel is not null)
            {
                UserViewModel userViewModelNonNull = userViewModel;

                existingUserId = userViewModelNonNull.UserID;
                // True only when the account reports a protected user id equal to this user's id;
                // a null protected id gives false.
                IsProtectedFromDemotionDeletion = (currentEditedObvilinAccount.GetProtectedUserId() is Guid protectedUserGuid && protectedUserGuid == userViewModelNonNull.UserID);

                Name = userViewModelNonNull.Name;
                originalName = userViewModelNonNull.Name;
                Email = userViewModelNonNull.Email;
                ModeIsAdd = false;
                // Only the Superuser permission maps to true; every other permission leaves
                // IsSuperadmin false.
                IsSuperadmin = userViewModelNonNull.AccountUserPermission == AccountInfoAccountUserPermission.Superuser;
                // IsEnrolledInTwoFactor is get-only, so it is fixed here; in add mode it keeps the
                // default false.
                IsEnrolledInTwoFactor = userViewModelNonNull.TwoFactorAuthEnabled;
            }
            else
            {
                // In add mode there is no user id, so IsNotExistingUser counts every account user
                // as another user, and IsProtectedFromDemotionDeletion stays false.
                existingUserId = null;
                // Empty strings rather than null, so the email checks in BuildValidationResults
                // still run, and the required check reports Empty for both fields.
                Name = string.Empty;
                Email = string.Empty;
                ModeIsAdd = true;
            }

            // True only for MostPermission; any other tie-breaker mode gives false.
            TieBreakerIsMost = (currentEditedObvilinAccount.GetTieBreaker() == AuthenticationTicketPermissionTieBreakerMode.MostPermission);

            LicenseGroupPresences = licenseGroupPresences;
            TagPresences = tagPresences;
            ServicePresences = servicePresences;

            // BuildValidationResults reads this through viewModel to get the account email and the
            // user list for conflict checks.
            CurrentEditedObvilinAccount = currentEditedObvilinAccount;

            // Only registers the handler; OnActivated runs when the view activates, not during
            // construction.
            this.WhenActivated(commandContext.OnActivated);
        }

        public Guid? ExistingUserID => existingUserId;

        public ViewModelActivator Activator { get; }

        internal EditedAccount CurrentEditedObvilinAccount { get; }

        [Reactive]
        public string? Name
        {
            get => name;
            set
            {
                // RaiseAndSetIfChanged stores the value and raises a change notification only when
                // it differs from the current one. The same pattern is used by every reactive
                // setter in this class.
                _ = this.RaiseAndSetIfChanged(ref name, value);
            }
        }

        [Reactive]
        public string? Email
        {
            get => email;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref email, value);
            }
        }

        [Reactive]
        public string? InitialPassword
        {
            get => initialPassword;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref initialPassword, value);
            }
        }

        [Reactive]
        public string? InitialPasswordConfirm
        {
            get => initialPasswordConfirm;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref initialPasswordConfirm, value);
            }
        }

        [Reactive]
        public bool DoChangePassword
        {
            get => doChangePassword;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref doChangePassword, value);
            }
        }

        [Reactive]
        public string? ChangePassword
        {
            get => changePassword;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref changePassword, value);
            }
        }

        [Reactive]
        public string? ChangePasswordConfirm
        {
            get => changePasswordConfirm;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref changePasswordConfirm, value);
            }
        }

        [Reactive]
        public bool IsSuperadmin
        {
            get => isSuperadmin;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref isSuperadmin, value);
            }
        }

        /// <summary>
        /// Fixed at construction: true exactly when no user was passed. In BuildValidationResults,
        /// the mode decides which password pair's errors are dropped.
        /// </summary>
        public bool ModeIsAdd { get; }

        [Reactive]
        public bool DisableTwoFactorAuth
        {
            get => disableTwoFactorAuth;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref disableTwoFactorAuth, value);
            }
        }

        [Reactive]
        public IReadOnlyDictionary<Guid, AuthTicket> ServicePresences
        {
            get => servicePresences;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref servicePresences, value);
            }
        }

        [Reactive]
        public IReadOnlyDictionary<Guid, AuthTicket> LicenseGroupPresences
        {
            get => licenseGroupPresences;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref licenseGroupPresences, value);
            }
        }

        [Reactive]
        public IReadOnlyDictionary<Guid, AuthTicket> TagPresences
        {
            get => tagPresences;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref tagPresences, value);
            }
        }

        [Reactive]
        public ReactiveCommand<Unit, Unit> DiscardAddCommand
        {
            get => discardAddCommand;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref discardAddCommand, value);
            }
        }

        [Reactive]
        public ReactiveCommand<Unit, Unit> RevertChangesCommand
        {
            get => revertChangesCommand;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref revertChangesCommand, value);
            }
        }

        [Reactive]
        public ReactiveCommand<Unit, Unit> SaveChangesCommand
        {
            get => saveChangesCommand;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref saveChangesCommand, value);
            }
        }

        public string? OriginalName => originalName;

        /// <summary>
        /// Private and raised only through CauseValidation, so each call changes the value and
        /// raises a notification even when no field changed.
        /// </summary>
        [Reactive]
        private int CausedValidationCounter
        {
            get => causedValidationCounter;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref causedValidationCounter, value);
            }
        }

        internal IObservableCache<ServiceNode, Guid> ServiceNodes => serviceNodes;

        public bool IsEnrolledInTwoFactor { get; }

        [Reactive]
        public bool IsProtectedFromDemotionDeletion
        {
            get => isProtectedFromDemotionDeletion;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref isProtectedFromDemotionDeletion, value);
            }
        }

        [Reactive]
        public EqualityToken? InitialStateEqualityToken
        {
            get => initialStateEqualityToken;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref initialStateEqualityToken, value);
            }
        }

        internal void MarkAsInitialState()
        {
            // If the combined helper is not set yet, this stores null, which AreTokensDifferent
            // treats like EqualityToken.Of(0).
            InitialStateEqualityToken = CombinedCurrentEqualityToken;
        }

        /// <summary>
        /// BuildValidationResults can produce every value. Invalid and both conflict values apply
        /// only to Email, and DoesNotMatch applies only to the two confirm fields.
        /// </summary>
        public enum ValidationError2
        {
            Empty,
            Invalid,
            ShorterThanMin,
            LongerThanMax,
            DoesNotMatch,
            ConflictWithOtherUser,
            ConflictWithAccount
        }

        [ObservableAsProperty]
        public ValidationReport<ValidationField, ValidationError2>? ValidationResults =>
            validationResults is null ? null : validationResults.Value;

        [Reactive]
        public IReadOnlyList<ObvilinAccountLicenseGroupPresenceEditorViewModel>? LicenseGroupPresenceEditorViewModels
        {
            get => licenseGroupPresenceEditorViewModels;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref licenseGroupPresenceEditorViewModels, value);
            }
        }

        [ObservableAsProperty]
        public EqualityToken? LicenseGroupPresenceEditorViewModelsEqualityToken =>
            licenseGroupPresenceEditorViewModelsEqualityToken is null ? null : licenseGroupPresenceEditorViewModelsEqualityToken.Value;

        [Reactive]
        public IReadOnlyList<ObvilinAccountTagPresenceEditorViewModel>? TagPresenceEditorViewModels
        {
            get => tagPresenceEditorViewModels;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref tagPresenceEditorViewModels, value);
            }
        }

        [ObservableAsProperty]
        public EqualityToken? TagPresenceEditorViewModelsEqualityToken =>
            tagPresenceEditorViewModelsEqualityToken is null ? null : tagPresenceEditorViewModelsEqualityToken.Value;

        [Reactive]
        public IReadOnlyList<ObvilinAccountServicePresenceEditorViewModel>? ServicePresenceEditorViewModels
        {
            get => servicePresenceEditorViewModels;
            set
            {
                _ = this.RaiseAndSetIfChanged(ref servicePresenceEditorViewModels, value);
            }
        }

        [ObservableAsProperty]
        public EqualityToken? ServicePresenceEditorViewModelsEqualityToken =>
            servicePresenceEditorViewModelsEqualityToken is null ? null : servicePresenceEditorViewModelsEqualityToken.Value;

        /// <summary>
        /// MarkAsInitialState reads this value; it is null while its helper is unset.
        /// </summary>
        [ObservableAsProperty]
        public EqualityToken? CombinedCurrentEqualityToken =>
            combinedCurrentEqualityToken is null ? null : combinedCurrentEqualityToken.Value;

        public bool TieBreakerIsMost { get; }

        public void CauseValidation()
        {
            CausedValidationCounter++;
        }

        private static class EqualityTokenHelpers
        {
            /// <summary>
            /// Passes the four tuple items to EqualityToken.Of in order, Item1 to Item4.
            /// </summary>
            internal static EqualityToken CombineTokens((EqualityToken, EqualityToken, EqualityToken, EqualityToken) tokens)
            {
                return EqualityToken.Of(tokens.Item1, tokens.Item2, tokens.Item3, tokens.Item4);
            }

            internal static bool AreTokensDifferent(EqualityToken? first, EqualityToken? second)
            {
                // A null on either side becomes EqualityToken.Of(0), so two nulls compare as not
                // different.
                EqualityToken left = first ?? EqualityToken.Of(0);
                EqualityToken right = second ?? EqualityToken.Of(0);
                // Tokens are compared only by GetHashValue, so any two tokens whose hash values
                // match count as the same.
                return !(left.GetHashValue() == right.GetHashValue());
            }

            internal static bool Negate(bool value)
            {
                return !value;
            }

            internal static bool And(bool first, bool second)
            {
                // The non-short-circuit & gives the same result as && here, because both arguments
                // are already evaluated values.
                return first & second;
            }

            /// <summary>
            /// Accepts a bool and does nothing with it.
            /// </summary>
            internal static void IgnoreResult(bool value)
            {
            }
        }

        private sealed partial class CommandContext
        {
            /// <summary>
            /// These fields are null! only until the constructor fills them right after creating
            /// the context.
            /// </summary>
            public ObvilinAccountUserEditViewModel viewModel = null!;

            public Action discarder = null!;

            public Action reverter = null!;

            public Func<Task<Guid?>> saver = null!;

            /// <summary>
            /// Runs the checks in a fixed order: required, length, match, email, then mode cleanup.
            /// Later steps can overwrite or remove earlier errors, so each field ends with at most
            /// one error.
            /// </summary>
            internal ValidationReport<ValidationField, ValidationError2> BuildValidationResults(bool modeIsAdd, string? name, string? email, string? initialPassword, string? initialPasswordConfirm, bool doChangePassword, string? changePassword, string? changePasswordConfirm, int causedValidationCounter, bool isSuperadmin, bool disableTwoFactorAuth)
            {
                Dictionary<ValidationField, ValidationError2> errors = new();
                HashSet<ValidationField> filledFields = new();

                // The finished token is stored in the returned report alongside the errors and
                // filled fields.
                EqualityToken.IHashBuilder tokenBuilder = EqualityToken.CreateBuilder();
                tokenBuilder.Combine(modeIsAdd, name, email);
                tokenBuilder.Combine(initialPassword, initialPasswordConfirm, doChangePassword, changePassword);
                tokenBuilder.Combine(isSuperadmin);
                tokenBuilder.Combine(disableTwoFactorAuth);

                (string? Value, ValidationField Field, bool IsRequired)[] requiredChecks =
                {
                    (name, ValidationField.Name, true),
                    (email, ValidationField.Email, true),
                    (initialPassword, ValidationField.InitialPassword, true),
                    (initialPasswordConfirm, ValidationField.InitialPasswordConfirm, true),
                    (changePassword, ValidationField.ChangePassword, doChangePassword),
                    (changePasswordConfirm, ValidationField.ChangePasswordConfirm, doChangePassword),
                };

                foreach ((string? value, ValidationField field, bool isRequired) in requiredChecks)
                {
                    // A whitespace-only value such as "  " gets Empty here, yet it still counts as
                    // filled below, because IsNullOrEmpty is false for it.
                    if (isRequired && string.IsNullOrWhiteSpace(value))
                    {
                        errors[field] = ValidationError2.Empty;
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        filledFields.Add(field);
                    }
                }

                (string? Value, ValidationField Field, int MinLength, int MaxLength, bool IsChecked)[] lengthChecks =
                {
                    (name, ValidationField.Name, 0, 100, true),
                    (email, ValidationField.Email, 0, 100, true),
                    (initialPassword, ValidationField.InitialPassword, 6, 500, true),
                    (initialPasswordConfirm, ValidationField.InitialPasswordConfirm, 6, 500, true),
                    (changePassword, ValidationField.ChangePassword, 6, 500, doChangePassword),
                    (changePasswordConfirm, ValidationField.ChangePasswordConfirm, 6, 500, doChangePassword),
                };

                foreach ((string? value, ValidationField field, int minLength, int maxLength, bool isChecked) in lengthChecks)
                {
                    // Null values are skipped, and so are the change-password fields while
                    // doChangePassword is false.
                    if (value is null || !isChecked)
                    {
                        continue;
                    }

                    // An Empty error is kept rather than replaced by a length error, e.g. a
                    // password of six spaces stays Empty.
                    if (errors.TryGetValue(field, out ValidationError2 existingError) && existingError == ValidationError2.Empty)
                    {
                        continue;
                    }

                    // Example: "abc" as InitialPassword is 3 < 6, giving ShorterThanMin. Name and
                    // Email have minimum 0, so they can only fail the 100-character maximum, e.g.
                    // at 101 characters.
                    if (value.Length < minLength)
                    {
                        errors[field] = ValidationError2.ShorterThanMin;
                    }
                    else if (value.Length > maxLength)
                    {
                        errors[field] = ValidationError2.LongerThanMax;
                    }
                }

                (string? First, string? Second, ValidationField ConfirmField)[] matchChecks =
                {
                    (initialPassword, initialPasswordConfirm, ValidationField.InitialPasswordConfirm),
                    (doChangePassword ? changePassword : null, doChangePassword ? changePasswordConfirm : null, ValidationField.ChangePasswordConfirm),
                };

                // The change-password match check runs only while DoChangePassword is set, and the match checks run after the length checks.
                // DoesNotMatch therefore replaces any Empty or length error on the confirm field.
                // For example, "abcdef" against "abcdeg" gives DoesNotMatch, and an empty confirm
                // against a filled password gives DoesNotMatch rather than Empty.
                foreach ((string? first, string? second, ValidationField confirmField) in matchChecks)
                {
                    if ((first is not null || second is not null) && first != second)
                    {
                        errors[confirmField] = ValidationError2.DoesNotMatch;
                    }
                }

                // This runs for any non-null email, including an empty one. An Invalid result
                // overwrites an earlier Empty or LongerThanMax.
                if (email is not null)
                {
                    if (!EmailValidator.EmailAddressLooksActual(email))
                    {
                        errors[ValidationField.Email] = ValidationError2.Invalid;
                    }

                    // Checked only when Email has no error yet. The invariant-culture,
                    // case-insensitive match flags emails that differ from the account email only
                    // in letter case.
                    if (!errors.ContainsKey(ValidationField.Email) && email.Equals(viewModel.CurrentEditedObvilinAccount.GetAccountEmail(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        errors[ValidationField.Email] = ValidationError2.ConflictWithAccount;
                    }

                    // Also skipped once Email has an error, so at most one email error is
                    // reported. The user being edited is excluded, so keeping one's own email does
                    // not conflict.
                    if (!errors.ContainsKey(ValidationField.Email)
                        && viewModel.CurrentEditedObvilinAccount.GetUsers().Items
                            .Where(IsNotExistingUser)
                            .Any(user => email.Equals(user.Email, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        errors[ValidationField.Email] = ValidationError2.ConflictWithOtherUser;
                    }
                }

                // InitialPassword is always marked required above, so in edit mode this removal is
                // what clears its Empty error. Example: editing with DoChangePassword off leaves
                // errors only for Name and Email.
                if (modeIsAdd)
                {
                    errors.Remove(ValidationField.ChangePassword);
                    errors.Remove(ValidationField.ChangePasswordConfirm);
                    filledFields.Remove(ValidationField.ChangePassword);
                    filledFields.Remove(ValidationField.ChangePasswordConfirm);
                }
                else
                {
                    errors.Remove(ValidationField.InitialPassword);
                    errors.Remove(ValidationField.InitialPasswordConfirm);
                    filledFields.Remove(ValidationField.InitialPassword);
                    filledFields.Remove(ValidationField.InitialPasswordConfirm);
                }

                // The filled set is copied into an immutable set for the report.
                return new ValidationReport<ValidationField, ValidationError2>(errors, filledFields.ToImmutableHashSet(), tokenBuilder.Finish());
            }

            internal bool IsNotExistingUser(UserViewModel user)
            {
                Guid? existingUserId = viewModel.ExistingUserID;
                // With no existing id, as in add mode, every user passes; otherwise only users
                // with a different UserID pass.
                return existingUserId is null || user.UserID != existingUserId.Value;
            }

            internal void InvokeDiscard()
            {
                // Calls the discard callback passed to the constructor.
                discarder();
            }

            internal void InvokeRevert()
            {
                // Calls the revert callback passed to the constructor.
                reverter();
            }

            internal async Task SaveAsync()
            {
                // The Guid? returned by the saver is discarded; any exception it throws reaches
                // whoever awaits SaveAsync.
                _ = await saver();
            }
        }

        /// <summary>
        /// Gives the three presence editor lists one way to get token observables, all sharing one
        /// CompositeDisposable.
        /// </summary>
        private sealed class PresenceSourceContext
        {
            /// <summary>
            /// Must be assigned before any Watch method is called, because each one passes it to
            /// ItemHelpers.ObserveEqualityToken.
            /// </summary>
            public CompositeDisposable disposables = null!;

            internal IObservable<EqualityToken> WatchLicenseGroupTokens(IReadOnlyList<ObvilinAccountLicenseGroupPresenceEditorViewModel> editorViewModels)
            {
                // Passes the license-group editor list and the shared disposables to
                // ItemHelpers.ObserveEqualityToken.
                return ItemHelpers.ObserveEqualityToken(editorViewModels, disposables);
            }

            internal IObservable<EqualityToken> WatchTagTokens(IReadOnlyList<ObvilinAccountTagPresenceEditorViewModel> editorViewModels)
            {
                // Passes the tag editor list and the shared disposables to
                // ItemHelpers.ObserveEqualityToken.
                return ItemHelpers.ObserveEqualityToken(editorViewModels, disposables);
            }

            internal IObservable<EqualityToken> WatchServiceTokens(IReadOnlyList<ObvilinAccountServicePresenceEditorViewModel> editorViewModels)
            {
                // Passes the service editor list and the shared disposables to
                // ItemHelpers.ObserveEqualityToken.
                return ItemHelpers.ObserveEqualityToken(editorViewModels, disposables);
            }
        }
    }
}
