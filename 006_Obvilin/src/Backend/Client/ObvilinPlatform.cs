/*
 * Byte-backed platform and CPU architecture enums; Unknown is the platform default.
 */
namespace Obvilin.Backend.Client
{
	public enum ObvilinPlatformArchitecture : byte
	{
		X86,
		X64,
		Arm,
		Arm64
	}

	public enum ObvilinPlatformType : byte
	{
		Unknown,
		Windows,
		Linux,
		iOS,
		Android,
		Web,
		MacOS
	}
}
