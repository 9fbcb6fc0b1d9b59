/*
 * Holds the result of a relay token validation as a single flag, read from and written to JSON
 * under the name isValid.
 */
using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
    [Marker]
    public class RemoteStatusValidateRelayTokenResult_v1
    {
        private bool _isValid;

        public RemoteStatusValidateRelayTokenResult_v1()
        {
        }

        [JsonProperty("isValid")]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
    }
}
