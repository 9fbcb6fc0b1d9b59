/*
 * Relay copy of the machine architecture enum, serialized by MessagePack using member names rather
 * than numbers.
 */
namespace Obvilin.RemoteStatus.Common.Communication
{
	using Newtonsoft.Json;

	[RelayEnum]
	[global::MsgPack.Serialization.MessagePackEnum(SerializationMethod = global::MsgPack.Serialization.EnumSerializationMethod.ByName)]
	public enum RemoteStatusRelayMachineArchitecture
	{
		X86,
		X64,
		ARM32,
		ARM64
	}
}
