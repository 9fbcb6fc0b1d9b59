/*
 * Holds mail server settings as an immutable value, with the password held only as two byte arrays
 * and a nullable ChangeID alongside the connection fields. Equality compares every field, the
 * arrays by content, so a difference in any setting, including ChangeID alone, makes two instances
 * unequal. A factory builds an instance with every field null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.Common
{
	public class SMTPSettings : Service.Shared.IBlipDataShape, IEquatable<SMTPSettings>
	{
		public string Host { get; }
		/// <summary>
		/// Nullable with no range check; a blank slate leaves it null rather than any default port
		/// number.
		/// </summary>
		public long? Port { get; }
		public string TLSMode { get; }
		public string Username { get; }
		public byte[] PasswordSalt { get; }
		public byte[] PasswordEncrypted { get; }
		public string SendFrom { get; }
		public Guid? ChangeID { get; }

		internal static string ShapeName => "SMTPSettings";
		internal static IEnumerable<string> EnumerateSubItems()
		{
			yield return nameof(Host);
			yield return nameof(Port);
			yield return nameof(TLSMode);
			yield return nameof(Username);
			yield return nameof(PasswordSalt);
			yield return nameof(PasswordEncrypted);
			yield return nameof(SendFrom);
			yield return nameof(ChangeID);
		}
		public override bool Equals(object obj) => obj is SMTPSettings item && this.Equals(item);
		public static bool operator ==(SMTPSettings a, SMTPSettings b) => (a is null) ? (b is null) : a.Equals(b);
		public static bool operator !=(SMTPSettings a, SMTPSettings b) => !(a == b);
		/// <summary>
		/// StructuralEqualityComparer walks both arrays element by element; a null array equals
		/// only another null array, and an empty array is not null.
		/// </summary>
		public bool Equals(SMTPSettings other) =>
			!(other is null) &&
			this.Host == other.Host &&
			this.Port == other.Port &&
			this.TLSMode == other.TLSMode &&
			this.Username == other.Username &&
			System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.PasswordSalt, other.PasswordSalt) &&
			System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.PasswordEncrypted, other.PasswordEncrypted) &&
			this.SendFrom == other.SendFrom &&
			this.ChangeID == other.ChangeID;
		/// <summary>
		/// default for long? and Guid? is null, so every field of the blank slate is null.
		/// </summary>
		public static SMTPSettings CreateBlankSlate() =>
			new SMTPSettings(host: null, port: default, tLSMode: null, username: null, passwordSalt: null, passwordEncrypted: null, sendFrom: null, changeID: default);
		/// <summary>
		/// Arrays are stored as the passed references without copying.
		/// </summary>
		public SMTPSettings(string host, long? port, string tLSMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom, Guid? changeID)
		{
			this.Host = host;
			this.Port = port;
			this.TLSMode = tLSMode;
			this.Username = username;
			this.PasswordSalt = passwordSalt;
			this.PasswordEncrypted = passwordEncrypted;
			this.SendFrom = sendFrom;
			this.ChangeID = changeID;
		}
	}
}
