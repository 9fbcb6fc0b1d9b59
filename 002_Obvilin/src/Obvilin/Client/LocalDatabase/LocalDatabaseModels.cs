/*
 * Plain record types for detector logs and rules, geographic IP overrides, global blacklist
 * entries, IPv4 events and partitioned key/value pairs. Each class keeps one private backing field
 * per value and exposes it through a get/set property that only reads or writes that field, with
 * no conversion or validation. No class refers to another, and there is no shared or static state.
 * Every class has an empty parameterless constructor, so an instance starts with default values
 * and is filled by setting properties in any order.
 */
namespace Obvilin.Client.LocalDatabase
{
	using System;

	#region DetectorRule, DetectorLog
	/// <summary>
	/// One logged event with its domain, account, source address, time, outcome flag, logon type
	/// number, connector name and type text, each stored exactly as the caller supplies it.
	/// </summary>
	public class DetectorLog
	{
		/// <summary>
		/// The constructor assigns nothing, so this stays Guid.Empty until DetectorLogID is set,
		/// and two fresh instances carry the same ID.
		/// </summary>
		private Guid detectorLogID;
		private String domain;
		private String account;
		private String fromIPAddress;
		/// <summary>
		/// Defaults to DateTime.MinValue; the setter keeps whatever DateTime.Kind the caller passes
		/// and does not convert to UTC or local time.
		/// </summary>
		private DateTime logTime;
		private Boolean success;
		/// <summary>
		/// Held as a raw Int32 with no mapping to named values here, so 0, negatives or any other
		/// number are accepted unchanged.
		/// </summary>
		private Int32 winlogonLogonType;
		private String smtpConnector;
		/// <summary>
		/// Free text. DetectorRule has a field of the same name, but neither class refers to the
		/// other.
		/// </summary>
		private String detectorType;
		public DetectorLog()
		{
		}

		public Guid DetectorLogID
		{
			get
			{
				return this.detectorLogID;
			}
			set
			{
				this.detectorLogID = value;
			}
		}

		public String Domain
		{
			get
			{
				return this.domain;
			}
			set
			{
				this.domain = value;
			}
		}

		public String Account
		{
			get
			{
				return this.account;
			}
			set
			{
				this.account = value;
			}
		}

		public String FromIPAddress
		{
			get
			{
				return this.fromIPAddress;
			}
			set
			{
				this.fromIPAddress = value;
			}
		}

		public DateTime LogTime
		{
			get
			{
				return this.logTime;
			}
			set
			{
				this.logTime = value;
			}
		}

		public Boolean Success
		{
			get
			{
				return this.success;
			}
			set
			{
				this.success = value;
			}
		}

		public Int32 WinlogonLogonType
		{
			get
			{
				return this.winlogonLogonType;
			}
			set
			{
				this.winlogonLogonType = value;
			}
		}

		public String SMTPConnector
		{
			get
			{
				return this.smtpConnector;
			}
			set
			{
				this.smtpConnector = value;
			}
		}

		public String DetectorType
		{
			get
			{
				return this.detectorType;
			}
			set
			{
				this.detectorType = value;
			}
		}
	}

	/// <summary>
	/// A rule's settings held as plain values; the class evaluates nothing itself.
	/// </summary>
	public class DetectorRule
	{
		private Guid detectorRuleID;
		private String detectorType;
		private String ruleName;
		private Boolean enabled;
		/// <summary>
		/// The three Int32 settings that follow are stored as given: the setters do not check that
		/// minute or occurrence counts are positive, so 0 or negative values pass through.
		/// </summary>
		private Int32 lockoutDurationMinutes;
		private Int32 triggerDurationMinutes;
		private Int32 triggerOccurrences;
		/// <summary>
		/// Only a number is kept here; no sorting or comparison by priority happens in this class.
		/// </summary>
		private Int32 priority;
		/// <summary>
		/// Free-form text that this class neither parses nor checks.
		/// </summary>
		private String scopeInfo;
		public DetectorRule()
		{
		}

		public Guid DetectorRuleID
		{
			get
			{
				return this.detectorRuleID;
			}
			set
			{
				this.detectorRuleID = value;
			}
		}

		public String DetectorType
		{
			get
			{
				return this.detectorType;
			}
			set
			{
				this.detectorType = value;
			}
		}

		public String RuleName
		{
			get
			{
				return this.ruleName;
			}
			set
			{
				this.ruleName = value;
			}
		}

		public Boolean Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		public Int32 LockoutDurationMinutes
		{
			get
			{
				return this.lockoutDurationMinutes;
			}
			set
			{
				this.lockoutDurationMinutes = value;
			}
		}

		public Int32 TriggerDurationMinutes
		{
			get
			{
				return this.triggerDurationMinutes;
			}
			set
			{
				this.triggerDurationMinutes = value;
			}
		}

		public Int32 TriggerOccurrences
		{
			get
			{
				return this.triggerOccurrences;
			}
			set
			{
				this.triggerOccurrences = value;
			}
		}

		public Int32 Priority
		{
			get
			{
				return this.priority;
			}
			set
			{
				this.priority = value;
			}
		}

		public String ScopeInfo
		{
			get
			{
				return this.scopeInfo;
			}
			set
			{
				this.scopeInfo = value;
			}
		}
	}
	#endregion

	#region GeoIP
	/// <summary>
	/// One address range mapped to a country code and description.
	/// </summary>
	public class GeoIPDataOverride
	{
		private Guid geoIPDataOverrideID;
		private String startIPAddress;
		private String endIPAddress;
		private String countryCode;
		private String description;
		public GeoIPDataOverride()
		{
		}

