/*
 * Holds no payload: the constructor assigns a new short identifier, and ServiceEventType always
 * returns the same resolved string, which sets it apart from other event kinds.
 */
using System;

namespace Obvilin.Client
{
	[Serializable]
	public class StatusInquiryServiceEvent : ServiceEvent
	{
		#region fields

		private string _eventID;

		#endregion  // fields

		#region constructor

		public StatusInquiryServiceEvent ()
		{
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
				return global::StringResolver.GetString(2036253349);
			}
		}

		#endregion  // properties
	}
}
