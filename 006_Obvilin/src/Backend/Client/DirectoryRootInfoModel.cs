/*
 * Root information: a thumbprint string, a directory environment ID and an environment variant
 * string, serialized as a three-element array. The constructor assigns the values unchanged, with
 * no checks on the strings.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryRootInfoModel : IMessagePackModelObject
    {
        public DirectoryRootInfoModel(string thumbprint, Guid directoryEnvironmentID, string directoryEnvironmentVariant)
        {
            this.Thumbprint = thumbprint;
            this.DirectoryEnvironmentID = directoryEnvironmentID;
            this.DirectoryEnvironmentVariant = directoryEnvironmentVariant;
        }

        [Key(0)]
        public string Thumbprint { get; }


        [Key(1)]
        public Guid DirectoryEnvironmentID { get; }


        [Key(2)]
        public string DirectoryEnvironmentVariant { get; }
    }
}
