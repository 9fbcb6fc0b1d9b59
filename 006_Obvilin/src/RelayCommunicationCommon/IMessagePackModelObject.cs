namespace Obvilin.RelayCommunicationCommon
{
	/// <summary>
	/// Marks a MessagePack model exchanged with the backend.
	/// </summary>
	public interface IMessagePackModelObject
	{
	}
}
