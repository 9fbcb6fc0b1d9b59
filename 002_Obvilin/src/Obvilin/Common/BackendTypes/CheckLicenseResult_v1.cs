/*
 * License check result that extends the plain status result with license and account state, the
 * license number, optional change and expiration dates, seat counts, the hosts using seats, the
 * calling host and a list of globally blacklisted addresses. Every property only wraps its field,
 * with no validation. v2 and v3 derive from it to add fields.
 */
namespace Obvilin.Common.BackendTypes {

    using System;
    using System.Collections.Generic;

    public class CheckLicenseResult_v1 : PlainResult_v1 {
        LicenseStatus_v1 _licenseStatus;
        AccountStatus_v1 _accountStatus;
        /// <summary>
        /// Guid.Empty until set, since the constructor leaves every field at its default.
        /// </summary>
        Guid _licenseNumber;
        /// <summary>
        /// Null means no date was supplied; the nullable keeps that case apart from
        /// DateTime.MinValue.
        /// </summary>
        DateTime? _nextLicenseChangeDate;
        DateTime? _licenseExpirationDate;

        /// <summary>
        /// Both counts start at 0, and nothing here checks that UsedLicenses stays within
        /// MaxUsableLicenses.
        /// </summary>
        int _maxUsableLicenses;
        int _usedLicenses;
        string _licensedTo;

        /// <summary>
        /// Held as IEnumerable, so a lazy sequence assigned here runs again on each enumeration;
        /// null until set.
        /// </summary>
        IEnumerable<LicensedHost_v1> _currentlyUsedLicenses;

        LicensedHost_v1 _thisHost;
        IEnumerable<GlobalBlacklistInfoTransfer_v1> _globalBlacklist;

        public CheckLicenseResult_v1() {
        }

        public LicenseStatus_v1 LicenseStatus {
            get { return _licenseStatus; }
            set { _licenseStatus = value; }
        }

        public AccountStatus_v1 AccountStatus {
            get { return _accountStatus; }
            set { _accountStatus = value; }
        }

        public Guid LicenseNumber {
            get { return _licenseNumber; }
            set { _licenseNumber = value; }
        }

        public DateTime? NextLicenseChangeDate {
            get { return _nextLicenseChangeDate; }
            set { _nextLicenseChangeDate = value; }
        }

        public DateTime? LicenseExpirationDate {
            get { return _licenseExpirationDate; }
            set { _licenseExpirationDate = value; }
        }

        public int MaxUsableLicenses {
            get { return _maxUsableLicenses; }
            set { _maxUsableLicenses = value; }
        }

        public int UsedLicenses {
            get { return _usedLicenses; }
            set { _usedLicenses = value; }
        }

        public string LicensedTo {
            get { return _licensedTo; }
            set { _licensedTo = value; }
        }

        public IEnumerable<LicensedHost_v1> CurrentlyUsedLicenses {
            get { return _currentlyUsedLicenses; }
            set { _currentlyUsedLicenses = value; }
        }

        public LicensedHost_v1 ThisHost {
            get { return _thisHost; }
            set { _thisHost = value; }
        }

        public IEnumerable<GlobalBlacklistInfoTransfer_v1> GlobalBlacklist {
            get { return _globalBlacklist; }
            set { _globalBlacklist = value; }
        }
    }
}
