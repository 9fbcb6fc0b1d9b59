/*
 * Carries no data beyond a short identifier generated in the constructor and a constant resolved
 * type string, so instances differ only by identifier.
 */
using System;

namespace Obvilin.Client
{
	[Serializable]
	public class StartedServiceEvent : ServiceEvent
	{
		#region fields

		private string _eventID;

		#endregion  // fields

		#region constructor

		public StartedServiceEvent ()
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
				return global::StringResolver.GetString(2036253361);
			}
		}

		#endregion  // properties
	}
}
