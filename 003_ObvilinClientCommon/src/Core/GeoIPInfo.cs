/*
 * Describes the geolocation state of an address for display. It is either a real result carrying a
 * location and country code, or one of four status-only values. Tooltip, Opacity and the ToString
 * variants all branch on the stored status to choose localized text or a dimming level.
 * Status-only values are shared instances built once by the static initializers, since the private
 * constructor is called only for them.
 */
using System;

namespace Obvilin.ClientCommon.Core
{
    public class GeoIPInfo
    {
        private readonly GeoIPInfoType _status;
        private readonly string _location;
        private readonly string _countryCode;

        // Used when there is an actual result.
        public GeoIPInfo(string location, string countryCode)
        {
            _countryCode = countryCode;
            _location = location;
            _status = GeoIPInfoType.Result;
        }

        /// <summary>
        /// Leaves location and country code null, so Location and CountryCode are null for every
        /// status-only instance.
        /// </summary>
        private GeoIPInfo(GeoIPInfoType status)
        {
            _status = status;
        }

        private static readonly GeoIPInfo _looking = new GeoIPInfo(GeoIPInfoType.Looking);
        private static readonly GeoIPInfo _noInherentLocation = new GeoIPInfo(GeoIPInfoType.NoInherentLocation);
        private static readonly GeoIPInfo _multiple = new GeoIPInfo(GeoIPInfoType.Multiple);
        private static readonly GeoIPInfo _unknown = new GeoIPInfo(GeoIPInfoType.Unknown);

        public string Location
        {
            get { return _location; }
        }

        public string Tooltip
        {
            get
            {
                // Only the Looking, NoInherentLocation and Unknown states get a tooltip. Multiple
                // and a real result return null.
                switch (_status)
                {
                    case GeoIPInfoType.Looking:
                        return Localize.Strings.UIGeoIPIsLocating;
                    case GeoIPInfoType.NoInherentLocation:
                        return Localize.Strings.UIGeoIPNoInherentLocation;
                    case GeoIPInfoType.Multiple:
                        return null;
                    case GeoIPInfoType.Unknown:
                        return Localize.Strings.UIGeoIPUnknown;
                    case GeoIPInfoType.Result:
                        return null;
                    default: return null;
                }
            }
        }

        public bool IsLooking
        {
            get
            {
                return _status == GeoIPInfoType.Looking;
            }
        }

        public double Opacity
        {
            get
            {
                // Real results draw at full opacity, and every other status is drawn at 0.65.
                switch (_status)
                {
                    case GeoIPInfoType.Result:
                        return 1;

                    default: return 0.65;
                }
            }
        }

        public string Description
        {
            get { return this.ToString(); }
        }

        public string CountryCode
        {
            get { return _countryCode; }
        }

        /// <summary>
        /// With unlessHasResult true, a real result yields an empty string instead of its location,
        /// so text appears only for status rows. DescriptionUnlessHasResult uses this form, while
        /// ToString and Description use the false form.
        /// </summary>
        public string ToString(bool unlessHasResult)
        {
            switch (_status)
            {
                case GeoIPInfoType.Looking:
                    return Localize.Strings.UIGeoIPIsLocating;
                case GeoIPInfoType.NoInherentLocation:
                    return Localize.Strings.UIGeoIPNoInherentLocation;
                case GeoIPInfoType.Multiple:
                    return Localize.Strings.UIGeoIPMultipleLocations;
                case GeoIPInfoType.Unknown:
                    return Localize.Strings.UIGeoIPUnknown;
                case GeoIPInfoType.Result:
                    if (!unlessHasResult)
                    {
                        return this.Location;
                    }
                    return String.Empty;
                // Reached only for an enum value outside the five handled states.
                default:
                    return Localize.Strings.UIGeoIPThisRowHasNoResults;
            }
        }

        public override string ToString()
        {
            return this.ToString(false);
        }

        public string DescriptionUnlessHasResult
        {
            get { return this.ToString(true); }
        }

        /// <summary>
        /// True only for instances made by the public constructor.
        /// </summary>
        public bool ActualLocation
        {
            get { return _status == GeoIPInfoType.Result; }
        }

        public GeoIPInfoType Status
        {
            get { return _status; }
        }

        public static GeoIPInfo Looking { get { return _looking; } }
        public static GeoIPInfo Multiple { get { return _multiple; }  }
        public static GeoIPInfo NoInherentLocation { get { return _noInherentLocation; } }
        public static GeoIPInfo Unknown { get { return _unknown; } }
    }
}
