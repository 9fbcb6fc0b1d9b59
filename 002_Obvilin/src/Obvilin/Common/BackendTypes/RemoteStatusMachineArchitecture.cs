/*
 * Machine architecture enum, serialized to JSON as its member name rather than its number.
 */
namespace Obvilin.Common.BackendTypes
{
	using Newtonsoft.Json;

	[Marker]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum RemoteStatusMachineArchitecture
	{
		X86,
		X64,
		ARM32,
		ARM64
	}
}
