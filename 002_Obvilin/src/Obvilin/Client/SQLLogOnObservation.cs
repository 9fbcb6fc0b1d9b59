/*
 * Models an SQL Server logon attempt, successful or failed, as an observation built from a live
 * event or restored from stored data. The reading constructor and WriteData use matching keys,
 * with the creation time held as text in one shared format, so stored observations can be rebuilt.
 * The username, IP address and success flag go through dedicated reader and writer calls instead
 * of keyed strings. Only the reading path restores a port string.
 */
using System;
using System.Globalization;
using System.Net;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
	/// <summary>
	/// Represents an SQL Server logon (success or failure).
	/// </summary>
	[Serializable]
	[global::MetadataTag (SqllogonObservationType)]
	internal sealed class SQLLogonObservation : IObservation
	{
		internal const string SqllogonObservationType = "SqllogonObservation";

		private readonly long _id;
		private readonly DateTime _timeCreated;
		private readonly string _targetUserName;
		private readonly IPAddress _ipAddress;
		private readonly string _ipPort;
		private readonly bool _isSuccess;
		private readonly string _thumbprint;


		/// <summary>
		/// Creates the observation by deserializing it from the specified data reader.
		/// </summary>
		public SQLLogonObservation (IObservationDataReading a)
		{
			long? longNullable = a.ReadLong (global::StringResolver.GetString(2036208958));
			_id = longNullable.GetValueOrDefault ();
			DateTime result;

			// When the stored time fails exact parsing, _timeCreated stays DateTime.MinValue and
			// no exception is raised.
			if (DateTime.TryParseExact(a.ReadString(global::StringResolver.GetString(2036208961)), global::StringResolver.GetString(2036258816), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
				_timeCreated = result;

			_targetUserName = a.ReadUsername ();
			IPAddress ipAddress = a.ReadIPAddress ();
			_ipAddress = ipAddress;
			bool isSuccess = a.ReadIsSuccess ();
			_isSuccess = isSuccess;
			string str = a.ReadString (global::StringResolver.GetString(2036209007));
			_thumbprint = str;
			string str1 = a.ReadString (global::StringResolver.GetString(2036214560));
			_ipPort = str1;
		}

		public SQLLogonObservation (ArchiveData a) : this (a.DataReading)
		{
		}

		public SQLLogonObservation (ISQLFailureEvent a)
		{
			_id = a.ID;
			// Only IDs 18453 and 18454 count as success; every other ID is recorded as a failure.
			_isSuccess = (_id == 18453L || _id == 18454L);
			_timeCreated = a.TimeCreated;
			// Lower-casing and trimming make names that differ only in case or surrounding spaces
			// map to one value.
			_targetUserName = a.TargetUserName.ToLowerInvariant().Trim();
			_ipAddress = IPInterning.TryParse (a.IPAddress);
			// The thumbprint joins the source version, ID, formatted time and unparsed IP text;
			// this constructor never sets _ipPort, so it stays null.
			_thumbprint = a.EventSourceVersion + _id.ToString() + _timeCreated.ToString(global::StringResolver.GetString(2036258816)) + a.IPAddress;
		}

		public override string ToString()
		{
			// Shows a success or failure label, the address or a placeholder when it is null, and
			// the formatted time.
			return string.Format(global::StringResolver.GetString(2036209022), (_isSuccess ? global::StringResolver.GetString(2036260763) : global::StringResolver.GetString(2036209055)),
				(_ipAddress != null ? _ipAddress.ToString() : global::StringResolver.GetString(2036209069)), _timeCreated.ToString(global::StringResolver.GetString(2036258816)));
		}

		public string GetThumbprint()
		{
			return _thumbprint;
		}

		string IObservation.UserName
		{
			get
			{
				return _targetUserName;
			}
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
				return _isSuccess;
			}
		}

		public ArchiveData ToArchiveData ()
		{
			return (ArchiveDataExtensions.GetArchiveDataFromObservation (this));

		}

		public string ObservationType
		{
			get
			{
				return global::StringResolver.GetString(2036216816);
			}
		}

		public void WriteData (IObservationDataWriting a)
		{
			// The header time is _timeCreated converted to UTC.
			a.WriteTypeAndUTCTimestamp(global::StringResolver.GetString(2036216816), _timeCreated.ToUniversalTime());

			a.WriteLong(global::StringResolver.GetString(2036208958), _id);

			a.WriteString(global::StringResolver.GetString(2036208961), _timeCreated.ToString(global::StringResolver.GetString(2036258816)));

			// A null username or address is not written; the port and thumbprint strings are
			// written even when null.
			if (_targetUserName != null)
				a.WriteUsername(_targetUserName);

			if (_ipAddress != null)
				a.WriteIPAddress(_ipAddress);

			a.WriteString(global::StringResolver.GetString(2036214560), _ipPort);

			a.WriteIsSuccess (_isSuccess);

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

		public string GetTargetUserName()
		{
			return _targetUserName;
		}

		public IPAddress GetIPAddress()
		{
			return _ipAddress;
		}
	}
}
