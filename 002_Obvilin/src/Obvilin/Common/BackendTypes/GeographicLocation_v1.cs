namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// Where the backend places an address: country code and name.
    /// </summary>
    public class GeographicLocation_v1 {
        string _countryCode;
        string _countryName;

        public string CountryCode {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        public string CountryName {
            get { return _countryName; }
            set { _countryName = value; }
        }
    }
}
