namespace Obvilin.RelayCommunicationCommon
{
	/// <summary>
	/// Conventions shared by the relay and announcement models.
	/// </summary>
	public static class Conventions
	{
	}
}
