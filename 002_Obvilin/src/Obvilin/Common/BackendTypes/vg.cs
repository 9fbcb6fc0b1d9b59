/*
 * Versioned backend status enums for address type, account creation, account and license status,
 * plain outcomes and email delivery diagnosis.
 */
namespace Obvilin.Common.BackendTypes
{
	[Marker]
	public enum IPAddressType_v1
	{
		IPv4,
		IPv6
	}

	[Marker]
	public enum AccountCreationStatus_v1
	{
		/// <summary>
		/// Fail is 0, so a default value reads as failure.
		/// </summary>
		Fail,
		EmailAlreadyExists,
		Success,
		ResellerDoesNotExistOrInactive,
		ComputerIdentifierAccountLimit,
		PromotionCodeInvalid
	}

	[Marker]
	public enum AccountStatus_v1
	{
		NoValidAccount,
		AccountIsOK,
		AccountBlocked
	}

	[Marker]
	public enum LicenseStatus_v1
	{
		NoValidLicense,
		LicenseGracePeriod,
		LicenseIsOK,
		LicenseComputerIsBlocked
	}

	[Marker]
	public enum PlainStatus
	{
		Fail,
		Success
	}

	[Marker]
	public enum EmailDeliveryProblemsReportProbableDiagnosis_v1
	{
		None,
		DomainNameDoesNotExist
	}

}
