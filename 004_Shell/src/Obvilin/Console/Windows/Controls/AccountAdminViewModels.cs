#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Obvilin.RelayCommunicationCommon;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Shell;

/// <summary>
/// A form field's validation result; None marks a field that passed.
/// </summary>
public enum ValidationError
{
    None,
    Empty,
    LongerThanMax,
}

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The account admin document: one view model per tab, all on the same edited account.
    /// </summary>
    public sealed class ObvilinAccountAdminViewModel : ReactiveObject, IActivatableViewModel
    {
        private ObvilinAccountUsersViewModel usersViewModel;
        private ObvilinAccountTagsViewModel tagsViewModel;
        private ObvilinAccountAccountInformationViewModel accountInformationViewModel;
        private ObvilinAccountLicenseGroupEditViewModel licenseGroupViewModel;
        private ObvilinAccountDistributedBlockViewModel distributedBlockViewModel;
        private ObvilinAccountSharedBlockViewModel sharedBlockViewModel;
        private ObvilinAccountIPListsViewModel ipListViewModel;

        internal ObvilinAccountAdminViewModel(EditedAccount account)
        {
            usersViewModel = new ObvilinAccountUsersViewModel(account);
            tagsViewModel = new ObvilinAccountTagsViewModel(account.GetTagSetOrEmpty(), account, account.GetServiceNodes(), account.AddTagAsync, account.RenameTagAsync, account.RemoveTagAsync);
            accountInformationViewModel = new ObvilinAccountAccountInformationViewModel(account);
            licenseGroupViewModel = new ObvilinAccountLicenseGroupEditViewModel(account);
            distributedBlockViewModel = new ObvilinAccountDistributedBlockViewModel(account);
            sharedBlockViewModel = new ObvilinAccountSharedBlockViewModel(account);
            ipListViewModel = new ObvilinAccountIPListsViewModel();
        }

        public ViewModelActivator Activator { get; } = new();

        public ObvilinAccountUsersViewModel UsersViewModel
        {
            get => usersViewModel;
            set => this.RaiseAndSetIfChanged(ref usersViewModel, value);
        }

        public ObvilinAccountTagsViewModel TagsViewModel
        {
            get => tagsViewModel;
            set => this.RaiseAndSetIfChanged(ref tagsViewModel, value);
        }

        public ObvilinAccountAccountInformationViewModel AccountInformationViewModel
        {
            get => accountInformationViewModel;
            set => this.RaiseAndSetIfChanged(ref accountInformationViewModel, value);
        }

        public ObvilinAccountLicenseGroupEditViewModel LicenseGroupViewModel
        {
            get => licenseGroupViewModel;
            set => this.RaiseAndSetIfChanged(ref licenseGroupViewModel, value);
        }

        public ObvilinAccountDistributedBlockViewModel DistributedBlockViewModel
        {
            get => distributedBlockViewModel;
            set => this.RaiseAndSetIfChanged(ref distributedBlockViewModel, value);
        }

        public ObvilinAccountSharedBlockViewModel SharedBlockViewModel
        {
            get => sharedBlockViewModel;
            set => this.RaiseAndSetIfChanged(ref sharedBlockViewModel, value);
        }

        public ObvilinAccountIPListsViewModel IPListViewModel
        {
            get => ipListViewModel;
            set => this.RaiseAndSetIfChanged(ref ipListViewModel, value);
        }
    }

    /// <summary>
    /// The users tab: the account's users, the one selected for editing and the one being added.
    /// </summary>
    public sealed class ObvilinAccountUsersViewModel : ReactiveObject, IActivatableViewModel
    {
        private ObvilinAccountUserEditViewModel? selectedUserViewModel;
        private ObvilinAccountUserEditViewModel? addingUserViewModel;

        internal ObvilinAccountUsersViewModel(EditedAccount account)
        {
            CurrentEditedObvilinAccount = account;
            UserViewModels = account.GetUsers();
        }

        public ViewModelActivator Activator { get; } = new();

        internal EditedAccount CurrentEditedObvilinAccount { get; }

        public IObservableCache<UserViewModel, Guid> UserViewModels { get; }

        public NetworkTrackingView? NetworkTracking { get; set; }

        public ObvilinAccountUserEditViewModel? SelectedUserViewModel
        {
            get => selectedUserViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedUserViewModel, value);
                this.RaisePropertyChanged(nameof(EffectiveEditingUserViewModel));
            }
        }

        public ObvilinAccountUserEditViewModel? AddingUserViewModel
        {
            get => addingUserViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref addingUserViewModel, value);
                this.RaisePropertyChanged(nameof(EffectiveEditingUserViewModel));
                this.RaisePropertyChanged(nameof(InAddMode));
            }
        }

        /// <summary>
        /// The user being added while there is one, else the selected user.
        /// </summary>
        public ObvilinAccountUserEditViewModel? EffectiveEditingUserViewModel => addingUserViewModel ?? selectedUserViewModel;

        public bool InAddMode => addingUserViewModel is not null;
    }

    /// <summary>
    /// The account tab: the account's name and how a user's permissions from several tags combine.
    /// </summary>
    public sealed class ObvilinAccountAccountInformationViewModel : ReactiveObject, IActivatableViewModel
    {
        private string? accountName;
        private AuthenticationTicketPermissionTieBreakerMode tieBreakerMode;
        private int causedValidationCounter;
        private EqualityToken? initialStateEqualityToken;
        private readonly ObservableAsPropertyHelper<ValidationReport<ValidationField, ValidationError>> validationResults;
        private readonly ObservableAsPropertyHelper<bool> hasUnsavedChangesFromInitialState;

        public enum ValidationField
        {
            AccountName,
        }

        internal ObvilinAccountAccountInformationViewModel(EditedAccount account)
        {
            CurrentEditedObvilinAccount = account;
            accountName = account.GetAccountName();
            tieBreakerMode = account.GetTieBreaker();
            initialStateEqualityToken = GetCurrentEqualityToken();

            validationResults = this.WhenAnyValue(x => x.AccountName, x => x.CausedValidationCounter)
                .Select(x => Validate(x.Item1))
                .ToProperty(this, x => x.ValidationResults);
            hasUnsavedChangesFromInitialState = this.WhenAnyValue(x => x.AccountName, x => x.TieBreakerMode, x => x.InitialStateEqualityToken)
                .Select(_ => GetCurrentEqualityToken().GetHashValue() != InitialStateEqualityToken?.GetHashValue())
                .ToProperty(this, x => x.HasUnsavedChangesFromInitialState);
        }

        public ViewModelActivator Activator { get; } = new();

        internal EditedAccount CurrentEditedObvilinAccount { get; }

        public string? AccountName
        {
            get => accountName;
            set => this.RaiseAndSetIfChanged(ref accountName, value);
        }

        public AuthenticationTicketPermissionTieBreakerMode TieBreakerMode
        {
            get => tieBreakerMode;
            set => this.RaiseAndSetIfChanged(ref tieBreakerMode, value);
        }

        public int CausedValidationCounter
        {
            get => causedValidationCounter;
            private set => this.RaiseAndSetIfChanged(ref causedValidationCounter, value);
        }

        public EqualityToken? InitialStateEqualityToken
        {
            get => initialStateEqualityToken;
            private set => this.RaiseAndSetIfChanged(ref initialStateEqualityToken, value);
        }

        public ValidationReport<ValidationField, ValidationError> ValidationResults => validationResults.Value;

        public bool HasUnsavedChangesFromInitialState => hasUnsavedChangesFromInitialState.Value;

        public void CauseValidation()
        {
            CausedValidationCounter++;
        }

        internal void MarkAsInitialState()
        {
            InitialStateEqualityToken = GetCurrentEqualityToken();
        }

        private EqualityToken GetCurrentEqualityToken() => EqualityToken.Of(accountName, tieBreakerMode);

        /// <summary>
        /// The name must be given and at most 100 characters long.
        /// </summary>
        private static ValidationReport<ValidationField, ValidationError> Validate(string? name)
        {
            ValidationError error = string.IsNullOrWhiteSpace(name) ? ValidationError.Empty
                : name.Length > 100 ? ValidationError.LongerThanMax
                : ValidationError.None;
            var errors = new Dictionary<ValidationField, ValidationError> { [ValidationField.AccountName] = error };
            var invalid = error == ValidationError.None ? ImmutableHashSet<ValidationField>.Empty : ImmutableHashSet.Create(ValidationField.AccountName);
            return new ValidationReport<ValidationField, ValidationError>(errors, invalid, EqualityToken.Of(name));
        }
    }

    /// <summary>
    /// One choice of where a licence group takes its licences from: the group itself (no ID) or a
    /// licence container of the account.
    /// </summary>
    public sealed record LicenseSourceItem(Guid? LicenseGroupID, string Name);

    /// <summary>
    /// The licence groups tab: the chosen licence group's name and licence source.
    /// </summary>
    public sealed class ObvilinAccountLicenseGroupEditViewModel : ReactiveObject, IActivatableViewModel
    {
        private LicenseGroupViewModel? licenseGroup;
        private string? name;
        private Guid? sourceLicenseGroupID;
        private int causedValidationCounter;
        private EqualityToken? initialStateEqualityToken;
        private readonly ObservableAsPropertyHelper<ValidationReport<Field, FieldError>> validationResults;

        public enum Field
        {
            Name,
            Source,
        }

        public enum FieldError
        {
            None,
            Empty,
            LongerThanMax,
            SourceMustBeItself,
            SourceMustBeContainer,
        }

        internal ObvilinAccountLicenseGroupEditViewModel(EditedAccount account)
        {
            LicenseGroups = account.GetLicenseGroups().Items
                .Where(g => g.LicenseGroupMode != LicenseGroupStatus.LicenseContainer)
                .OrderBy(g => g.Name)
                .ToList();
            AllLicenseSourceItems = new[] { new LicenseSourceItem(null, StringTable.Lookup(-274427086)) }
                .Concat(account.GetLicenseGroups().Items
                    .Where(g => g.LicenseGroupMode == LicenseGroupStatus.LicenseContainer)
                    .OrderBy(g => g.Name)
                    .Select(g => new LicenseSourceItem(g.LicenseGroupID, g.Name)))
                .ToList();
            validationResults = this.WhenAnyValue(x => x.LicenseGroup, x => x.Name, x => x.SourceLicenseGroupID, x => x.CausedValidationCounter)
                .Select(x => Validate(x.Item1, x.Item2, x.Item3))
                .ToProperty(this, x => x.ValidationResults);
        }

        public ViewModelActivator Activator { get; } = new();

        /// <summary>
        /// The groups that can be edited: all but the licence containers.
        /// </summary>
        public IReadOnlyList<LicenseGroupViewModel> LicenseGroups { get; }

        public IReadOnlyList<LicenseSourceItem> AllLicenseSourceItems { get; }

        /// <summary>
        /// The group being edited; setting it loads its name and source.
        /// </summary>
        public LicenseGroupViewModel? LicenseGroup
        {
            get => licenseGroup;
            set
            {
                this.RaiseAndSetIfChanged(ref licenseGroup, value);
                Name = value?.Name;
                SourceLicenseGroupID = value?.LicenseGroupLicenseGroupID;
            }
        }

        public string? Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public Guid? SourceLicenseGroupID
        {
            get => sourceLicenseGroupID;
            set => this.RaiseAndSetIfChanged(ref sourceLicenseGroupID, value);
        }

        public int CausedValidationCounter
        {
            get => causedValidationCounter;
            private set => this.RaiseAndSetIfChanged(ref causedValidationCounter, value);
        }

        public ValidationReport<Field, FieldError> ValidationResults => validationResults.Value;

        public void CauseValidation()
        {
            CausedValidationCounter++;
        }

        internal void MarkAsInitialState()
        {
            initialStateEqualityToken = EqualityToken.Of(licenseGroup?.LicenseGroupID, name, sourceLicenseGroupID);
        }

        /// <summary>
        /// A group with licences of its own takes them from itself; a group of users and services
        /// takes them from a container.
        /// </summary>
        private static ValidationReport<Field, FieldError> Validate(LicenseGroupViewModel? group, string? name, Guid? source)
        {
            var errors = new Dictionary<Field, FieldError>
            {
                [Field.Name] = string.IsNullOrWhiteSpace(name) ? FieldError.Empty : name.Length > 100 ? FieldError.LongerThanMax : FieldError.None,
            };
            LicenseGroupStatus? status = group?.GetStatus();
            if (status == LicenseGroupStatus.ThisItself && source.HasValue)
            {
                errors[Field.Source] = FieldError.SourceMustBeItself;
            }
            else if (status == LicenseGroupStatus.Container && !source.HasValue)
            {
                errors[Field.Source] = FieldError.SourceMustBeContainer;
            }
            var invalid = errors.Where(e => e.Value != FieldError.None).Select(e => e.Key).ToImmutableHashSet();
            return new ValidationReport<Field, FieldError>(errors, invalid, EqualityToken.Of(group?.LicenseGroupID, name, source));
        }
    }

    /// <summary>
    /// A block-sharing tab: how the account's services pool blocks, and whether that differs from
    /// what was last applied.
    /// </summary>
    public abstract class ObvilinAccountBlockScopeViewModel : ReactiveObject, IActivatableViewModel
    {
        private BucketScope scope;
        private BucketScope initialScope;

        internal ObvilinAccountBlockScopeViewModel(EditedAccount account)
        {
            CurrentEditedObvilinAccount = account;
        }

        public ViewModelActivator Activator { get; } = new();

        internal EditedAccount CurrentEditedObvilinAccount { get; }

        protected BucketScope Scope
        {
            get => scope;
            set
            {
                this.RaiseAndSetIfChanged(ref scope, value);
                this.RaisePropertyChanged(nameof(HasUnsavedChangesFromInitialState));
            }
        }

        public bool HasUnsavedChangesFromInitialState => scope != initialScope;

        internal void MarkAsInitialState()
        {
            initialScope = scope;
            this.RaisePropertyChanged(nameof(HasUnsavedChangesFromInitialState));
        }
    }

    /// <summary>
    /// The distributed block tab.
    /// </summary>
    public sealed class ObvilinAccountDistributedBlockViewModel : ObvilinAccountBlockScopeViewModel
    {
        internal ObvilinAccountDistributedBlockViewModel(EditedAccount account) : base(account)
        {
        }

        public BucketScope DistributedBlocksBucketScope
        {
            get => Scope;
            set
            {
                Scope = value;
                this.RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// The shared block tab.
    /// </summary>
    public sealed class ObvilinAccountSharedBlockViewModel : ObvilinAccountBlockScopeViewModel
    {
        internal ObvilinAccountSharedBlockViewModel(EditedAccount account) : base(account)
        {
        }

        public BucketScope SharedBlocksBucketScope
        {
            get => Scope;
            set
            {
                Scope = value;
                this.RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// The IP lists tab. The directory's account model carries no IP lists, so there is nothing to
    /// show yet.
    /// </summary>
    public sealed class ObvilinAccountIPListsViewModel : ReactiveObject, IActivatableViewModel
    {
        public ViewModelActivator Activator { get; } = new();
    }

    /// <summary>
    /// The tag's nodes panel beside the tags list: the selected tag's connected services.
    /// </summary>
    public sealed class ObvilinAccountTagNodesViewModel : ReactiveObject, IActivatableViewModel
    {
        private TagViewModel? selectedTagViewModel;
        private IObservableCache<ServiceNode, Guid>? serviceNodes;
        private readonly ObservableAsPropertyHelper<IReadOnlyList<NodeNameEntry>> connectedServices;

        internal ObvilinAccountTagNodesViewModel(EditedAccount? account)
        {
            CurrentEditedObvilinAccount = account;
            connectedServices = this.WhenAnyValue(x => x.SelectedTagViewModel, x => x.SelectedTagViewModel!.ConnectedNodes, x => x.ServiceNodes)
                .Select(x => (IReadOnlyList<NodeNameEntry>)(x.Item2 ?? Array.Empty<Guid>())
                    .Select(id => new NodeNameEntry(id, x.Item3?.Lookup(id) is { HasValue: true } node ? node.Value.Name : id.ToString()))
                    .ToList())
                .ToProperty(this, x => x.ConnectedServices);
        }

        public ViewModelActivator Activator { get; } = new();

        internal EditedAccount? CurrentEditedObvilinAccount { get; }

        public TagViewModel? SelectedTagViewModel
        {
            get => selectedTagViewModel;
            set => this.RaiseAndSetIfChanged(ref selectedTagViewModel, value);
        }

        internal IObservableCache<ServiceNode, Guid>? ServiceNodes
        {
            get => serviceNodes;
            set => this.RaiseAndSetIfChanged(ref serviceNodes, value);
        }

        public IReadOnlyList<NodeNameEntry> ConnectedServices => connectedServices.Value;
    }

    /// <summary>
    /// The services a licence group or tag reaches, listed under a presence editor.
    /// </summary>
    public sealed class ShowAssociatedServicesViewModel : ReactiveObject, IActivatableViewModel
    {
        internal ShowAssociatedServicesViewModel(IReadOnlyList<NodeItems> associatedServiceInfos)
        {
            AssociatedServiceInfos = associatedServiceInfos;
        }

        public ViewModelActivator Activator { get; } = new();

        internal IReadOnlyList<NodeItems> AssociatedServiceInfos { get; }
    }
}
