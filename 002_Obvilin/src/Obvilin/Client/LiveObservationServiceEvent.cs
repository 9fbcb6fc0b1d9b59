using System;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.Client
{
	/// <summary>
	/// One observation as it arrives, for the live views: the observation, its ID in the
	/// observation store, and the account and extra columns as the access report shows them.
	/// </summary>
	[Serializable]
	public class LiveObservationServiceEvent : ServiceEvent
	{
		private readonly string _eventID;
		private readonly int _observationID;
		private readonly RObservation _observation;
		private readonly string _account;
		private readonly string _extra;

		public LiveObservationServiceEvent(int observationID, RObservation observation, string account, string extra)
		{
			_observationID = observationID;
			_observation = observation;
			_account = account;
			_extra = extra;
			_eventID = GuidHelper.CreateShortGuid();
		}

		public int ObservationID { get { return _observationID; } }
		public RObservation Observation { get { return _observation; } }
		public string Account { get { return _account; } }
		public string Extra { get { return _extra; } }

		public override string EventID { get { return _eventID; } }

		public override string ServiceEventType { get { return ServiceEventTypes.LiveObservation; } }
	}
}
