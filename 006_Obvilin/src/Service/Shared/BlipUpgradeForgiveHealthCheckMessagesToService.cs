using System;
using System.Collections.Generic;
using MessagePack;

// Messages to the service that the service part (005) handles and the console (004) sends, moved here
// from 005's copies in Obvilin.Service.cs, BlipMessageToService.cs and BlipMessagesToService.cs, which
// also hold other copies of types built in this part. Their union tags are on BlipMessageToService.
namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipStartVersionUpgradePreflightMessageToService : BlipMessageToService
    {
        /// <summary>
        /// UpgradeID lets later progress and failure messages be matched to this preflight.
        /// </summary>
        public BlipStartVersionUpgradePreflightMessageToService(string releaseID, Guid upgradeID) : base()
        {
            ReleaseID = releaseID;
            UpgradeID = upgradeID;
        }

        [Key(0)]
        public string ReleaseID { get; }

        [Key(1)]
        public Guid UpgradeID { get; }
    }

    [MessagePackObject]
    public class BlipTriggerUpdateCheckMessageToService : BlipMessageToService
    {
        public BlipTriggerUpdateCheckMessageToService(bool dummy) : base()
        {
            Dummy = dummy;
        }

        [Key(0)]
        public bool Dummy { get; }
    }

	[MessagePackObject]
	public class BlipFinishVersionUpgradePreflightMessageToService : BlipMessageToService
	{
		public BlipFinishVersionUpgradePreflightMessageToService(string releaseID, Guid syncToken)
		{
			ReleaseID = releaseID;
			SyncToken = syncToken;
		}

		[Key(0)]
		public string ReleaseID { get; }

		[Key(1)]
		public Guid SyncToken { get; }
	}

	[MessagePackObject]
	public class BlipForgiveSharedBlockGloballyMessageToService : BlipMessageToService
	{
		public BlipForgiveSharedBlockGloballyMessageToService(
			IReadOnlyList<Guid> sourceBlockIDs,
			string description)
		{
			SourceBlockIDs = sourceBlockIDs;
			Description = description;
		}

		[Key(0)]
		public IReadOnlyList<Guid> SourceBlockIDs { get; }

		[Key(1)]
		public string Description { get; }
	}

	[MessagePackObject]
	public class BlipForgiveSharedBlockLocallyOnlyMessageToService : BlipMessageToService
	{
		public BlipForgiveSharedBlockLocallyOnlyMessageToService(
			IReadOnlyList<Guid> sourceBlockIDs,
			string description)
		{
			SourceBlockIDs = sourceBlockIDs;
			Description = description;
		}

		[Key(0)]
		public IReadOnlyList<Guid> SourceBlockIDs { get; }

		[Key(1)]
		public string Description { get; }
	}

    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipPokeHealthCheckMessageToService : BlipMessageToService
    {
        /// <summary>
        /// The bool payload only gives the message a key to serialize; the tag (47) is what
        /// triggers the health check.
        /// </summary>
        public BlipPokeHealthCheckMessageToService(bool dummy)
        {
            this.Dummy = dummy;
        }

        [global::MessagePack.KeyAttribute(0)]
        public bool Dummy { get; }
    }

    [global::MessagePack.MessagePackObjectAttribute(false)]
    public class BlipPrepareSpecificVersionUpgradeMessageToService : BlipMessageToService
    {
        /// <summary>
        /// DownloadKey is nullable, so a request without one is still valid on the wire.
        /// </summary>
        public BlipPrepareSpecificVersionUpgradeMessageToService(string version, string channel, string downloadKey)
        {
            this.Version = version;
            this.Channel = channel;
            this.downloadKey = downloadKey;
        }

        [global::MessagePack.KeyAttribute(0)]
        public string Version { get; }
        [global::MessagePack.KeyAttribute(1)]
        public string Channel { get; }
        #nullable enable
        private readonly string? downloadKey;
        #nullable restore
        [global::MessagePack.KeyAttribute(2)]
        #nullable enable
        public string? DownloadKey { get => this.downloadKey; }
        #nullable restore
    }
}
