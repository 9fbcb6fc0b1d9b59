/*
 * Holds one Windows logon attempt as an immutable observation: user, domain, status codes, logon
 * type, workstation, source address and port, and a success flag. Constructors fill it from an
 * archived data reading, from a plain timestamp and address, or from newer- or older-format audit
 * event records. WriteData stores the fields under the same names that the reading constructor
 * reads back, so archiving and restoring keeps them. The thumbprint is built once at construction
 * and afterwards only copied.
 */
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using System;
using System.Net;

namespace Obvilin.Client
{
    [Serializable]
    [MetadataTag(WinlogonObservationType)]
    internal sealed class WinlogonObservation : IObservation
    {
        /// <summary>
        /// The same constant serves as the metadata tag, the ObservationType value and the type
        /// written by WriteData, so stored records match the tag.
        /// </summary>
        internal const string WinlogonObservationType = "WinlogonObservation";
        readonly long _id;
        readonly DateTime _timeCreated;
        readonly string _targetUserName;
        readonly string _targetDomainName;
        readonly int? _status;
        readonly int? _subStatus;
        readonly int _logonType;
        readonly string _workstationName;
        readonly IPAddress _ipAddress;
        readonly string _ipPort;
        readonly bool _isSuccess;
        readonly string _thumbprint;


        /// <summary>
        /// Leaves every field at its default: null strings and address, zero id and logon type, and
        /// a false success flag.
        /// </summary>
        public WinlogonObservation()
        {

        }

        /// <summary>
        /// Missing values fall back to defaults: id 0, logon type 0, and null status and
        /// sub-status; an unparsable creation time leaves the default DateTime.
        /// </summary>
        public WinlogonObservation(IObservationDataReading dataReading)
        {
            _id = dataReading.ReadLong(xNamesOfArchiveableIValueFields.IdName).GetValueOrDefault();
            // Parsed with the invariant culture and the same format WriteData uses, and taken as
            // local time.
            if (DateTime.TryParseExact(dataReading.ReadString(xNamesOfArchiveableIValueFields.TimeCreatedName), StringResolver.GetString(2036258816), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime a))
            {
                _timeCreated = a;
            }
            _targetUserName = dataReading.ReadUsername();
            _targetDomainName = dataReading.ReadString(xNamesOfArchiveableIValueFields.TargetDomainName);
            _status = (int?)dataReading.ReadLong(xNamesOfArchiveableIValueFields.Status);
            _subStatus = (int?)dataReading.ReadLong(xNamesOfArchiveableIValueFields.SubStatus);
            _logonType = (int?)dataReading.ReadLong(xNamesOfArchiveableIValueFields.LogonType) ?? 0;
            _workstationName = dataReading.ReadString(xNamesOfArchiveableIValueFields.WorkstationName);
            _ipAddress = dataReading.ReadIPAddress();
            _ipPort = dataReading.ReadString(xNamesOfArchiveableIValueFields.IPPort);
            _isSuccess = dataReading.ReadIsSuccess();
            _thumbprint = dataReading.ReadString(xNamesOfArchiveableIValueFields.Thumbprint);
        }
        /// <summary>
        /// Reads through the archive's DataReading, so both forms restore identically.
        /// </summary>
        public WinlogonObservation(ArchiveData archiveData) : this(archiveData.DataReading)
        {

        }

        /// <summary>
        /// The id is fixed at -1, and status, sub-status, workstation and port stay null.
        /// </summary>
        public WinlogonObservation(DateTime localTimestamp, string ipAddress, string targetDomain, string userName, bool success, int logonType)
        {
            _id = -1;
            _isSuccess = success;
            _timeCreated = localTimestamp;
            _targetDomainName = targetDomain;
            _targetUserName = userName;

            // Only an IPv4 address is kept; an IPv6 or unparsable string leaves the address null,
            // and the thumbprint then ends in "(null)".
            if (IPInterning.TryParse(ipAddress) is IPAddress ipAddress_ && ipAddress_.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                _ipAddress = ipAddress_;
            }
            _logonType = logonType;

            _thumbprint = $"{StringResolver.GetString(2036204472)}{_id}{_timeCreated.ToString(StringResolver.GetString(2036258816))}{_ipAddress?.ToString() ?? "(null)"}";
        }

        public WinlogonObservation(AuditEvent2008 wrinkledData)
        {
            _id = wrinkledData.ID;
            // An event ID of 4624 counts as success; any other ID counts as failure.
            _isSuccess = _id == 4624;
            _timeCreated = wrinkledData.TimeCreated;
            // Names are lowercased and trimmed, so " Admin " becomes "admin".
            _targetUserName = wrinkledData.TargetUserName.ToLowerInvariant().Trim();
            _targetDomainName = wrinkledData.TargetDomainName.ToLowerInvariant().Trim();
            // Text starting with "0x" and longer than two characters is parsed as hex, e.g. "0x1A"
            // gives 26; other non-null text is parsed as decimal, and null leaves the value unset.
            // Sub-status follows the same rule.
            if (wrinkledData.Status != null && wrinkledData.Status.Length > 2 && wrinkledData.Status.Substring(0, 2) == "0x")
                _status = int.Parse(wrinkledData.Status.Substring(2), System.Globalization.NumberStyles.HexNumber);
            else if (wrinkledData.Status != null)
                _status = int.Parse(wrinkledData.Status);
            if (wrinkledData.SubStatus != null && wrinkledData.SubStatus.Length > 2 && wrinkledData.SubStatus.Substring(0, 2) == "0x")
                _subStatus = int.Parse(wrinkledData.SubStatus.Substring(2), System.Globalization.NumberStyles.HexNumber);
            else if (wrinkledData.SubStatus != null)
                _subStatus = int.Parse(wrinkledData.SubStatus);
            _logonType = wrinkledData.LogonType;
            _workstationName = wrinkledData.WorkstationName;
            _ipAddress = IPInterning.TryParse(wrinkledData.IPAddress);
            _ipPort = wrinkledData.IPPort;
            _thumbprint = $"{StringResolver.GetString(2036208949)}{_id}{_timeCreated.ToString(StringResolver.GetString(2036258816))}{wrinkledData.IPAddress}";
        }

