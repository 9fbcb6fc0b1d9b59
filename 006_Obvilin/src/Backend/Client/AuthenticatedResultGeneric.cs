/*
 * Declares enums naming the possible results of directory and account operations: login, account
 * creation, two-factor changes, e-mail validation, authentication ticket renewal, license checks,
 * license group deletion and node pairing.
 */
namespace Obvilin.Backend.Client
{
	/// <summary>
	/// Backed by a byte. NotValidResponse is the first member, so it has value 0, and a
	/// default-initialized value reads as NotValidResponse rather than Successful.
	/// </summary>
	internal enum AuthenticatedResultOutcome : byte
	{
		NotValidResponse,
		Failure,
		Successful
	}

	public enum DirectoryAccountConsoleLogoutOutcome
	{
		Success,
		ErrorAuthFailed
	}

	public enum DirectoryAccountCreateOutcome
	{
		Success,
		ErrorParameterLength,
		ErrorEmailConflict,
		ErrorEmailValidation,
		ErrorPasswordStrength
	}

	public enum DirectoryAccountDisable2FAOutcome
	{
		Success,
		ErrorTwoFactorNotAlreadyEnabled,
		ErrorTwoFactorAuthFailed,
		ErrorAuthFailure
	}

	public enum DirectoryAccountEnable2FAOutcome
	{
		Success,
		ErrorTwoFactorAlreadyEnabled,
		ErrorTwoFactorAuthFailed,
		ErrorAuthFailure
	}

	public enum DirectoryAccountLoginOutcome
	{
		Success,
		ErrorNeedsAccountDiscriminant,
		ErrorTwoFactorAuthRequired,
		ErrorAuthFailure,
		ErrorAccountNotActivated
	}

	public enum DirectoryAccountReauthenticate2FAOutcome
	{
		Success,
		ErrorTwoFactorAuthFailed,
		ErrorAuthFailure
	}

	public enum DirectoryAccountRenewAuthenticationTicketOutcome
	{
		Success,
		ErrorAuthFailure
	}

	public enum DirectoryAccountValidateEmailOutcome
	{
		Success,
		ErrorAlreadyValidated,
		ErrorIncorrectCode
	}

	public enum DirectoryCheckNodeLicenseKind
	{
		LicenseMissing,
		CurrentTrial,
		LicenseValid
	}

	public enum DirectoryLicenseGroupDeleteFault
	{
		CouldNotVerifyCurrentOrFutureLicensesExist,
		CurrentOrFutureLicensesExist,
		AssociatedNodesExist,
		AssociatedPermissionsExist,
		LicenseGroupsUsingLicenseSourceExist,
		IsV3LicenseGroup
	}

	public enum DirectoryLicenseGroupMode
	{
		Full,
		LicenseContainer,
		UsersAndServices
	}

	/// <summary>
	/// Failure is member 0, so default(DirectoryPairNodeAccountOutcome) is Failure, not Success.
	/// </summary>
	public enum DirectoryPairNodeAccountOutcome
	{
		Failure,
		FailureAccountWideNameConflict,
		Success
	}
}
