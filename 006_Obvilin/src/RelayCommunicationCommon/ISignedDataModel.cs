namespace Obvilin.RelayCommunicationCommon
{
	/// <summary>
	/// Marks a MessagePack model whose serialized bytes are signed and carried as SignedData.
	/// </summary>
	public interface ISignedDataModel
	{
	}
}
