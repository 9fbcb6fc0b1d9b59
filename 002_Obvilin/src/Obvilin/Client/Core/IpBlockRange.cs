/*
 * Represents an IP range by the begin and end address strings as given, after checking that each
 * one parses as an IP address. Equality, hashing and ToString all work on those two strings, so
 * the type can be used as a key and compared with == and !=.
 */
using System;
using System.Diagnostics.Contracts;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Core
{
    public class IPBlockRange : IEquatable<IPBlockRange>
    {
        private readonly string _ipAddressBegin;
        private readonly string _ipAddressEnd;

        /// <summary>
        /// object.Equals handles nulls first: two nulls are equal, one null is not, and otherwise
        /// it calls the instance Equals.
        /// </summary>
        public static bool operator ==(IPBlockRange left, IPBlockRange right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(IPBlockRange left, IPBlockRange right)
        {
            return !Equals(left, right);
        }

        public bool Equals(IPBlockRange other)
        {
            if (ReferenceEquals(null, other)) return false;
            // Compares the stored text ordinally, so two strings that write the same address in
            // different forms are not equal.
            return string.Equals(_ipAddressBegin, other._ipAddressBegin) && string.Equals(_ipAddressEnd, other._ipAddressEnd);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain IPBlockRange.
            if (obj.GetType() != GetType()) return false;
            return Equals((IPBlockRange) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two string hashes with the 397 multiplier so that swapping begin
                // and end usually changes the hash; it uses the same fields as Equals, so equal
                // ranges hash alike.
                return ((_ipAddressBegin != null ? _ipAddressBegin.GetHashCode() : 0)*397) ^ (_ipAddressEnd != null ? _ipAddressEnd.GetHashCode() : 0);
            }
        }

        private bool IsValidIP(string str)
        {
            // An address counts as valid only when IPInterning.TryParse returns non-null.
            return IPInterning.TryParse(str) != null;
        }

        /// <summary>
        /// Builds the strings from the range's first and last addresses, so they pass through the
        /// same validation as raw input.
        /// </summary>
        public IPBlockRange(IPRange range) : this(range.FirstAddress.ToString(), range.LastAddress.ToString())
        {}

        /// <summary>
        /// Null inputs raise ArgumentNullException before the parse check; unparsable text raises
        /// ArgumentException naming the bad argument.
        /// </summary>
        public IPBlockRange(string ipAddressBegin, string ipAddressEnd)
        {
            if (ipAddressBegin == null) throw new ArgumentNullException(nameof(ipAddressBegin));
            if (ipAddressEnd == null) throw new ArgumentNullException(nameof(ipAddressEnd));
            if (!IsValidIP(ipAddressBegin)) throw new ArgumentException("Not IP address", nameof(ipAddressBegin));
            if (!IsValidIP(ipAddressEnd)) throw new ArgumentException("Not IP address", nameof(ipAddressEnd));
            _ipAddressBegin = ipAddressBegin;
            _ipAddressEnd = ipAddressEnd;
        }

        public string IPAddressBegin
        {
            get { return _ipAddressBegin; }
        }

        public string IPAddressEnd
        {
            get { return _ipAddressEnd; }
        }

        public override string ToString()
        {
            // A range whose two ends have the same text prints as that one address; otherwise it
            // prints as "begin - end".
            return IPAddressBegin == IPAddressEnd ? IPAddressBegin : $"{IPAddressBegin} - {IPAddressEnd}";
        }
    }
}
