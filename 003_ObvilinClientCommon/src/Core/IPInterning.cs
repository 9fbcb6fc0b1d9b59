using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Parses and prints addresses through shared caches, so one address text maps to one
    /// IPAddress instance and one string. The 85 forms are the address bytes in Ascii85, as
    /// stored by the matching store.
    /// </summary>
    public static class IPInterning
    {
        private static readonly ConcurrentDictionary<string, IPAddress> _byText = new ConcurrentDictionary<string, IPAddress>();
        private static readonly ConcurrentDictionary<IPAddress, string> _texts = new ConcurrentDictionary<IPAddress, string>();

        /// <summary>
        /// Null for null or unparsable text.
        /// </summary>
        public static IPAddress TryParse(string address)
        {
            if (address == null)
            {
                return null;
            }
            IPAddress cached;
            if (_byText.TryGetValue(address, out cached))
            {
                return cached;
            }
            IPAddress parsed;
            if (!IPAddress.TryParse(address.Trim(), out parsed))
            {
                return null;
            }
            return _byText.GetOrAdd(address, parsed);
        }

        public static string ToString(IPAddress address)
        {
            if (address == null)
            {
                return null;
            }
            return _texts.GetOrAdd(address, a => a.ToString());
        }

        public static string ToString85(IPAddress address)
        {
            if (address == null)
            {
                return null;
            }
            var bytes = address.GetAddressBytes();
            var sb = new StringBuilder();
            for (var i = 0; i < bytes.Length; i += 4)
            {
                uint value = ((uint)bytes[i] << 24) | ((uint)bytes[i + 1] << 16) | ((uint)bytes[i + 2] << 8) | bytes[i + 3];
                var chars = new char[5];
                for (var j = 4; j >= 0; j--)
                {
                    chars[j] = (char)('!' + value % 85);
                    value /= 85;
                }
                sb.Append(chars);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null unless the text is 5 (IPv4) or 20 (IPv6) Ascii85 characters.
        /// </summary>
        public static IPAddress TryParse85(string address85)
        {
            if (address85 == null || (address85.Length != 5 && address85.Length != 20))
            {
                return null;
            }
            var bytes = new byte[address85.Length / 5 * 4];
            for (var i = 0; i < address85.Length; i += 5)
            {
                ulong value = 0;
                for (var j = 0; j < 5; j++)
                {
                    var c = address85[i + j];
                    if (c < '!' || c > 'u')
                    {
                        return null;
                    }
                    value = value * 85 + (ulong)(c - '!');
                }
                if (value > uint.MaxValue)
                {
                    return null;
                }
                var k = i / 5 * 4;
                bytes[k] = (byte)(value >> 24);
                bytes[k + 1] = (byte)(value >> 16);
                bytes[k + 2] = (byte)(value >> 8);
                bytes[k + 3] = (byte)value;
            }
            return TryParse(new IPAddress(bytes).ToString());
        }
    }
}
