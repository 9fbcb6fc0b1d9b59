using System;

namespace Obvilin.Client
{
	/// <summary>
	/// Service event which tells about a new observation or ban coming from another service (thus passing
	/// through the shared database as an intermediary stop).
	/// 
	/// What is interesting about this concept is that it is meant to be possible to add to any service
	/// additional TickerServiceEvent types, or even new ServiceEvent types altogether, for inter-service
	/// notification without requiring any change to core code. What's more, the additional TickerServiceEvent
	/// types, or even new ServiceEvent types should be able to arrive as their own subclassed objects. However,
	/// the core code, whose responsibility it is to accept them, has to understand the new types. Therefore
	/// they must be defined as extensions in additional namespaces, but they must be registered with core code
	/// at program initialization. This means the registration must not take place in a configuration file.
	/// </summary>
	[Serializable]
	abstract public class TickerServiceEvent : ServiceEvent
	{
		#region constants

		/// <summary>
		/// The calling client instance has received a new initial ban instruction
		/// from the detector engine. Handle the observation.
		/// </summary>
		public const string TickerTypeBlock = "TickerTypeBlock";

		/// <summary>
		/// The calling client instance has become aware that a BlockRequest has expired.
		/// Remove it from memory.
		/// </summary>
		public const string TickerTypeBlockExpired = "TickerTypeBlockExpired";

		/// <summary>
		/// The calling client instance has received a new observation from the detector engine. Handle the observation.
		/// </summary>
		public const string TickerTypeDetectorObservation = "TickerTypeDetectorObservation";

		/// <summary>
		/// The specified tickerObject holds one or more initial ban instructions corresponding to one or more
		/// observations, where the observations and bans have been deemed by the detector engine to represent
		/// inital evidence of an attack in progress. Thus, the client is requested to act and ban the IPs involved.
		/// </summary>
		public const string TickerTypeInitialBanInstructions = "TickerTypeInitialBanInstructions";

		/// <summary>
		/// The calling client instance has received one or more observations and or bans from the detector engine.
		/// The observations had been thawed. Handle the observation.
		/// </summary>
		public const string TickerTypeDetectorThawedObservations = "TickerTypeDetectorThawedObservations";

		#endregion  // constants

		#region abstract properties

		/// <summary>Return the type of the TickerServiceEvent.</summary>
		public abstract string TickerType { get; }

		#endregion  // abstract properties
	}

	/// <summary>
	/// A new observation or ban has been received from the detector engine. See the TickerType for details.
	/// </summary>
	[Serializable]
	public class TickerServiceEvent<T> : TickerServiceEvent where T : class
	{
		/// <summary>
		/// Specifies which kind of tick is coming in.
		/// </summary>
		private readonly string _type;

		/// <summary>
		/// Holds the object belonging to the tick.
		/// </summary>
		private readonly T _obj;

		/// <summary>
		/// Arbitrary identification string (which is serializable)
		/// </summary>
		private string _eventID;

		/// <summary>
		/// Create an initialized instance.
		/// </summary>
		public TickerServiceEvent (string tickerType, T obj)
		{
			// Both arguments are required; either being null throws ArgumentNullException before
			// any field is set.
			if (tickerType == null)
				throw new ArgumentNullException (global::StringResolver.GetString(2036214330));

			// The class constraint on T is what lets obj be compared with null.
			if (obj == null)
				throw new ArgumentNullException (global::StringResolver.GetString(2036210135));

			// Any string is accepted as the ticker type, not only the constants declared on the
			// base class.
			_type = tickerType;
			_obj = obj;
			// The ID is drawn once, so every serialized copy of this tick keeps it.
			_eventID = global::GuidHelper.CreateShortGuid ();
		}

		public override string TickerType
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Never null, like TickerType, since the constructor rejects null for both.
		/// </summary>
		public T TickerObject
		{
			get
			{
				return _obj;
			}
		}

		public override string EventID
		{
			get
			{
				return _eventID;
			}
		}

		/// <summary>
		/// All ticker events, whatever T or TickerType, report the same kind; the tick's own kind
		/// is in TickerType.
		/// </summary>
		public override string ServiceEventType
		{
			get
			{
				return global::StringResolver.GetString(2036210136);
			}
		}
	}
}
