using System;
using System.Diagnostics;
using System.Linq;
using Org.BouncyCastle.Security;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// Helper class to provide the ability to compute a round-trip time (RTT) between
    /// two clients.
    /// </summary>
    /// <remarks>
    /// <para>Actually, this type provides helper methods to pair-up inbound and outbound
    /// messages so the RTT can be computed.</para>
    /// </remarks>
    internal class RTTCheck
    {
        /// <summary>
        /// Layout of a ping message: 3 prefix bytes then 5 random bytes, 8 bytes in all.
        /// </summary>
        public const int PrefixRTTMessageLength = 3;
        public const int RandomRTTMessageLength = 5;
        public const int FullRTTMessageLength = PrefixRTTMessageLength + RandomRTTMessageLength;

        private readonly byte[] _initialMessage;

        private readonly int _hashCode;

        /// <summary>
        /// Gets the initial 'ping' message to send.
        /// </summary>
        public byte[] InitialMessage => _initialMessage;

        /// <summary>
        /// Makes a new RTTCheck object to check RTT messages.
        /// </summary>
        /// <returns>A new RTTCheck object.</returns>
        public static RTTCheck Make()
        {
            // The random tail makes each ping distinct, so a reply can be matched only to the
            // check that sent it.
            SecureRandom r = new SecureRandom();
            // The hash code is a random value drawn apart from the message bytes, so two checks
            // with the same message still hash differently.
            int hashIdentifier = r.Next();
            byte[] randomPart = new byte[RandomRTTMessageLength];
            r.NextBytes(randomPart);

            byte[] result = new byte[] { 0x52, 0x54, 0x54 /* "RTT" */ }.Concat(randomPart).ToArray();
            return new RTTCheck(result, hashIdentifier);
        }

        /// <summary>
        /// Equals is not overridden, so a collection keyed on this type still compares by
        /// reference; the random hash only spreads entries.
        /// </summary>
        public override int GetHashCode()
        {
            return _hashCode;
        }

        private RTTCheck(byte[] initialMessage, int hashCode)
        {
            _initialMessage = initialMessage;
            _hashCode = hashCode;
        }

        /// <summary>
        /// Returns the elapsed time since WhenSent when the reply echoes the ping byte for byte,
        /// otherwise null. WhenSent must be called first, or the stopwatch field is null and this
        /// throws.
        /// </summary>
        public TimeSpan? CheckRTTResponse(byte[] rttResponse)
        {
            // Time is read before the comparison so the compare cost is not counted in the round
            // trip.
            TimeSpan now = _stopwatch.Elapsed;
            if (rttResponse.SequenceEqual(_initialMessage))
                return now;
            else
                return null;
        }

        /// <summary>
        /// Call right after the ping leaves; a second call restarts timing from zero.
        /// </summary>
        public void WhenSent()
        {
            _stopwatch = Stopwatch.StartNew();
        }

        private Stopwatch _stopwatch;
    }
}
