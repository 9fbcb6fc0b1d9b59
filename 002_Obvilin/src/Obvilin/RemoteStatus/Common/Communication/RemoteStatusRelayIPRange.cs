/*
 * Abstract base for relay IP ranges, stored polymorphically with tag "1" for a single address and
 * "x" for a span. Make wraps an IPRange in the subclass that matches whether the range covers
 * exactly one address.
 */
using MsgPack.Serialization;
using Newtonsoft.Json;
using Obvilin.ProviderInterface;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    [MessagePackKnownType("1", typeof(RemoteStatusRelayIPSingle))]
    [MessagePackKnownType("x", typeof(RemoteStatusRelayIPSpan))]
    public abstract class RemoteStatusRelayIPRange
    {
        #region Constructor

        protected RemoteStatusRelayIPRange()
        {
        }

        #endregion

        #region Methods

        public static RemoteStatusRelayIPRange Make(IPRange ipRange)
        {
            // ipRange is dereferenced here without a null check, so a null argument throws.
            if (ipRange.CoversSingleAddress)
            {
                RemoteStatusRelayIPSingle range = new RemoteStatusRelayIPSingle();
                range.IPRange = ipRange;
                return range;
            }
            else
            {
                RemoteStatusRelayIPSpan range = new RemoteStatusRelayIPSpan();
                range.IPRange = ipRange;
                return range;
            }
        }

        #endregion

        #region RemoteStatusRelayIPRange Members

        /// <summary>
        /// Excluded from both JSON and MessagePack, so the range travels only through whatever
        /// members each subclass serializes.
        /// </summary>
        [JsonIgnore]
        [MessagePackIgnore]
        public abstract IPRange IPRange { get; set; }

        #endregion
    }
}
