/*
 * A sealed, payload-free service event: the constructor assigns a new short identifier, and the
 * type property always returns one constant resolved string. Being sealed, it cannot be subclassed
 * to carry extra data.
 */
using System;

namespace Obvilin.Client
{
	/// <summary>
	/// Informs that the user has acted to stop the service.
	/// </summary>
	[Serializable]
	public sealed class UserActionToStopServiceServiceEvent : ServiceEvent
	{
		#region fields

		private string _eventID;

		#endregion  // fields

		#region constructor

		public UserActionToStopServiceServiceEvent ()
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
				return global::StringResolver.GetString(2036204669);
			}
		}

		#endregion  // properties
	}
}
