/*
 * Models a failed SMTP logon as an observation that can be built from a live failure event or
 * rebuilt from archived data. WriteData stores the same keys that the reading constructor reads
 * back, so an observation survives a write-then-read round trip. The creation time is kept as text
 * in one format, resolved from the same key for both writing and parsing. The type never reports a
 * user name or a success, and ToArchiveData hands the instance to a shared helper for storage.
 */
using System;
using System.Globalization;
using System.Net;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
	/// <summary>
	/// Represents a failed SMTP Exchange logon.
	/// </summary>
	[Serializable]
	[global::MetadataTag (SMTPExchangeObservationType)]
	internal sealed class SMTPExchangeObservation : IObservation
	{
		internal const string SMTPExchangeObservationType = "SMTPExchangeObservation";

		private readonly long _id;
		private readonly DateTime _timeCreated;
		private readonly string _smtpConnector;
		private readonly IPAddress _ipAddress;
		private readonly string _thumbprint;

		public SMTPExchangeObservation (ArchiveData a) : this (a.DataReading)
		{

		}

		public SMTPExchangeObservation (SMTPFailureEvent2008 a)
		{
			_id = a.ID;
			_timeCreated = a.TimeCreated;
			_smtpConnector = a.SMTPConnector;
			_ipAddress = IPInterning.TryParse (a.IPAddress);
			// The thumbprint joins a fixed prefix, the ID, the formatted time and the raw IP text
			// as given, so two thumbprints match only when all of these agree.
			_thumbprint = global::StringResolver.GetString(2036208949) + _id + _timeCreated.ToString(global::StringResolver.GetString(2036258816)) + a.IPAddress;
		}

		private SMTPExchangeObservation(IObservationDataReading a)
		{
			long? longNullable = a.ReadLong (global::StringResolver.GetString(2036208958));
			// A null read from the store yields an ID of 0.
			_id = longNullable.GetValueOrDefault ();

			DateTime result;
			// If the stored text does not parse with the exact format, _timeCreated keeps its
			// default value, DateTime.MinValue; on success the value is marked as local time.
			if (DateTime.TryParseExact(a.ReadString(global::StringResolver.GetString(2036208961)), global::StringResolver.GetString(2036258816), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
				_timeCreated = result;

			_smtpConnector = a.ReadString (global::StringResolver.GetString(2036208979));

			IPAddress ipAddress = a.ReadIPAddress ();
			_ipAddress = ipAddress;

			string str = a.ReadString (global::StringResolver.GetString(2036209007));
			_thumbprint = str;

		}

		public string GetThumbprint()
		{
			return _thumbprint;
		}

		string IObservation.UserName
		{
			get
			{
				return null;
			}
		}

		public string ObservationType
		{
			get
			{
				return global::StringResolver.GetString(2036216786);
			}
		}

		public void WriteData (IObservationDataWriting a)
		{
			// LocalTimestamp returns _timeCreated, so the header carries the creation time
			// converted to UTC.
			a.WriteTypeAndUTCTimestamp(ObservationType, LocalTimestamp.ToUniversalTime());

			a.WriteLong(global::StringResolver.GetString(2036208958), _id);

			a.WriteString(global::StringResolver.GetString(2036208961), _timeCreated.ToString(global::StringResolver.GetString(2036258816)));

			if (_smtpConnector != null)
				a.WriteString(global::StringResolver.GetString(2036208979), _smtpConnector);

			a.WriteIPAddress (_ipAddress);

			a.WriteString(global::StringResolver.GetString(2036209007), _thumbprint);
		}

		public long GetId()
		{
			return _id;
		}

		public DateTime GetTimeCreated()
		{
			return _timeCreated;
		}

		public string GetSmtpConnector()
		{
			return _smtpConnector;
		}

		public IPAddress GetIPAddress()
		{
			return _ipAddress;
		}

		public IPAddress SourceIPAddress
		{
			get
			{
				return _ipAddress;
			}
		}

		public DateTime LocalTimestamp
		{
			get
			{
				return _timeCreated;
			}
		}

		public bool IsSuccess
		{
			get
			{
				return false;
			}
		}

		public ArchiveData ToArchiveData()
		{
			return (ArchiveDataExtensions.GetArchiveDataFromObservation(this));
		}
	}
}
