/*
 * Maps a four-byte partial license group ID to a list, since several full GUIDs can share those
 * four bytes.
 */
using System;
using System.Reactive;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Obvilin.Console.Common
{
	internal interface IUdpAnnouncementReceiverLicenseGroupDelegate
	{
		IReadOnlyList<Guid> ResolveLicenseGroupIDs(Tuple<byte, byte, byte, byte> partialLicenseGroupID);
	}
}
