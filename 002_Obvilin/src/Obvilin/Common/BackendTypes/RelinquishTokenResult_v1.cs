/*
 * Result of relinquishing a token; it adds no members to its plain base result.
 */
namespace Obvilin.Common.BackendTypes
{
	public class RelinquishTokenResult_v1 : PlainResult_v1
	{
		public RelinquishTokenResult_v1() { }
	}
}
