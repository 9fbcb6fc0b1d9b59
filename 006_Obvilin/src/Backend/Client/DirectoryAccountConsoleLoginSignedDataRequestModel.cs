using System;
using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;
using NodaTime;
using NodaTime.TimeZones;
using Sodium;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Binds a login request to a node ID, so the signature covers both together.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountConsoleLoginSignedDataRequestModel : ISignedDataModel
    {
        public DirectoryAccountConsoleLoginSignedDataRequestModel(
            Guid nodeID,
            DirectoryAccountLoginRequestModel loginRequestModel)
        {
            NodeID = nodeID;
            LoginRequestModel = loginRequestModel;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public DirectoryAccountLoginRequestModel LoginRequestModel { get; }
    }
}
