/*
 * Defines asynchronous calls that register an account and validate its e-mail, each mapping one
 * request model to a response model.
 */
using System.Threading.Tasks;

namespace Obvilin.Backend.Client
{
	internal interface IObvilinAccountService
	{
		Task<DirectoryAccountCreateResponseModel> RegisterAccount(DirectoryAccountCreateRequestModel request);
		Task<DirectoryAccountValidateEmailResponseModel> ValidateAccountEmail(DirectoryAccountValidateEmailRequestModel request);
	}
}
