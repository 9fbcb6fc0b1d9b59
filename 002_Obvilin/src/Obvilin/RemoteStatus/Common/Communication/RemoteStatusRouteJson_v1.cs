/*
 * JSON shapes for a remote-status route: the request names an account and a node by GUID under
 * camelCase keys, and the result returns a URL authority string.
 */
using Newtonsoft.Json;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [JsonObject]
    public class RemoteStatusRouteJson_v1
    {
        [JsonProperty("remoteStatusAccountID")]
        public System.Guid RemoteStatusAccountID
        {
            get;
            set;
        }

        [JsonProperty("nodeID")]
        public System.Guid NodeID
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class RemoteStatusRouteResult_v1
    {
        [JsonProperty("urlAuthority")]
        public string UrlAuthority
        {
            get;
            set;
        }
    }
}
