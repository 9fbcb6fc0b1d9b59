/*
 * Declares a relay node contract with a Guid identifier and a string public key, plus string
 * constants for a supported-feature key and two target types.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Net.Http;

namespace Obvilin.RemoteStatus.Common.Communication
{
    interface IRelayLinkNode
    {
        Guid NodeID { get; }
        string PublicKey { get; }
    }

    public static class SupportedFeatureKeys
    {
        public const string SupportsForgiveBlock = "ForgiveBlock";
    }

    static class TargetTypes
    {
        public const string RemoteStatusClient = "a";
        public const string ObvilinClient = "s";
    }
}
