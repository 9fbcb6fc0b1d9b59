/*
 * Blacklist entry that adds a country code string to v1, left null when not set.
 */
namespace Obvilin.Common.BackendTypes {

    public class GlobalBlacklistInfoTransfer_v2 : GlobalBlacklistInfoTransfer_v1 {
        string _geographicLocationCountryCode;

        public GlobalBlacklistInfoTransfer_v2() {
        }

        public string GeographicLocationCountryCode {
            get { return _geographicLocationCountryCode; }
            set { _geographicLocationCountryCode = value; }
        }
    }
}
