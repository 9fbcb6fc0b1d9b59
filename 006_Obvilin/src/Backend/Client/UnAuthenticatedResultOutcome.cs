/*
 * Has the same three members in the same order as AuthenticatedResultOutcome; its default value is
 * NotValidResponse.
 */
namespace Obvilin.Backend.Client
{
	internal enum UnAuthenticatedResultOutcome : byte
	{
		NotValidResponse,
		Failure,
		Successful
	}
}