        /// <summary>
        /// Success comes straight from the record, and status and sub-status are never set here.
        /// </summary>
        public WinlogonObservation(AuditEvent2003 wrinkledData)
        {
            _id = (int)wrinkledData.ID;
            _isSuccess = wrinkledData.Success;
            _timeCreated = wrinkledData.TimeCreated;
            _targetUserName = wrinkledData.TargetUserName.ToLowerInvariant().Trim();
            _targetDomainName = wrinkledData.TargetDomainName.ToLowerInvariant().Trim();
            _logonType = wrinkledData.LogonType;
            _workstationName = wrinkledData.WorkstationName;
            _ipAddress = IPInterning.TryParse(wrinkledData.IPAddress);
            _ipPort = wrinkledData.IPPort;
            _thumbprint = $"{StringResolver.GetString(2036204498)}{_id}{_timeCreated.ToString(StringResolver.GetString(2036258816))}{wrinkledData.IPAddress}";
        }

        /// <summary>
        /// Shows "login" or "fail", and "(unknown)" when no address was kept.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Winlogon {0} from {1} at {2:u}", 
                _isSuccess ? "login" : "fail",
                _ipAddress == null ? "(unknown)" : _ipAddress.ToString(),
                _timeCreated.ToString(StringResolver.GetString(2036258816)));
        }

        public string GetThumbprint()
        {
            return _thumbprint;
        }

        IPAddress IObservation.SourceIPAddress  { get { return _ipAddress; } }
        DateTime IObservation.LocalTimestamp { get { return _timeCreated; } }
        string IObservation.UserName { get { return _targetUserName; } }
        public bool IsSuccess { get { return _isSuccess; } }


        public ArchiveData ToArchiveData()
        {
            return ArchiveDataExtensions.GetArchiveDataFromObservation(this);
        }

        public string ObservationType { get { return WinlogonObservation.WinlogonObservationType; } }
        /// <summary>
        /// Writes the type and UTC time first. Null strings and absent status values are skipped,
        /// so the reading constructor gets null back for them; address, logon type, success and
        /// thumbprint are always written.
        /// </summary>
        public void WriteData(IObservationDataWriting dataWriting)
        {
            dataWriting.WriteTypeAndUTCTimestamp(WinlogonObservation.WinlogonObservationType, _timeCreated.ToUniversalTime());
            dataWriting.WriteLong(xNamesOfArchiveableIValueFields.IdName, _id);
            // The local creation time is also stored as text, in the format the reading
            // constructor parses.
            dataWriting.WriteString(xNamesOfArchiveableIValueFields.TimeCreatedName, _timeCreated.ToString(StringResolver.GetString(2036258816)));
            if (_targetUserName != null)
            {
                dataWriting.WriteUsername(_targetUserName);
            }
            if (_targetDomainName != null)
            {
                dataWriting.WriteString(xNamesOfArchiveableIValueFields.TargetDomainName, _targetDomainName);
            }
            if (_status.HasValue)
            {
                dataWriting.WriteLong(xNamesOfArchiveableIValueFields.Status, _status.Value);
            }
            if (_subStatus.HasValue)
            {
                dataWriting.WriteLong(xNamesOfArchiveableIValueFields.SubStatus, _subStatus.Value);
            }
            dataWriting.WriteLong(xNamesOfArchiveableIValueFields.LogonType, _logonType);
            if (_workstationName != null)
            {
                dataWriting.WriteString(xNamesOfArchiveableIValueFields.WorkstationName, _workstationName);
            }
            dataWriting.WriteIPAddress(_ipAddress);
            if (_ipPort != null)
            {
                dataWriting.WriteString(xNamesOfArchiveableIValueFields.IPPort, _ipPort);
            }
            dataWriting.WriteIsSuccess(this.IsSuccess);
            dataWriting.WriteString(xNamesOfArchiveableIValueFields.Thumbprint, _thumbprint);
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

        public string GetTargetDomainName()
        {
            return _targetDomainName;
        }

        public int? GetStatus()
        {
            return _status;
        }

        public int? GetSubStatus()
        {
            return _subStatus;
        }

        public int GetLogonType()
        {
            return _logonType;
        }

        public string GetWorkstationName()
        {
            return _workstationName;
        }

        public IPAddress GetIPAddress()
        {
            return _ipAddress;
        }

        public string GetIPPort()
        {
            return _ipPort;
        }
    }
}
