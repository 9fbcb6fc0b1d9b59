/*
 * Byte-backed relay node kinds and platform IDs; Service and Windows are 0.
 */
using System;
using System.Security.Cryptography;

using MessagePack;

namespace Obvilin.RelayCommunicationCommon
{
	public enum RelayNodeType : byte
	{
		Service,
		Console
	}

	public enum RelayPlatformID : byte
	{
		Windows,
		Linux,
		iOS,
		Android,
		Web
	}
}
