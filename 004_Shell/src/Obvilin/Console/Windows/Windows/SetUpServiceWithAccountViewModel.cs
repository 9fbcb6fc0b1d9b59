using ReactiveUI;
using System;
using System.Collections.Generic;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Windows;

/// <summary>
/// Normal sets the service up with the account; Confirm only asks to confirm the set-up.
/// </summary>
public enum SetUpMode
{
    Normal,
    Confirm,
}

/// <summary>
/// An account the set-up form offers; the form reads nothing of it yet.
/// </summary>
public sealed class AccountInfo
{
}

/// <summary>
/// The form that sets a service up with an account (an association key and whether it is kept): on
/// a service connection, or for a caller that takes the result (generating it for later).
/// Submitting hands the request to the window through SubmitInteraction.
/// </summary>
public sealed class SetUpServiceWithAccountViewModel : ReactiveObject
{
    bool _isSameAccount;

    public SetUpServiceWithAccountViewModel(IServiceConfigurationConnection serviceEndpoint, IReadOnlyList<AccountInfo> accounts, IReadOnlyList<ServiceInfo2> services, Guid? initialGroupId)
        : this(initialGroupId, false)
    {
    }

    /// <summary>
    /// Without a service connection the result goes to the caller, which generates it.
    /// </summary>
    public SetUpServiceWithAccountViewModel(IReadOnlyList<AccountInfo> accounts, IReadOnlyList<ServiceInfo2> services, Guid? initialGroupId)
        : this(initialGroupId, true)
    {
    }

    /// <summary>
    /// The account and service lists are for the form's choices, whose bindings are in no part:
    /// nothing reads them.
    /// </summary>
    SetUpServiceWithAccountViewModel(Guid? initialGroupId, bool isGenerate)
    {
        IsGenerate = isGenerate;
        // A group given at the start is the one the service is set up with now: the set-up changes it.
        IsChange = initialGroupId.HasValue;

        SubmitCommand = ReactiveCommand.CreateFromObservable<SetUpRequest, bool?>(request =>
        {
            IsSameAccount = request.GetIsSameAccount();
            return SubmitInteraction.Handle(request);
        });
    }

    public SetUpMode Mode { get; } = SetUpMode.Normal;

    public bool IsGenerate { get; }

    public bool IsChange { get; }

    /// <summary>
    /// The flag of the last submitted request.
    /// </summary>
    public bool IsSameAccount
    {
        get => _isSameAccount;
        private set => this.RaiseAndSetIfChanged(ref _isSameAccount, value);
    }

    public ReactiveCommand<SetUpRequest, bool?> SubmitCommand { get; }

    public Interaction<SetUpRequest, bool?> SubmitInteraction { get; } = new();

    /// <summary>
    /// The form's validated fields.
    /// </summary>
    public enum AccountKey
    {
    }

    public sealed class SetUpRequest
    {
        readonly string _accountName;
        readonly bool _isSameAccount;

        public SetUpRequest(string accountName, bool isSameAccount)
        {
            _accountName = accountName;
            _isSameAccount = isSameAccount;
        }

        public string GetAccountName() => _accountName;

        public bool GetIsSameAccount() => _isSameAccount;
    }
}
