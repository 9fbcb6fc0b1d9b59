/*
 * Holds the state of a geographic lookup for display: either a found location string or one of
 * four placeholder states. Found results are made with the public constructor. The placeholders
 * are four shared instances created once and exposed through static properties, so any instance
 * whose status is not Result is one of those four objects. Tooltip, Opacity and ToString each map
 * the status to its own display value.
 */
namespace Obvilin.ClientCommon
{
    public class GeoIPInfo
    {
        /// <summary>
        /// Set once by a constructor; only the public constructor sets Result.
        /// </summary>
        private readonly GeoIPInfoType _status;
        /// <summary>
        /// Null in the four shared placeholder instances.
        /// </summary>
        private readonly string _location;

        public GeoIPInfo(string location)
        {
            _location = location;
            _status = GeoIPInfoType.Result;
        }

        private GeoIPInfo(GeoIPInfoType status)
        {
            _status = status;
        }
        
        private static readonly GeoIPInfo _looking = new GeoIPInfo(GeoIPInfoType.Looking);
        private static readonly GeoIPInfo _noInherentLocation = new GeoIPInfo(GeoIPInfoType.NoInherentLocation);
        private static readonly GeoIPInfo _multiple = new GeoIPInfo(GeoIPInfoType.Multiple);
        private static readonly GeoIPInfo _unknown = new GeoIPInfo(GeoIPInfoType.Unknown);

        public string Location { get {
            return _location;
        } }

        /// <summary>
        /// Hint text from localize for the placeholder states; null for Result and Multiple.
        /// </summary>
        public string Tooltip
        {
            get {
                switch (_status)
                {
                    case GeoIPInfoType.Looking:
                        return localize.ToolTip_LoadingLocation;
                    case GeoIPInfoType.NoInherentLocation:
                        return localize.ToolTip_LocalIP;
                    case GeoIPInfoType.Multiple:
                        return null;
                    case GeoIPInfoType.Unknown:
                        return localize.Location_Unknown;
                    case GeoIPInfoType.Result:
                        return null;
                }
                return null;
            }
        }

        public bool IsLooking { get { return _status == GeoIPInfoType.Looking; } }

        /// <summary>
        /// Full opacity only for a found location; every placeholder state is dimmed to 0.65.
        /// </summary>
        public double Opacity
        {
            get
            {
                if (_status == GeoIPInfoType.Result)
                {
                    return 1.0;
                }
                else
                {
                    return 0.65;
                }
            }
        }

        /// <summary>
        /// Same text as ToString, offered as a property.
        /// </summary>
        public string Description { get { return ToString(); } }

        public override string ToString()
        {
            switch (_status)
            {
                case GeoIPInfoType.Looking:
                    return "...";
                case GeoIPInfoType.NoInherentLocation:
                    return "-";
                case GeoIPInfoType.Multiple:
                    return "(Multiple Locations)";
                case GeoIPInfoType.Unknown:
                    return "?";
                case GeoIPInfoType.Result:
                    return Location;
            }
            // Reached only for a status value outside the five handled ones.
            return "!ERROR";
        }

        public bool ActualLocation
        {
            get { return _status == GeoIPInfoType.Result; }
        }

        public GeoIPInfoType Status { get { return _status; } }
        public static GeoIPInfo Looking { get { return _looking; } }
        public static GeoIPInfo Multiple { get { return _multiple; } }
        public static GeoIPInfo NoInherentLocation { get { return _noInherentLocation; } }
        public static GeoIPInfo Unknown { get { return _unknown; } }
    }
}
