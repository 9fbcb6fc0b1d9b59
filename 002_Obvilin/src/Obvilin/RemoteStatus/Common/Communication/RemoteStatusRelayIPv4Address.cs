/*
 * Holds an IPv4 address for the relay as a four-byte tuple, which is the only thing MessagePack
 * writes (member 0). The IPAddress property converts between that tuple and System.Net.IPAddress.
 * It caches the converted object in a field that neither serializer touches, so after
 * deserialization the object is rebuilt from the tuple on first read.
 */
using MsgPack.Serialization;
using Newtonsoft.Json;
using Obvilin.ProviderInterface;
using System;
using System.Net;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayIPv4Address : RemoteStatusRelayIPAddress
    {
        #region Fields

        /// <summary>
        /// Cache of the converted address. The getter fills it lazily and the setter fills it
        /// directly.
        /// </summary>
        [JsonIgnore]
        [MessagePackIgnore]
        private IPAddress _address;

        #endregion

        #region Constructor

        public RemoteStatusRelayIPv4Address()
            : base()
        {
        }

        #endregion

        #region RemoteStatusRelayIPAddress Members

        public override IPAddress GetIPAddress()
        {
            return this.IPAddress;
        }

        #endregion

        #region RemoteStatusRelayIPv4Address Members

        [MessagePackMember(0)]
        public Tuple<Byte, Byte, Byte, Byte> Address { get; set; }

        [JsonIgnore]
        [MessagePackIgnore]
        public IPAddress IPAddress
        {
            get
            {
                // An unset tuple means no address, whatever the cache holds.
                if (this.Address == null)
                {
                    return null;
                }

                if (_address == null)
                {
                    string address = this.Address.Item1 + "." +
                        this.Address.Item2 + "." +
                        this.Address.Item3 + "." +
                        this.Address.Item4;

                    _address = PluggableIPInterning.TryParse(address);
                }

                return _address;
            }
            set
            {
                // Null clears both the tuple and the cache, so neither side keeps a stale address.
                if (value == null)
                {
                    this.Address = null;
                    _address = null;
                    return;
                }

                // If it's not IPv4, throw an exception.
                if (value.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    throw new ArgumentException("IPv4Address only supports IPv4 IP addresses.");
                }

                // The cache and the tuple are set together so they agree. GetAddressBytes returns
                // exactly four bytes for an address that passed the family check above.
                _address = value;
                byte[] address = value.GetAddressBytes();
                this.Address = new Tuple<byte, byte, byte, byte>(
                    address[0],
                    address[1],
                    address[2],
                    address[3]);
            }
        }

        #endregion
    }
}
