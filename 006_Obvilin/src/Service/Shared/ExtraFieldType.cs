/*
 * Byte-backed value types that an extra field can hold.
 */
using System;
using System.Xml.Serialization;

namespace Obvilin.Service.Shared
{
	public enum ExtraFieldType : byte
	{
		String,
		Long,
		TimestampUTC,
		Boolean
	}
}
