/*
 * Transfer record for one globally blacklisted address, carrying its id, address text and type,
 * usage and block tallies, a score, hostname, free-text location and a timestamp. Every property
 * only wraps its field, with no validation or derived values. v2 derives from it to add a country
 * code.
 */
namespace Obvilin.Common.BackendTypes {
    using System;
    using MsgPack.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class GlobalBlacklistInfoTransfer_v1 {
        /// <summary>
        /// Guid.Empty until set, since the constructor leaves every field at its default.
        /// </summary>
        Guid _globalBlacklistInfoId;
        /// <summary>
        /// Kept as a string, so no format check or normalisation happens on assignment.
        /// </summary>
        string _ipAddress;
        IPAddressType_v1 _ipAddressTypeV1;
        /// <summary>
        /// Four independent int tallies; nothing here relates them, bounds them or rejects
        /// negatives.
        /// </summary>
        int _customerCount;
        int _computerCount;
        int _blockCount;
        int _score;
        string _hostname;
        /// <summary>
        /// Free text here; v2 adds a separate country code string beside it.
        /// </summary>
        string _geographicLocation;
        /// <summary>
        /// No DateTimeKind is enforced, so whether the value is UTC depends on whoever sets it.
        /// </summary>
        DateTime _timestamp;

        public GlobalBlacklistInfoTransfer_v1() {
        }

        public Guid GlobalBlacklistInfoId {
            get { return _globalBlacklistInfoId; }
            set { _globalBlacklistInfoId = value; }
        }

        public string IPAddress {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public IPAddressType_v1 IPAddressTypeV1 {
            get { return _ipAddressTypeV1; }
            set { _ipAddressTypeV1 = value; }
        }

        public int CustomerCount {
            get { return _customerCount; }
            set { _customerCount = value; }
        }

        public int ComputerCount {
            get { return _computerCount; }
            set { _computerCount = value; }
        }

        public int BlockCount {
            get { return _blockCount; }
            set { _blockCount = value; }
        }

        public int Score {
            get { return _score; }
            set { _score = value; }
        }

        public string Hostname {
            get { return _hostname; }
            set { _hostname = value; }
        }

        public string GeographicLocation {
            get { return _geographicLocation; }
            set { _geographicLocation = value; }
        }

        public DateTime Timestamp {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
    }
}
