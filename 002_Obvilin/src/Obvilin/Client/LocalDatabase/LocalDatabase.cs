/*
 * Plain data holders for a local store: one record per licensed host, one per single blacklisted
 * IP address and one per blacklisted IP address range. Each value sits in a private backing field
 * behind a public property whose getter and setter only read and write that field, so no type
 * validates, converts or raises change notifications. The types share no state and call nothing,
 * so their properties can be set in any order.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Obvilin.Client.LocalDatabase
{
    /// <summary>
    /// Describes one host; its Guid key stays Guid.Empty until a caller assigns one.
    /// </summary>
    public class LicensedHost
    {
        private Guid _LicensedHostID;
        public Guid LicensedHostID
        {
            get { return _LicensedHostID; }
            set { _LicensedHostID = value; }
        }

        /// <summary>
        /// Nullable, so a host can carry no checkout time at all; callers must check HasValue
        /// before reading Value.
        /// </summary>
        private DateTime? _LicenseTokenCheckoutUntil;
        public DateTime? LicenseTokenCheckoutUntil
        {
            get { return _LicenseTokenCheckoutUntil; }
            set { _LicenseTokenCheckoutUntil = value; }
        }

        /// <summary>
        /// Nullable like the checkout time, unlike LastSeen, which always holds a DateTime and
        /// reads as DateTime.MinValue if never set.
        /// </summary>
        private DateTime? _ExpirationDate;
        public DateTime? ExpirationDate
        {
            get { return _ExpirationDate; }
            set { _ExpirationDate = value; }
        }

        private String _Hostname;
        public String Hostname
        {
            get { return _Hostname; }
            set { _Hostname = value; }
        }

        private DateTime _LastSeen;
        public DateTime LastSeen
        {
            get { return _LastSeen; }
            set { _LastSeen = value; }
        }

        private string _LastStatus;
        public string LastStatus
        {
            get { return _LastStatus; }
            set { _LastStatus = value; }
        }

        /// <summary>
        /// Plain flag set by callers; nothing here stops more than one instance from having it
        /// true.
        /// </summary>
        private bool _ThisHost;
        public bool ThisHost
        {
            get { return _ThisHost; }
            set { _ThisHost = value; }
        }

        private string _Version;
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        /// <summary>
        /// Kept as text exactly as assigned; no address format is checked.
        /// </summary>
        private string _LastIPAddress;
        public string LastIPAddress
        {
            get { return _LastIPAddress; }
            set { _LastIPAddress = value; }
        }
    }
}

namespace Obvilin.Client.LocalDatabase
{
    /// <summary>
    /// IPAddress is stored as a plain string and is never parsed or checked here.
    /// </summary>
    public class LocalBlacklistIPAddress
    {
        private Guid _LocalBlacklistIPAddressID;
        public Guid LocalBlacklistIPAddressID
        {
            get { return _LocalBlacklistIPAddressID; }
            set { _LocalBlacklistIPAddressID = value; }
        }

        private String _IPAddress;
        public String IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }

        private String _Description;
        public String Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
    }
}

namespace Obvilin.Client.LocalDatabase
{
    /// <summary>
    /// Both ends are plain strings, so nothing here parses them or checks that StartIPAddress comes
    /// before EndIPAddress.
    /// </summary>
    public class LocalBlacklistIPAddressRange
    {
        private Guid _LocalBlacklistIPAddressRangeID;
        public Guid LocalBlacklistIPAddressRangeID
        {
            get { return _LocalBlacklistIPAddressRangeID; }
            set { _LocalBlacklistIPAddressRangeID = value; }
        }

        private String _StartIPAddress;
        public String StartIPAddress
        {
            get { return _StartIPAddress; }
            set { _StartIPAddress = value; }
        }

        private String _EndIPAddress;
        public String EndIPAddress
        {
            get { return _EndIPAddress; }
            set { _EndIPAddress = value; }
        }

        private String _Description;
        public String Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
    }
}
