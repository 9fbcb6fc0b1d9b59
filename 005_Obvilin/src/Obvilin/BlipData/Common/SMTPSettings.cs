/*
 * Immutable mail server settings that hold the password only as salt and encrypted byte arrays.
 * Equality compares those arrays by content rather than by reference. Unlike the keyed types
 * beside it, this type exposes no key. CreateBlankSlate gives an instance with every field null.
 */
using System;

namespace Obvilin.BlipData.Common
{
	public class SMTPSettings : ShapeBase, IEquatable<SMTPSettings>
	{
		public SMTPSettings(
			string host,
			long? port,
			string tLSMode,
			string username,
			byte[] passwordSalt,
			byte[] passwordEncrypted,
			string sendFrom,
			Guid? changeID)
		{
			Host = host;
			Port = port;
			TLSMode = tLSMode;
			Username = username;
			PasswordSalt = passwordSalt;
			PasswordEncrypted = passwordEncrypted;
			SendFrom = sendFrom;
			ChangeID = changeID;
		}

		public string Host { get; }
		public long? Port { get; }
		public string TLSMode { get; }
		public string Username { get; }
		public byte[] PasswordSalt { get; }
		public byte[] PasswordEncrypted { get; }
		public string SendFrom { get; }
		public Guid? ChangeID { get; }
		internal static string ShapeName => "SMTPSettings";

		/// <summary>
		/// Yields the property names in the same order as the constructor parameters.
		/// </summary>
		internal static System.Collections.Generic.IEnumerable<string> EnumerateSubItems()
		{
			yield return "Host";
			yield return "Port";
			yield return "TLSMode";
			yield return "Username";
			yield return "PasswordSalt";
			yield return "PasswordEncrypted";
			yield return "SendFrom";
			yield return "ChangeID";
			yield break;
		}

		public override bool Equals(object obj) =>
			(obj is SMTPSettings) && Equals((SMTPSettings)obj);

		public static bool operator ==(SMTPSettings a, SMTPSettings b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			// This check is reached only when a is non-null, so it returns false.
			if (ReferenceEquals(b, null))
				return ReferenceEquals(a, null);

			return a.Equals(b);
		}

		public static bool operator !=(SMTPSettings a, SMTPSettings b) =>
			!(a == b);

		/// <summary>
		/// Strings compare with ordinal, case-sensitive ==, so the hosts "Mail" and "mail" differ.
		/// Nullable Port and ChangeID are equal when both are null.
		/// </summary>
		public bool Equals(SMTPSettings other) =>
			Host == other.Host &&
			Port == other.Port &&
			TLSMode == other.TLSMode &&
			Username == other.Username &&
			BytesEqual(PasswordSalt, other.PasswordSalt) &&
			BytesEqual(PasswordEncrypted, other.PasswordEncrypted) &&
			SendFrom == other.SendFrom &&
			ChangeID == other.ChangeID;

		/// <summary>
		/// The same reference, including both null, gives true, and exactly one null gives false.
		/// Otherwise SequenceEqual checks the length and each byte, so two separate {1,2} arrays
		/// are equal, while null and an empty array are not.
		/// </summary>
		private static bool BytesEqual(byte[] a, byte[] b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (a == null || b == null)
				return false;
			return System.Linq.Enumerable.SequenceEqual(a, b);
		}

		/// <summary>
		/// Every field is null, so this instance equals any other blank slate under Equals.
		/// </summary>
		public static SMTPSettings CreateBlankSlate() =>
			new SMTPSettings(
				host: null,
				port: null,
				tLSMode: null,
				username: null,
				passwordSalt: null,
				passwordEncrypted: null,
				sendFrom: null,
				changeID: null);
	}
}
