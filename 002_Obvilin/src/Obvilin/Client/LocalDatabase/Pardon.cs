/*
 * Stores a pardon as an IP address string plus a timestamp, and converts it into a BanPardon for
 * use outside the local database.
 */
using System;

using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.LocalDatabase
{
    public class Pardon
    {
        Guid _PardonID;
        string _IPAddress;
        DateTime _Timestamp;

        public Pardon()
        {

        }

        /// <summary>
        /// PardonID
        /// </summary>
        public Guid PardonID
        {
            get { return _PardonID; }
            set { _PardonID = value; }
        }

        /// <summary>
        /// IPAddress
        /// </summary>
        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set { _Timestamp = value; }
        }



        /// <summary>
        /// The stored IP string goes through IPInterning.TryParse and the timestamp is passed on
        /// unchanged; what a null or unparsable address yields is decided by TryParse, not by this
        /// class.
        /// </summary>
        public BanPardon ToBanPardon()
        {
            return new BanPardon(IPInterning.TryParse(this.IPAddress), this.Timestamp);
        }
    }
}
