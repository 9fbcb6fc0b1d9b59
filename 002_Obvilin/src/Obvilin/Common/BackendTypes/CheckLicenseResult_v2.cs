/*
 * Second license check result, adding three reseller strings to v1; each is null until set and
 * none is checked.
 */
namespace Obvilin.Common.BackendTypes {

    public class CheckLicenseResult_v2 : CheckLicenseResult_v1 {
        string _resellerCode;
        string _resellerName;
        string _resellerLicenseLink;

        public CheckLicenseResult_v2() {
        }

        public string ResellerCode {
            get { return _resellerCode; }
            set { _resellerCode = value; }
        }

        public string ResellerName {
            get { return _resellerName; }
            set { _resellerName = value; }
        }

        /// <summary>
        /// Stored as plain text; nothing here checks that it is a well-formed link.
        /// </summary>
        public string ResellerLicenseLink {
            get { return _resellerLicenseLink; }
            set { _resellerLicenseLink = value; }
        }
    }
}
