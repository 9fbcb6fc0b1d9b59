namespace Obvilin.Common
{
	/// <summary>
	/// Base of the plain backend replies in this namespace; the replies add their own fields.
	/// </summary>
	public class PlainResult_v1
	{
	}
}
