/*
 * JSON shapes with one-letter keys: AuthToken carries an account ID, a node ID and a certificate
 * public key under "a", "n" and "k", and PostAuthResponse returns one token string under "t".
 * Renaming a key breaks exchange with any peer that uses the old one.
 */
using System;
using Newtonsoft.Json;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [JsonObject]
    public class AuthToken
    {
        [JsonProperty("a")]
        public Guid AccountID
        {
            get;
            set;
        }

        [JsonProperty("n")]
        public Guid NodeID
        {
            get;
            set;
        }

        [JsonProperty("k")]
        public string CertificatePublicKey
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class PostAuthResponse
    {
        [JsonProperty("t")]
        public string QuickToken
        {
            get;
            set;
        }
    }
}
