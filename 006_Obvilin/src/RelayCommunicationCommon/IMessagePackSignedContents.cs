using Newtonsoft.Json;

namespace Obvilin.RelayCommunicationCommon
{
	public interface IMessagePackSignedContents<TSigned> where TSigned : ISignedDataModel
	{
		//This is JUST the signed contents. You're going to need to parse them separately.

		/// <summary>
		/// Returns the data that was actually signed by the signature. This will exactly match the input to the signing.
		/// </summary>
		byte[] SignedData { get; }

		/// <summary>
		/// Returns what you need separately to reliably check the signature, which is not a fixed size
		/// </summary>
		byte[] Signature { get; }
	}
}
