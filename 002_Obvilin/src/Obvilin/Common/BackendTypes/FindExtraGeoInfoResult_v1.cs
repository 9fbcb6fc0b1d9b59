/*
 * Result mapping string keys to geographic locations on top of the plain status result.
 */
namespace Obvilin.Common.BackendTypes {
    using System.Collections.Generic;
    using MsgPack.Serialization;

    public class FindExtraGeoInfoResult_v1 : PlainResult_v1 {
        Dictionary<string, GeographicLocation_v1> _geographicLocations;

        public FindExtraGeoInfoResult_v1() {
        }

        /// <summary>
        /// The default string comparer is ordinal and case-sensitive; the map is null until
        /// assigned.
        /// </summary>
        public Dictionary<string, GeographicLocation_v1> GeographicLocations {
            get { return _geographicLocations; }
            set { _geographicLocations = value; }
        }
    }
}
