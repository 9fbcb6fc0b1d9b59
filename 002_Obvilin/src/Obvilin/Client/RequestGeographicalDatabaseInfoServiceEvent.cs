/*
 * A service event with no payload: each instance gets a fresh short identifier at construction and
 * reports one fixed resolved type string.
 */
using System;

namespace Obvilin.Client
{
	[Serializable]
	public sealed class RequestGeographicalDatabaseInfoServiceEvent : ServiceEvent
	{
		#region fields

		private string _eventID;

		#endregion  // fields

		#region constructor

		public RequestGeographicalDatabaseInfoServiceEvent ()
		{
			// Assigned once here, so the identifier stays the same for the life of the instance.
			_eventID = global::GuidHelper.CreateShortGuid ();
		}

		#endregion  // constructor

		#region properties

		public override string EventID
		{
			get
			{
				return _eventID;
			}
		}

		public override string ServiceEventType
		{
			get
			{
				return global::StringResolver.GetString(2036208911);
			}
		}

		#endregion  // properties
	}
}
