using System;

namespace Obvilin.Client
{
	/// <summary>
	/// Tells every process that caches a partition of the large key-value storage that a key of it
	/// changed; a null key means the whole partition.
	/// </summary>
	[Serializable]
	public class LargeKeyValueStoragePartitionInvalidateServiceEvent : ServiceEvent
	{
		private readonly string _eventID;
		private readonly string _partitionName;
		private readonly string _key;

		public LargeKeyValueStoragePartitionInvalidateServiceEvent(string partitionName, string key)
		{
			_partitionName = partitionName;
			_key = key;
			_eventID = global::GuidHelper.CreateShortGuid();
		}

		public string PartitionName()
		{
			return _partitionName;
		}

		public string Key()
		{
			return _key;
		}

		public override string EventID
		{
			get { return _eventID; }
		}

		/// <summary>
		/// The event type the partition caches subscribe to.
		/// </summary>
		public override string ServiceEventType
		{
			get { return global::StringResolver.GetString(2036256312); }
		}
	}
}
