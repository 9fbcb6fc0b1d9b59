/*
 * A service event carrying a version string: the constructor rejects null, then stores the version
 * and a fresh short identifier, and neither changes afterwards since the properties only read
 * them.
 */
using System;

namespace Obvilin.Client
{
	/// <summary>
	/// Informs that a version update has been detected.
	/// </summary>
	[Serializable]
	public class VersionUpdateServiceEvent : ServiceEvent
	{
		#region fields

		private readonly string _version;
		private string _eventID;

		#endregion  // fields

		#region constructor

		/// <summary>
		/// Create a new initialized VersionUpdateServiceEvent instance.
		/// </summary>
		public VersionUpdateServiceEvent (string version)
		{
			// Null is refused up front, so Version is never null; an empty string is still
			// accepted.
			if (version == null)
				throw new ArgumentNullException (global::StringResolver.GetString(2036204691));

			_version = version;
			_eventID = global::GuidHelper.CreateShortGuid ();
		}

		#endregion  // constructor

		#region properties

		public string Version
		{
			get
			{
				return _version;
			}
		}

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
				return global::StringResolver.GetString(2036204708);
			}
		}

		#endregion  // properties
	}
}
