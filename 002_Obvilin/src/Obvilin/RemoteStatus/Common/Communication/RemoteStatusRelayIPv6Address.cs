/*
 * Holds an IPv6 address for the relay and writes its own MessagePack form through IPackable and
 * IUnpackable. That form is an array of the 16 address bytes, or nil when no address is set. JSON
 * sees only AddressForJson, the address's text form, because the IPAddress property is hidden from
 * JSON.
 */
using MsgPack;
using MsgPack.Serialization;
using Newtonsoft.Json;
using System.Net;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayIPv6Address : RemoteStatusRelayIPAddress, IPackable, IUnpackable
    {
        #region Fields

        /// <summary>
        /// Array length that UnpackFromMessage requires before it reads an address.
        /// </summary>
        private const int IPv6AddressBytes = 16;

        [JsonIgnore]
        private IPAddress _address;

        #endregion

        #region Constructor

        public RemoteStatusRelayIPv6Address()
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

        #region RemoteStatusRelayIPv6Address Members

        [JsonIgnore]
        public IPAddress IPAddress
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        [MessagePackIgnore]
        public string AddressForJson
        {
            get
            {
                // A missing address gives null in JSON instead of an empty string.
                if (_address == null)
                {
                    return null;
                }

                return _address.ToString();
            }
        }

        #endregion

        #region IPackable Members

        public void PackToMessage(Packer packer, PackingOptions options)
        {
            // Nil stands for a missing address, so a round trip of an empty instance keeps it
            // empty.
            if (_address == null)
            {
                packer.PackNull();
                return;
            }

            // Each byte is packed as its own element after an array header sized to the byte
            // count. The wire form is therefore an array of small integers, not a binary blob.
            byte[] addressBytes = _address.GetAddressBytes();

            packer.PackArrayHeader(addressBytes);
            foreach (byte b in addressBytes)
            {
                packer.Pack(b);
            }
        }

        #endregion

        #region IUnpackable Members

        public void UnpackFromMessage(Unpacker unpacker)
        {
            // The address is read only when the current token is an array header of length 16.
            // Nil, a binary value or an array of another length is ignored, and _address keeps its
            // previous value.
            if (unpacker.IsArrayHeader && unpacker.LastReadData.AsInt32() == IPv6AddressBytes)
            {
                // UnpackSubtree reads the whole array so its elements can be indexed below.
                MessagePackObject? arrayObject = unpacker.UnpackSubtree();
                if (arrayObject != null)
                {
                    var array = arrayObject.Value.AsList();

                    byte[] addressBytes = new byte[IPv6AddressBytes];
                    for (int i = 0; i < IPv6AddressBytes; i++)
                    {
                        // AsByte fails for an element that does not fit in a byte.
                        byte b = array[i].AsByte();
                        addressBytes[i] = b;
                    }

                    _address = new IPAddress(addressBytes);
                }
            }
        }

        #endregion
    }
}
