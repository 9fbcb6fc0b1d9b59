using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Contents covered by the logout signature. Key order is part of the signed bytes.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountConsoleLogoutSignedDataRequestModel : ISignedDataModel
    {
        /// <summary>
        /// The accounts list is stored by reference. Mutating it after signing would desynchronise
        /// the object from SignedData.
        /// </summary>
        public DirectoryAccountConsoleLogoutSignedDataRequestModel(
            Guid nodeID,
            IReadOnlyList<DirectoryAccountConsoleLogoutAccountModel> accounts)
        {
            NodeID = nodeID;
            Accounts = accounts;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public IReadOnlyList<DirectoryAccountConsoleLogoutAccountModel> Accounts { get; }
    }

    [MessagePackObject]
    public class DirectoryAccountConsoleLogoutAccountModel : IMessagePackModelObject
    {
        public DirectoryAccountConsoleLogoutAccountModel(
            Guid accountID,
            Guid? accountUserID)
        {
            AccountID = accountID;
            AccountUserID = accountUserID;
        }

        [Key(0)]
        public Guid AccountID { get; }

        /// <summary>
        /// Null targets the account as a whole rather than a specific user.
        /// </summary>
        [Key(1)]
        public Guid? AccountUserID { get; }
    }
}