		public Guid GeoIPDataOverrideID
		{
			get
			{
				return this.geoIPDataOverrideID;
			}
			set
			{
				this.geoIPDataOverrideID = value;
			}
		}

		public String StartIPAddress
		{
			get
			{
				return this.startIPAddress;
			}
			set
			{
				this.startIPAddress = value;
			}
		}

		public String EndIPAddress
		{
			get
			{
				return this.endIPAddress;
			}
			set
			{
				this.endIPAddress = value;
			}
		}

		public String CountryCode
		{
			get
			{
				return this.countryCode;
			}
			set
			{
				this.countryCode = value;
			}
		}

		public String Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}
	}
	#endregion

	#region GlobalBlacklist
	/// <summary>
	/// One blacklisted address with its tallies, score, enabled flag, lookup results and time.
	/// </summary>
	public class GlobalBlacklistIPAddress
	{
		private Guid globalBlacklistIPAddressID;
		private String ipAddress;
		/// <summary>
		/// The four Int32 tallies that follow default to 0 and are overwritten by each set; nothing
		/// here increments them.
		/// </summary>
		private Int32 customerCount;
		private Int32 computerCount;
		private Int32 blockCount;
		private Int32 score;
		private Boolean enabled;
		private String resolvedHostname;
		private String geographicRegionDescription;
		private String geographicRegionCode;
		/// <summary>
		/// Defaults to DateTime.MinValue; the DateTime.Kind passed in is kept as is.
		/// </summary>
		private DateTime timestamp;
		public GlobalBlacklistIPAddress()
		{
		}

		public Guid GlobalBlacklistIPAddressID
		{
			get
			{
				return this.globalBlacklistIPAddressID;
			}
			set
			{
				this.globalBlacklistIPAddressID = value;
			}
		}

		public String IPAddress
		{
			get
			{
				return this.ipAddress;
			}
			set
			{
				this.ipAddress = value;
			}
		}

		public Int32 CustomerCount
		{
			get
			{
				return this.customerCount;
			}
			set
			{
				this.customerCount = value;
			}
		}

		public Int32 ComputerCount
		{
			get
			{
				return this.computerCount;
			}
			set
			{
				this.computerCount = value;
			}
		}

		public Int32 BlockCount
		{
			get
			{
				return this.blockCount;
			}
			set
			{
				this.blockCount = value;
			}
		}

		public Int32 Score
		{
			get
			{
				return this.score;
			}
			set
			{
				this.score = value;
			}
		}

		public Boolean Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		public String ResolvedHostname
		{
			get
			{
				return this.resolvedHostname;
			}
			set
			{
				this.resolvedHostname = value;
			}
		}

		public String GeographicRegionDescription
		{
			get
			{
				return this.geographicRegionDescription;
			}
			set
			{
				this.geographicRegionDescription = value;
			}
		}

		public String GeographicRegionCode
		{
			get
			{
				return this.geographicRegionCode;
			}
			set
			{
				this.geographicRegionCode = value;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return this.timestamp;
			}
			set
			{
				this.timestamp = value;
			}
		}
	}
	#endregion

	#region FirewallSystem
	/// <summary>
	/// One IPv4 event with its time, numeric address, country, type text and origin text.
	/// </summary>
	public class IPEvent4
	{
		private Guid ipEvent4ID;
		/// <summary>
		/// The name implies UTC, but the setter neither checks nor converts DateTime.Kind.
		/// </summary>
		private DateTime utcDate;
		/// <summary>
		/// Unlike the string address fields in the other classes, the address here is an Int64; no
		/// conversion to or from text happens in this class.
		/// </summary>
		private Int64 ip;
		private String countryCode;
		private String type;
		private String eventOrigin;
		public IPEvent4()
		{
		}

		public Guid IPEvent4ID
		{
			get
			{
				return this.ipEvent4ID;
			}
			set
			{
				this.ipEvent4ID = value;
			}
		}

		public DateTime UTCDate
		{
			get
			{
				return this.utcDate;
			}
			set
			{
				this.utcDate = value;
			}
		}

		public Int64 IP
		{
			get
			{
				return this.ip;
			}
			set
			{
				this.ip = value;
			}
		}

		public String CountryCode
		{
			get
			{
				return this.countryCode;
			}
			set
			{
				this.countryCode = value;
			}
		}

		public String Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		public String EventOrigin
		{
			get
			{
				return this.eventOrigin;
			}
			set
			{
				this.eventOrigin = value;
			}
		}
	}

	#endregion

	#region LargeKeyValueStorage
	/// <summary>
	/// A text value stored under a partition and key.
	/// </summary>
	public class LargeKeyValueStorage
	{
		private Guid largeKeyValueStorageID;
		/// <summary>
		/// No uniqueness of partition and key pairs is enforced in this class.
		/// </summary>
		private String partition;
		private String key;
		/// <summary>
		/// This field shares its name with the setter's implicit parameter, which is why the Value
		/// setter must write through `this.`.
		/// </summary>
		private String value;
		public LargeKeyValueStorage()
		{
		}

		public Guid LargeKeyValueStorageID
		{
			get
			{
				return this.largeKeyValueStorageID;
			}
			set
			{
				this.largeKeyValueStorageID = value;
			}
		}

		public String Partition
		{
			get
			{
				return this.partition;
			}
			set
			{
				this.partition = value;
			}
		}

		public String Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}

		public String Value
		{
			get
			{
				return this.value;
			}
			set
			{
				// Without `this.`, bare `value` means the setter parameter on both sides, so the
				// parameter would be assigned to itself and the field would stay null.
				this.value = value;
			}
		}
	}
	#endregion
}
