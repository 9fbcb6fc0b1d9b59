namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// One host that uses a licence, as the licence check reports it.
    /// </summary>
    public class LicensedHost_v1 {
        string _hostName;
        DateTime? _licenseTokenCheckoutUntil;
        DateTime _lastSeen;
        string _lastStatus;
        string _version;
        string _lastIPAddress;

        public string HostName {
            get { return _hostName; }
            set { _hostName = value; }
        }

        public DateTime? LicenseTokenCheckoutUntil {
            get { return _licenseTokenCheckoutUntil; }
            set { _licenseTokenCheckoutUntil = value; }
        }

        public DateTime LastSeen {
            get { return _lastSeen; }
            set { _lastSeen = value; }
        }

        public string LastStatus {
            get { return _lastStatus; }
            set { _lastStatus = value; }
        }

        public string Version {
            get { return _version; }
            set { _version = value; }
        }

        public string LastIPAddress {
            get { return _lastIPAddress; }
            set { _lastIPAddress = value; }
        }
    }
}
